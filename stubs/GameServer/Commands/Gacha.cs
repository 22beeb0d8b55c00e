// Stand-in for the game server's gacha.* commands: the gacha catalog, draws paid from the player's gems (the tutorial's free draw moves the tutorial step on to the name), the draw history.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public readonly List<Dictionary<string, object>> GachaHistory = new List<Dictionary<string, object>>();
		public readonly Dictionary<long, DateTime> GachaLastDraw = new Dictionary<long, DateTime>();
	}

	static class GachaCommands
	{
		public const int LayoutStone = 4, LayoutTutorial = 7, CostPaid = 1, CostStone = 2;
		public sealed class Gacha { public long Id, Layout, Num, CostType, Cost; public string Name; public bool Daily; }

		public static readonly Gacha[] Catalog =
		{
			new Gacha { Id = 2, Layout = LayoutStone, Name = "Daily free summon", Num = 1, CostType = CostStone, Cost = 0, Daily = true },
			new Gacha { Id = 1, Layout = LayoutStone, Name = "Gem summon", Num = 1, CostType = CostStone, Cost = 50 },
			new Gacha { Id = 3, Layout = LayoutStone, Name = "Gem summon x10", Num = 10, CostType = CostStone, Cost = 500 },
			new Gacha { Id = 100, Layout = LayoutTutorial, Name = "First summon", Num = 10, CostType = CostStone, Cost = 0 },
		};

		static readonly Random random = new Random();

		static bool Limited(PlayerState p, Gacha g, DateTime now) => g.Daily && p.GachaLastDraw.TryGetValue(g.Id, out var t) && t.Date == now.Date;

		[Command("gacha.GachaList")]
		static object GachaList(Call c)
		{
			var p = c.NeedPlayer();
			var now = DateTime.Now;
			var layouts = new Dictionary<string, object>();
			foreach (var group in Catalog.Where(g => g.Layout != LayoutTutorial || p.TutorialStep < (int)QmaEnums.TutorialStep.InputName).GroupBy(g => g.Layout))
				layouts[group.Key.ToString()] = new Dictionary<string, object>
				{
					["layout_kind"] = new Dictionary<string, object>
					{
						["1"] = new Dictionary<string, object>
						{
							["layout_group_id"] = group.Key, ["info_id"] = group.Key, ["prob_page_url"] = "/html/gacha_prob_" + group.Key,
							["start_time"] = PlayerState.Date(now.AddDays(-1)), ["end_time"] = PlayerState.Date(now.AddYears(5)),
							["gacha_list"] = group.Select(g => (object)new Dictionary<string, object>
							{
								["gacha_id"] = g.Id, ["name"] = g.Name, ["item_num"] = g.Num, ["cost_type"] = g.CostType, ["cost"] = g.Cost,
								["is_limit"] = Limited(p, g, now) ? "true" : "false", ["limit_type"] = g.Daily ? 1L : 0L, ["limit_num"] = g.Daily ? 1L : 0L,
							}).ToList(),
						},
					},
				};
			return new Dictionary<string, object> { ["gacha"] = new Dictionary<string, object> { ["layout_list"] = layouts }, ["user_data"] = p.UserData() };
		}

		[Command("gacha.Exec")]
		static object Exec(Call c)
		{
			var p = c.NeedPlayer();
			var now = DateTime.Now;
			var g = Catalog.FirstOrDefault(x => x.Id == c.Long("gacha_id")) ?? throw new CommandError("400", "GCH-001", "no such gacha");
			if (Limited(p, g, now)) throw new CommandError("700", "GCH-002", "this summon has been used today");
			if (g.CostType == CostPaid ? p.StoneBuy < g.Cost : p.StoneBuy + p.StoneFree < g.Cost)
				throw new CommandError("700", "GCH-003", "not enough gems");
			long fromFree = g.CostType == CostPaid ? 0 : Math.Min(p.StoneFree, g.Cost);
			p.StoneFree -= fromFree;
			p.StoneBuy -= g.Cost - fromFree;
			if (g.Daily) p.GachaLastDraw[g.Id] = now;
			var pool = MasterRows.Rows(c, "ms_fragments").Select(r => (id: MasterRows.N(r, "fragments_id"), rarity: MasterRows.N(r, "rarity"))).ToList();
			if (pool.Count == 0) throw new CommandError("500", "GCH-004", "the fragments table is empty");
			var rare = pool.Where(x => x.rarity >= (long)QmaEnums.Rarity.SuperRare).DefaultIfEmpty(pool[0]).ToList();
			var rewards = new List<object>();
			var added = new List<object>();
			for (int i = 0; i < g.Num; i++)
			{
				var (id, rarity) = i == g.Num - 1 && g.Num >= 10 ? rare[random.Next(rare.Count)] : pool[random.Next(pool.Count)];
				bool isNew = !p.Fragments.Any(f => MasterRows.N(f, "fragments_id") == id);
				var frag = NewFragment(c, id);
				p.Fragments.Add(frag);
				added.Add(frag);
				rewards.Add(new Dictionary<string, object>
				{
					["category"] = 1L, ["id"] = id, ["ex_id"] = frag["serial_id"], ["num"] = 1L, ["is_direct"] = 1L, ["is_new"] = isNew ? "True" : "False",
					["performance"] = new Dictionary<string, object> { ["before"] = rarity, ["after"] = rarity },
				});
			}
			p.GachaHistory.Insert(0, new Dictionary<string, object>
			{
				["gacha_id"] = g.Id, ["gacha_name"] = g.Name, ["draw_time"] = PlayerState.Date(now),
				["result"] = new Dictionary<string, object> { ["reward_list"] = rewards },
			});
			if (g.Layout == LayoutTutorial && p.TutorialStep == (int)QmaEnums.TutorialStep.MypageToGacha) p.TutorialStep = (int)QmaEnums.TutorialStep.InputName;
			return new Dictionary<string, object>
			{
				["reward_list"] = rewards, ["user_data"] = p.UserData(), ["fragments"] = new Dictionary<string, object> { ["add"] = added }, ["tutorial"] = p.Tutorial(),
			};
		}

		public static Dictionary<string, object> NewFragment(Call c, long id)
		{
			var m = MasterRows.Row(c, "ms_fragments", "fragments_id", id);
			return new Dictionary<string, object>
			{
				["serial_id"] = c.State.NewId(), ["fragments_id"] = id, ["level"] = 1L, ["rank"] = 0L, ["exp"] = 0L, ["atk"] = MasterRows.N(m, "min_atk"),
				["def"] = MasterRows.N(m, "min_def"), ["get_date"] = PlayerState.Date(DateTime.Now), ["scenario_open"] = 0L, ["scenario_read"] = 0L,
			};
		}

		[Command("gacha.GetMarquee")]
		static object GetMarquee(Call c)
		{
			var rare = c.State.Players.Values.SelectMany(p => p.GachaHistory.Select(h => (p, h))).SelectMany(x =>
				((List<object>)((Dictionary<string, object>)x.h["result"])["reward_list"]).Cast<Dictionary<string, object>>()
					.Where(r => MasterRows.N((Dictionary<string, object>)r["performance"], "after") >= 3)
					.Select(r => (object)new Dictionary<string, object> { ["str"] = x.p.Name + " summoned fragment " + r["id"] }));
			return new Dictionary<string, object> { ["gacha_marquee"] = rare.Take(20).ToList() };
		}

		[Command("gacha.History")]
		static object History(Call c)
		{
			var p = c.NeedPlayer();
			return new Dictionary<string, object> { ["list"] = p.GachaHistory.Skip(c.Int("start")).Take(Math.Max(0, c.Int("num", 100))).Cast<object>().ToList() };
		}
	}
}
