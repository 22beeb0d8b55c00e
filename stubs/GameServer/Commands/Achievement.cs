// Stand-in for the game server's achievement.* commands: progress counted from the player's holdings per the master table, rewards claimed once each.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public readonly HashSet<long> AchievementsReceived = new HashSet<long>();
	}

	static class AchievementCommands
	{
		static long Progress(PlayerState p, long type)
		{
			switch (type)
			{
				case 1: return p.Fragments.Count;
				case 2: return p.GachaHistory.Count;
				case 3: return p.PresentHistory.Count;
				default: return 0;
			}
		}

		static List<object> List(Call c, PlayerState p) => MasterRows.Rows(c, "ms_achievement").Select(a => (object)new Dictionary<string, object>
		{
			["achievement_id"] = MasterRows.N(a, "achievement_id"), ["mission_name"] = a["mission_name"], ["num"] = Progress(p, MasterRows.N(a, "type")),
			["total_num"] = MasterRows.N(a, "need_num"), ["is_received"] = p.AchievementsReceived.Contains(MasterRows.N(a, "achievement_id")),
		}).ToList();

		static bool Claimable(PlayerState p, Dictionary<string, object> a) =>
			!p.AchievementsReceived.Contains(MasterRows.N(a, "achievement_id")) && Progress(p, MasterRows.N(a, "type")) >= MasterRows.N(a, "need_num");

		static object Claim(Call c, PlayerState p, IEnumerable<Dictionary<string, object>> done)
		{
			var rewards = new List<object>();
			foreach (var a in done.ToList())
			{
				p.AchievementsReceived.Add(MasterRows.N(a, "achievement_id"));
				foreach (var r in MasterRows.Rows(c, "ms_achievement_reward").Where(r => MasterRows.N(r, "reward_id") == MasterRows.N(a, "reward_id")))
				{
					long cat = MasterRows.N(r, "category_type"), id = MasterRows.N(r, "category_id"), num = MasterRows.N(r, "num");
					if (cat == 4) p.StoneFree += num;
					else if (cat == 6) p.Magica += num;
					else if (cat == 5) ItemCommands.Add(p, id, num);
					else p.SendPresent(c.State, cat, id, num, "Achievement reward");
					rewards.Add(new Dictionary<string, object> { ["category"] = cat, ["id"] = id, ["num"] = num, ["is_direct"] = cat == 4 || cat == 5 || cat == 6 ? 1L : 0L, ["is_new"] = "False" });
				}
			}
			return new Dictionary<string, object> { ["reward_list"] = rewards, ["achievement_list"] = List(c, p), ["user_data"] = p.UserData() };
		}

		static Dictionary<string, object> Platform(Call c, PlayerState p) => new Dictionary<string, object>
		{
			["refresh"] = MasterRows.Rows(c, "ms_achievement").Select(a => (object)new Dictionary<string, object>
			{
				["achievement_id"] = MasterRows.N(a, "achievement_id"), ["now_count"] = Progress(p, MasterRows.N(a, "type")), ["total_count"] = MasterRows.N(a, "need_num"),
			}).ToList(),
		};

		[Command("achievement.GetAchievementList")]
		static object GetAchievementList(Call c)
		{
			var p = c.NeedPlayer();
			return new Dictionary<string, object> { ["achievement_list"] = List(c, p), ["achievement"] = Platform(c, p) };
		}

		[Command("achievement.GetReward")]
		static object GetReward(Call c)
		{
			var p = c.NeedPlayer();
			var a = MasterRows.Row(c, "ms_achievement", "achievement_id", c.Long("achievement_id"));
			if (!Claimable(p, a)) throw new CommandError("700", "ACH-001", "this achievement has no reward to receive");
			return Claim(c, p, new[] { a });
		}

		[Command("achievement.GetBulkReward")]
		static object GetBulkReward(Call c)
		{
			var p = c.NeedPlayer();
			var done = MasterRows.Rows(c, "ms_achievement").Where(a => Claimable(p, a)).ToList();
			if (done.Count == 0) throw new CommandError("700", "ACH-002", "no achievement has a reward to receive");
			return Claim(c, p, done);
		}
	}
}
