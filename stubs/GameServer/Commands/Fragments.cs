// Stand-in for the game server's fragments.* commands (enhance, limit break, sell, lock, list) over the master tables shipped in Assets/Bundle/Table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;

namespace GameServer
{
	static class MasterRows
	{
		static readonly Dictionary<string, List<Dictionary<string, object>>> cache = new Dictionary<string, List<Dictionary<string, object>>>();

		public static List<Dictionary<string, object>> Rows(Call c, string table)
		{
			string path = Path.Combine(c.Server.Cdn.Root, "Bundle", "Table", table + ".asset");
			lock (cache)
			{
				if (cache.TryGetValue(path, out var rows)) return rows;
				if (!File.Exists(path)) throw new CommandError("500", "MST-001", "no master table " + table);
				var json = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
				rows = ((json?["detailList"] as List<object>) ?? new List<object>()).Cast<Dictionary<string, object>>().ToList();
				return cache[path] = rows;
			}
		}

		public static Dictionary<string, object> Row(Call c, string table, string key, long id) =>
			Rows(c, table).FirstOrDefault(r => N(r, key) == id) ?? throw new CommandError("400", "MST-002", table + " has no " + key + " " + id);

		public static long N(Dictionary<string, object> d, string key) => d != null && d.TryGetValue(key, out var v) && v != null ? Convert.ToInt64(v) : 0;
	}

	static class FragmentsCommands
	{
		static readonly long[] RarityExp = { 80, 240, 960, 4000, 8000 }, RankRate = { 100, 105, 110, 120, 140 }, SellPrice = { 10, 30, 60, 120, 500 };
		static readonly Random random = new Random();

		public static Dictionary<string, object> Find(PlayerState p, long serial) =>
			p.Fragments.FirstOrDefault(f => MasterRows.N(f, "serial_id") == serial) ?? throw new CommandError("400", "FRG-001", "no fragment " + serial);

		static long Rarity(Call c, Dictionary<string, object> f) => MasterRows.N(MasterRows.Row(c, "ms_fragments", "fragments_id", MasterRows.N(f, "fragments_id")), "rarity");

		public static long MaxLevel(Call c, long rarity, long rank) =>
			MasterRows.N(MasterRows.Rows(c, "ms_fragments_limit_break").FirstOrDefault(r => MasterRows.N(r, "rarity") == rarity && MasterRows.N(r, "limit_break_num") == rank), "max_level");

		static long NeedExp(Call c, long level) => MasterRows.N(MasterRows.Row(c, "ms_common_level", "level", level), "need_exp");

		public static void Grow(Call c, Dictionary<string, object> f, long addExp)
		{
			long rarity = Rarity(c, f), max = Math.Max(1, MaxLevel(c, rarity, MasterRows.N(f, "rank")));
			long exp = Math.Min(MasterRows.N(f, "exp") + addExp, NeedExp(c, max));
			var levels = MasterRows.Rows(c, "ms_common_level");
			long level = Math.Min(max, Math.Max(1, levels.Where(r => MasterRows.N(r, "need_exp") <= exp).Select(r => MasterRows.N(r, "level")).DefaultIfEmpty(1).Max()));
			var next = levels.Where(r => MasterRows.N(r, "level") == level + 1).FirstOrDefault();
			var m = MasterRows.Row(c, "ms_fragments", "fragments_id", MasterRows.N(f, "fragments_id"));
			long top = Math.Max(2, MaxLevel(c, rarity, 4));
			double rate = Math.Min(1.0, (level - 1) / (double)(top - 1));
			f["exp"] = exp;
			f["level"] = level;
			f["next_exp"] = next == null || level >= max ? 0L : MasterRows.N(next, "need_exp") - exp;
			f["atk"] = MasterRows.N(m, "min_atk") + (long)((MasterRows.N(m, "max_atk") - MasterRows.N(m, "min_atk")) * rate);
			f["def"] = MasterRows.N(m, "min_def") + (long)((MasterRows.N(m, "max_def") - MasterRows.N(m, "min_def")) * rate);
		}

		static long MaterialExp(Call c, Dictionary<string, object> f) =>
			(long)Math.Floor((RarityExp[Rarity(c, f)] + MasterRows.N(f, "exp") * 0.2) * RankRate[Math.Min(4, MasterRows.N(f, "rank"))] / 100.0);

		static void CheckFree(Dictionary<string, object> f)
		{
			if (MasterRows.N(f, "lock") == 1) throw new CommandError("400", "FRG-002", "fragment " + f["serial_id"] + " is locked");
			if (CharacterCommands.Holder(f) >= 0) throw new CommandError("400", "FRG-003", "fragment " + f["serial_id"] + " is equipped");
		}

		static Dictionary<string, object> Serial(Dictionary<string, object> f) => new Dictionary<string, object> { ["serial_id"] = f["serial_id"] };

		[Command("fragments.GetFragments")]
		static object GetFragments(Call c) => new Dictionary<string, object> { ["fragments"] = new Dictionary<string, object> { ["refresh"] = c.NeedPlayer().Fragments.Cast<object>().ToList() } };

		[Command("fragments.Composite")]
		static object Composite(Call c)
		{
			var p = c.NeedPlayer();
			long baseId = c.Long("base_serial_id");
			var b = Find(p, baseId);
			var erase = c.List("erase_serial_id").Select(o => Convert.ToInt64(o)).ToList();
			var items = c.List("item_list").Select(o => Convert.ToInt64(o)).ToList();
			if (erase.Count + items.Count == 0 || erase.Count + items.Count > 20) throw new CommandError("400", "FRG-004", "bad material count");
			if (erase.Contains(baseId) || erase.Distinct().Count() != erase.Count) throw new CommandError("400", "FRG-005", "bad materials");
			var mats = erase.Select(s => Find(p, s)).ToList();
			mats.ForEach(CheckFree);
			var used = items.GroupBy(i => i).ToDictionary(g => g.Key, g => (long)g.Count());
			foreach (var u in used)
			{
				if (u.Key < 300001 || u.Key > 300005) throw new CommandError("400", "FRG-006", "item " + u.Key + " gives no exp");
				if (ItemCommands.Count(p, u.Key) < u.Value) throw new CommandError("400", "ITM-001", "not enough item " + u.Key);
			}
			long add = mats.Sum(f => MaterialExp(c, f)) + items.Sum(i => ItemCommands.ExpItems[i - 300001]);
			bool great = random.Next(10) == 0;
			if (great) add = add * 3 / 2;
			long before = MasterRows.N(b, "level");
			Grow(c, b, add);
			foreach (var f in mats) p.Fragments.Remove(f);
			var itemUpdate = used.Select(u => (object)ItemCommands.Add(p, u.Key, -u.Value)).ToList();
			return new Dictionary<string, object>
			{
				["fragments"] = new Dictionary<string, object> { ["update"] = new List<object> { b }, ["delete"] = mats.Select(f => (object)Serial(f)).ToList() },
				["item"] = new Dictionary<string, object> { ["update"] = itemUpdate },
				["composite_info"] = new Dictionary<string, object> { ["is_great"] = great, ["add_exp"] = add, ["before_level"] = before, ["after_level"] = b["level"] },
				["user_data"] = p.UserData(),
			};
		}

		[Command("fragments.LimitBreak")]
		static object LimitBreak(Call c)
		{
			var p = c.NeedPlayer();
			var b = Find(p, c.Long("base_serial_id"));
			long rank = MasterRows.N(b, "rank");
			if (rank >= 4) throw new CommandError("400", "FRG-007", "rank is at its cap");
			var result = new Dictionary<string, object>();
			long erase = c.Long("erase_serial_id"), item = c.Long("item_id"), num = c.Long("item_num"), up = 1, exp = 0;
			if (erase != 0)
			{
				var m = Find(p, erase);
				CheckFree(m);
				if (erase == MasterRows.N(b, "serial_id") || MasterRows.N(m, "fragments_id") != MasterRows.N(b, "fragments_id")) throw new CommandError("400", "FRG-008", "material is not the same fragment");
				up += MasterRows.N(m, "rank");
				exp = MasterRows.N(m, "exp");
				p.Fragments.Remove(m);
				result["fragments"] = new Dictionary<string, object> { ["delete"] = new List<object> { Serial(m) } };
			}
			else
			{
				if (item < 200001 || item > 200003 || num != 25) throw new CommandError("400", "FRG-009", "limit break needs 25 of item 200001-200003");
				if (ItemCommands.Count(p, item) < num) throw new CommandError("400", "ITM-001", "not enough item " + item);
				result["item"] = new Dictionary<string, object> { ["update"] = new List<object> { ItemCommands.Add(p, item, -num) } };
			}
			b["rank"] = Math.Min(4, rank + up);
			Grow(c, b, exp);
			var frags = result.TryGetValue("fragments", out var fr) ? (Dictionary<string, object>)fr : (Dictionary<string, object>)(result["fragments"] = new Dictionary<string, object>());
			frags["update"] = new List<object> { b };
			result["user_data"] = p.UserData();
			return result;
		}

		[Command("fragments.Sell")]
		static object Sell(Call c)
		{
			var p = c.NeedPlayer();
			var ids = c.List("sell_serial_id").Select(o => Convert.ToInt64(o)).ToList();
			if (ids.Count == 0 || ids.Distinct().Count() != ids.Count) throw new CommandError("400", "FRG-010", "bad sell list");
			var sold = ids.Select(s => Find(p, s)).ToList();
			sold.ForEach(CheckFree);
			long magica = sold.Sum(f => SellPrice[Rarity(c, f)] * (MasterRows.N(f, "rank") + 1));
			foreach (var f in sold) p.Fragments.Remove(f);
			p.Magica += magica;
			return new Dictionary<string, object>
			{
				["get_magica"] = magica, ["user_data"] = p.UserData(),
				["fragments"] = new Dictionary<string, object> { ["delete"] = sold.Select(f => (object)Serial(f)).ToList() },
			};
		}

		[Command("fragments.ChangeLock")]
		static object ChangeLock(Call c)
		{
			var f = Find(c.NeedPlayer(), c.Long("serial_id"));
			f["lock"] = MasterRows.N(f, "lock") == 1 ? 0L : 1L;
			return new Dictionary<string, object> { ["lock"] = f["lock"], ["fragments"] = new Dictionary<string, object> { ["update"] = new List<object> { f } } };
		}
	}
}
