// Stand-in for the game server's dungeon list and drop completion: dungeon.GetDungeonList, dungeon.CompleteReward.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	static class DungeonListCommands
	{
		const long WeekPlayCost = 50, WeekPlaysPerDay = 3;
		static readonly string[] Difficulty = { null, "normal", "hard", "extreme" };
		static long N(Dictionary<string, object> d, string k) => MasterRows.N(d, k);
		static bool Cleared(PlayerState p, long quest, long difficulty) => p.Dungeon.ContainsKey(quest + "/" + difficulty);

		static string WeekKey(long quest) => "week/" + quest + "/" + DateTime.Now.ToString("yyyyMMdd");
		static long WeekPlays(PlayerState p, long quest) => p.Dungeon.TryGetValue(WeekKey(quest), out var v) ? Convert.ToInt64(v) : 0;
		public static void WeekPlayed(PlayerState p, long quest) => p.Dungeon[WeekKey(quest)] = WeekPlays(p, quest) + 1;

		/// <summary>The gems today's next play of a weekday quest costs: none for the first, -1 once the day's plays are used.</summary>
		public static long WeekNeed(PlayerState p, long quest)
		{
			long plays = WeekPlays(p, quest);
			return plays == 0 ? 0L : plays < WeekPlaysPerDay ? WeekPlayCost : -1L;
		}

		public static Dictionary<string, object> Lists(Call c, PlayerState p)
		{
			var floors = MasterRows.Rows(c, "ms_dungeon_floor");
			var story = new List<object>();
			foreach (var dungeon in floors.Where(f => N(f, "week_day") == 7 && !DungeonPlayCommands.TutorialQuests.ContainsKey(N(f, "quest_id"))).GroupBy(f => N(f, "dungeon_id")).OrderBy(g => g.Key))
			{
				var quests = dungeon.Select(f => N(f, "quest_id")).Distinct().OrderBy(q => q).ToList();
				var list = new List<object>();
				for (int i = 0; i < quests.Count; i++)
				{
					var q = new Dictionary<string, object> { ["quest_id"] = quests[i] };
					foreach (var f in dungeon.Where(f => N(f, "quest_id") == quests[i]))
					{
						long d = N(f, "difficulty");
						bool open = d == 1 ? i == 0 || Cleared(p, quests[i - 1], 1) : Cleared(p, quests[i], d - 1);
						q[Difficulty[d]] = new Dictionary<string, object> { ["open"] = open ? 1L : 0L, ["clear"] = Cleared(p, quests[i], d) ? 1L : 0L, ["mission"] = new List<object>() };
					}
					list.Add(q);
				}
				var entry = new Dictionary<string, object> { ["dungeon_id"] = dungeon.Key, ["floor_list"] = list };
				foreach (var d in dungeon.Select(f => N(f, "difficulty")).Distinct())
					entry[Difficulty[d]] = new Dictionary<string, object>
					{
						["drop"] = Drops(p, dungeon.Key, d).Select(id => (object)new Dictionary<string, object> { ["drop_id"] = id }).ToList(),
						["complete"] = Complete(c, p, dungeon.Key, d),
					};
				story.Add(entry);
			}
			var week = new List<object>();
			foreach (var quest in floors.Where(f => N(f, "week_day") < 7).GroupBy(f => N(f, "quest_id")).OrderBy(g => g.Key))
			{
				long plays = WeekPlays(p, quest.Key), day = N(quest.First(), "week_day");
				var q = new Dictionary<string, object>
				{
					["dungeon_id"] = N(quest.First(), "dungeon_id"), ["quest_id"] = quest.Key, ["play_count"] = plays,
					["need_amount"] = WeekNeed(p, quest.Key), ["today"] = day == (long)DateTime.Now.DayOfWeek ? 1L : 0L,
				};
				foreach (var f in quest) q[Difficulty[N(f, "difficulty")]] = new Dictionary<string, object> { ["clear"] = Cleared(p, quest.Key, N(f, "difficulty")) ? 1L : 0L };
				week.Add(q);
			}
			return new Dictionary<string, object>
			{
				["dungeon_story"] = new Dictionary<string, object> { ["refresh"] = story },
				["dungeon_weekly"] = new Dictionary<string, object> { ["refresh"] = week },
			};
		}

		static List<long> Drops(PlayerState p, long dungeon, long difficulty) =>
			p.Dungeon.TryGetValue("drops/" + dungeon + "/" + difficulty, out var v) && v is List<object> l ? l.Select(Convert.ToInt64).ToList() : new List<long>();

		static long Complete(Call c, PlayerState p, long dungeon, long difficulty)
		{
			if (p.Dungeon.ContainsKey("complete/" + dungeon + "/" + difficulty)) return 2;
			var all = MasterRows.Rows(c, "ms_dungeon_drop").Where(r => N(r, "dungeon_id") == dungeon && N(r, "difficulty") == difficulty).Select(r => N(r, "drop_id")).ToList();
			var got = Drops(p, dungeon, difficulty);
			return all.Count > 0 && all.All(got.Contains) ? 1 : 0;
		}

		[Command("dungeon.CompleteReward")]
		static object CompleteReward(Call c)
		{
			var p = c.NeedPlayer();
			long dungeon = c.Long("dungeon_id"), difficulty = c.Long("difficulty");
			long state = Complete(c, p, dungeon, difficulty);
			if (state != 1) throw new CommandError("400", "DGN-101", state == 2 ? "complete reward already received" : "drops not complete");
			p.Dungeon["complete/" + dungeon + "/" + difficulty] = 1L;
			var rewards = new List<object>();
			foreach (var row in MasterRows.Rows(c, "ms_dungeon_drop_complete").Where(r => N(r, "dungeon_id") == dungeon && N(r, "difficulty") == difficulty))
				foreach (var r in MasterRows.Rows(c, "ms_dungeon_reward").Where(r => N(r, "reward_id") == N(row, "reward_id")))
				{
					long cat = N(r, "category_type"), id = N(r, "category_id"), num = Math.Max(1, N(r, "num"));
					if (cat == 6) p.Magica += num;
					else if (cat == 4) p.StoneFree += num;
					else
					{
						var item = p.Items.FirstOrDefault(i => N(i, "item_id") == id);
						if (item == null) p.Items.Add(item = new Dictionary<string, object> { ["item_id"] = id, ["num"] = 0L });
						item["num"] = N(item, "num") + num;
					}
					rewards.Add(new Dictionary<string, object> { ["category"] = cat, ["id"] = id, ["num"] = num, ["is_direct"] = 1L });
				}
			var answer = Lists(c, p);
			answer["reward_list"] = rewards;
			answer["user_data"] = p.UserData();
			answer["item"] = new Dictionary<string, object> { ["refresh"] = p.Items };
			return answer;
		}

		[Command("dungeon.GetDungeonList")]
		static object GetDungeonList(Call c) => Lists(c, c.NeedPlayer());
	}
}
