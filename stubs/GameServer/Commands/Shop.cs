// Stand-in for the game server's shop.* commands: the exchange shop's merchandise paid in magica, with monthly stock per player.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public readonly Dictionary<long, (string month, long count)> ShopBought = new Dictionary<long, (string, long)>();
	}

	static class ShopCommands
	{
		public sealed class Goods { public long Id, Layout, Category, ItemId, Num, Cost, Limit; }

		public static readonly Goods[] Catalog =
		{
			new Goods { Id = 1, Layout = 1, Category = (long)QmaEnums.ItemCategory.Item, ItemId = 10000, Num = 1, Cost = 100, Limit = 5 },
			new Goods { Id = 2, Layout = 1, Category = (long)QmaEnums.ItemCategory.Stone, ItemId = 1, Num = 10, Cost = 500, Limit = 1 },
		};

		static long Remain(PlayerState p, Goods g) =>
			g.Limit - (p.ShopBought.TryGetValue(g.Id, out var b) && b.month == DateTime.Now.ToString("yyyyMM") ? b.count : 0);

		static Dictionary<string, object> List(PlayerState p)
		{
			var now = DateTime.Now;
			return new Dictionary<string, object>
			{
				["shop"] = new Dictionary<string, object>
				{
					["refresh"] = Catalog.GroupBy(g => g.Layout).Select(l => (object)new Dictionary<string, object>
					{
						["layout_id"] = l.Key,
						["item_list"] = l.Select(g => (object)new Dictionary<string, object>
						{
							["id"] = g.Id, ["category"] = g.Category, ["item_id"] = g.ItemId, ["num"] = g.Num, ["cost_type"] = 6L, ["cost"] = g.Cost,
							["is_limit"] = "true", ["limit_type"] = 2L, ["limit_num"] = g.Limit, ["remain_count"] = Remain(p, g),
							["start_time"] = PlayerState.Date(now.AddDays(-1)), ["end_time"] = PlayerState.Date(now.AddYears(5)),
						}).ToList(),
					}).ToList(),
				},
				["user_data"] = p.UserData(),
			};
		}

		[Command("shop.MerchandiseList")]
		static object MerchandiseList(Call c) => List(c.NeedPlayer());

		[Command("shop.Purchase")]
		static object Purchase(Call c)
		{
			var p = c.NeedPlayer();
			var g = Catalog.FirstOrDefault(x => x.Id == c.Long("id")) ?? throw new CommandError("700", "SHP-001", "no such merchandise");
			long num = c.Long("num");
			if (num <= 0 || num > Remain(p, g)) throw new CommandError("700", "SHP-002", "not that many left this month");
			if (p.Magica < g.Cost * num) throw new CommandError("700", "SHP-003", "not enough magica");
			p.Magica -= g.Cost * num;
			string month = DateTime.Now.ToString("yyyyMM");
			p.ShopBought[g.Id] = (month, g.Limit - Remain(p, g) + num);
			var r = List(p);
			if (g.Category == (long)QmaEnums.ItemCategory.Item) { ItemCommands.Add(p, g.ItemId, g.Num * num); r["item"] = new Dictionary<string, object> { ["refresh"] = p.Items.Cast<object>().ToList() }; }
			else if (g.Category == (long)QmaEnums.ItemCategory.Stone) { p.StoneFree += g.Num * num; r["user_data"] = p.UserData(); }
			return r;
		}
	}
}
