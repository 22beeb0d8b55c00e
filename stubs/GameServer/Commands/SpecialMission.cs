// Stand-in for the game server's special_mission.* commands: missions from the schedule table, progress counted per period, rewards granted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	public partial class PlayerState
	{
		public readonly Dictionary<string, long> MissionProgress = new Dictionary<string, long>();
		public readonly HashSet<string> MissionRewarded = new HashSet<string>();
		public DateTime LastLoginDay;
		public readonly List<object> MissionNotices = new List<object>();

		public void CountMission(MissionCondition cond, long n = 1)
		{
			foreach (var m in SpecialMissionCommands.Active(this, DateTime.Now).Where(m => m.Condition == (uint)cond))
			{
				long was = MissionProgress.TryGetValue(m.Key, out var v) ? v : 0;
				MissionProgress[m.Key] = was + n;
				if (was < m.Need)
					MissionNotices.Add(new Dictionary<string, object> { ["type"] = 2L, ["param1"] = (long)m.Id, ["now"] = Math.Min(was + n, m.Need), ["max"] = (long)m.Need });
			}
		}

		public Dictionary<string, object> TakeNotices()
		{
			var n = new Dictionary<string, object> { ["refresh"] = new List<object>(MissionNotices) };
			MissionNotices.Clear();
			return n;
		}

		public void CountLogin()
		{
			if (LastLoginDay == DateTime.Today) return;
			LastLoginDay = DateTime.Today;
			CountMission(MissionCondition.Login);
		}
	}

	public enum MissionCondition { Login = 1, MyPage = 2, RecoveryAp = 3, MissionReward = 4, QuestClear = 5 }

	static class SpecialMissionCommands
	{
		public sealed class Mission
		{
			public uint Schedule, Id, Period, Need, Reward, Condition;
			public DateTime Start, End;
			public string Key => Schedule + "@" + Start.ToString("yyyyMMdd");
		}

		static string s_Root;
		static List<JsonElement> s_Schedule, s_Missions, s_Rewards;

		static List<JsonElement> Table(string root, string name)
		{
			var f = Path.Combine(root, "Bundle", "Table", name + ".asset");
			if (!File.Exists(f)) return new List<JsonElement>();
			using var doc = JsonDocument.Parse(File.ReadAllText(f));
			return doc.RootElement.GetProperty("detailList").EnumerateArray().Select(e => e.Clone()).ToList();
		}

		static uint U(JsonElement e, string k) => e.TryGetProperty(k, out var v) ? v.GetUInt32() : 0;
		static long L(JsonElement e, string k) => e.TryGetProperty(k, out var v) ? v.GetInt64() : 0;

		internal static void Load(string root)
		{
			if (s_Root == root) return;
			s_Schedule = Table(root, "ms_special_mission_schedule");
			s_Missions = Table(root, "ms_special_mission");
			s_Rewards = Table(root, "ms_special_mission_reward");
			s_Root = root;
		}

		public static IEnumerable<Mission> Active(PlayerState p, DateTime now)
		{
			foreach (var s in s_Schedule ?? new List<JsonElement>())
			{
				var m = new Mission { Schedule = U(s, "schedule_id"), Id = U(s, "mission_id"), Period = U(s, "period"), Need = U(s, "need_num"), Reward = U(s, "reward_id") };
				m.Condition = s_Missions.Where(x => U(x, "mission_id") == m.Id).Select(x => U(x, "clear_condition")).FirstOrDefault();
				DateTime from = new DateTime(L(s, "start_date_raw")), to = new DateTime(L(s, "end_date_raw"));
				if (to.Ticks == 0) to = DateTime.MaxValue;
				if (now < from || to < now) continue;
				switch (m.Period)
				{
				case 1: m.Start = now.Date; m.End = m.Start.AddDays(1).AddSeconds(-1); break;
				case 2: m.Start = now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7)); m.End = m.Start.AddDays(7).AddSeconds(-1); break;
				default: m.Start = from.Ticks == 0 ? p.RegistTime.ToLocalTime() : from; m.End = to == DateTime.MaxValue ? m.Start.AddYears(1) : to; break;
				}
				yield return m;
			}
		}

		static Dictionary<string, object> Data(PlayerState p, Mission m) => new Dictionary<string, object>
		{
			["schedule_id"] = (long)m.Schedule, ["mission_id"] = (long)m.Id, ["period"] = (long)m.Period,
			["cnt"] = p.MissionProgress.TryGetValue(m.Key, out var v) ? v : 0L, ["need_cnt"] = (long)m.Need, ["reward_id"] = (long)m.Reward,
			["get_reward"] = p.MissionRewarded.Contains(m.Key) ? 1L : 0L,
			["start_date"] = PlayerState.Date(m.Start), ["end_date"] = PlayerState.Date(m.End),
		};

		public static List<object> List(PlayerState p) => Active(p, DateTime.Now).Select(m => (object)Data(p, m)).ToList();

		public static Dictionary<string, object> Update(PlayerState p)
		{
			var all = Active(p, DateTime.Now).ToList();
			return new Dictionary<string, object>
			{
				["receivable_reward"] = (long)all.Count(m => Claimable(p, m)),
				["latest_time"] = PlayerState.Date(all.Count > 0 ? all.Max(m => m.Start) : DateTime.Now),
			};
		}

		static bool Claimable(PlayerState p, Mission m) => !p.MissionRewarded.Contains(m.Key) && (p.MissionProgress.TryGetValue(m.Key, out var v) ? v : 0) >= m.Need;

		static void Grant(PlayerState p, uint rewardId, List<object> rewards)
		{
			foreach (var r in s_Rewards.Where(x => U(x, "reward_id") == rewardId))
			{
				uint cat = U(r, "category_type"), id = U(r, "category_id"), num = U(r, "num");
				switch (cat)
				{
				case 4: p.StoneFree += num; break;
				case 6: p.Magica += num; break;
				case 5:
					var item = p.Items.FirstOrDefault(i => i.TryGetValue("item_id", out var v) && Convert.ToInt64(v) == id);
					if (item == null) p.Items.Add(item = new Dictionary<string, object> { ["item_id"] = (long)id, ["num"] = 0L });
					item["num"] = Convert.ToInt64(item["num"]) + num;
					break;
				}
				rewards.Add(new Dictionary<string, object> { ["category"] = (long)cat, ["id"] = (long)id, ["num"] = (long)num });
			}
		}

		static Dictionary<string, object> Answer(PlayerState p, List<object> rewards)
		{
			var a = new Dictionary<string, object> { ["special_mission_list"] = List(p), ["special_mission"] = Update(p), ["user_data"] = p.UserData(), ["game_notification"] = p.TakeNotices() };
			if (rewards != null) a["reward_list"] = rewards;
			return a;
		}

		static PlayerState Begin(Call c)
		{
			var p = c.NeedPlayer();
			Load(c.Server.Cdn.Root);
			p.CountLogin();
			return p;
		}

		[Command("special_mission.GetMissionList")]
		static object GetMissionList(Call c) => Answer(Begin(c), null);

		[Command("special_mission.GetReward")]
		static object GetReward(Call c)
		{
			var p = Begin(c);
			uint id = (uint)c.Long("schedule_id");
			var m = Active(p, DateTime.Now).FirstOrDefault(x => x.Schedule == id && PlayerState.Date(x.Start) == c.Str("start_date"));
			if (m == null) throw new CommandError("400", "SMS-001", "no such mission");
			if (!Claimable(p, m)) throw new CommandError("400", "SMS-002", p.MissionRewarded.Contains(m.Key) ? "reward already received" : "mission not cleared");
			var rewards = new List<object>();
			p.MissionRewarded.Add(m.Key);
			Grant(p, m.Reward, rewards);
			p.CountMission(MissionCondition.MissionReward);
			return Answer(p, rewards);
		}

		[Command("special_mission.GetRewardInBulk")]
		static object GetRewardInBulk(Call c)
		{
			var p = Begin(c);
			var todo = Active(p, DateTime.Now).Where(m => Claimable(p, m)).ToList();
			if (todo.Count == 0) throw new CommandError("400", "SMS-003", "no reward to receive");
			var rewards = new List<object>();
			foreach (var m in todo)
			{
				p.MissionRewarded.Add(m.Key);
				Grant(p, m.Reward, rewards);
			}
			p.CountMission(MissionCondition.MissionReward, todo.Count);
			return Answer(p, rewards);
		}
	}
}
