// Stand-in for the game server's weapon.* commands: fuse, sell, lock and skill slots over the player's weapons.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	static class WeaponCommands
	{
		public static Dictionary<string, object> Find(PlayerState p, long serial) =>
			p.Weapons.FirstOrDefault(w => MasterRows.N(w, "serial_id") == serial) ?? throw new CommandError("400", "WPN-001", "no weapon " + serial);

		static Action<Dictionary<string, object>> CheckFree(PlayerState p) => w =>
		{
			if (MasterRows.N(w, "lock") == 1) throw new CommandError("400", "WPN-002", "weapon " + w["serial_id"] + " is locked");
			if (p.Characters.Any(ch => ch.TryGetValue("weapon", out var e) && MasterRows.N(e as Dictionary<string, object>, "serial_id") == MasterRows.N(w, "serial_id")))
				throw new CommandError("400", "WPN-003", "weapon " + w["serial_id"] + " is equipped");
		};

		[Extend("user.GetUserData")]
		static void UserDataWeapons(Call c, Dictionary<string, object> r) => r["weapon"] = new Dictionary<string, object> { ["refresh"] = c.Player.Weapons.ToList<object>() };

		static List<object> Serials(IEnumerable<Dictionary<string, object>> list) => list.Select(w => (object)new Dictionary<string, object> { ["serial_id"] = w["serial_id"] }).ToList();

		public static long FuseCost(long baseLevel, IEnumerable<long> materialLevels)
		{
			var levels = materialLevels.ToList();
			long from = Math.Max(baseLevel, levels.DefaultIfEmpty(0).Max()), to = baseLevel + levels.Sum(l => l + 1), cost = 0;
			for (long i = 0; i < to - from; i++) cost += 500 + (i + 1 + 1000) * i;
			return cost;
		}

		[Command("weapon.Composite")]
		static object Composite(Call c)
		{
			var p = c.NeedPlayer();
			long baseId = c.Long("base_serial_id");
			var b = Find(p, baseId);
			var ids = c.List("erase_serial_id").Select(o => Convert.ToInt64(o)).ToList();
			if (ids.Count == 0 || ids.Contains(baseId) || ids.Distinct().Count() != ids.Count) throw new CommandError("400", "WPN-004", "bad materials");
			var mats = ids.Select(s => Find(p, s)).ToList();
			mats.ForEach(CheckFree(p));
			long cost = FuseCost(MasterRows.N(b, "level"), mats.Select(m => MasterRows.N(m, "level")));
			if (p.Magica < cost) throw new CommandError("400", "WPN-005", "not enough magica");
			p.Magica -= cost;
			b["level"] = MasterRows.N(b, "level") + mats.Sum(m => MasterRows.N(m, "level") + 1);
			foreach (var m in mats) p.Weapons.Remove(m);
			return new Dictionary<string, object>
			{
				["delete_serial"] = ids.Cast<object>().ToList(),
				["composite_info"] = new Dictionary<string, object> { ["cost"] = cost, ["level"] = b["level"] },
				["weapon"] = new Dictionary<string, object> { ["update"] = new List<object> { b }, ["delete"] = Serials(mats) },
				["user_data"] = p.UserData(),
			};
		}

		[Command("weapon.Sell")]
		static object Sell(Call c)
		{
			var p = c.NeedPlayer();
			var ids = c.List("serial_id").Select(o => Convert.ToInt64(o)).ToList();
			if (ids.Count == 0 || ids.Distinct().Count() != ids.Count) throw new CommandError("400", "WPN-006", "bad sell list");
			var sold = ids.Select(s => Find(p, s)).ToList();
			sold.ForEach(CheckFree(p));
			long magica = sold.Sum(w => MasterRows.N(MasterRows.Row(c, "ms_weapon", "weapon_id", MasterRows.N(w, "weapon_id")), "sell"));
			foreach (var w in sold) p.Weapons.Remove(w);
			p.Magica += magica;
			return new Dictionary<string, object> { ["get_magica"] = magica, ["user_data"] = p.UserData(), ["weapon"] = new Dictionary<string, object> { ["delete"] = Serials(sold) } };
		}

		[Command("weapon.ChangeLock")]
		static object ChangeLock(Call c)
		{
			var w = Find(c.NeedPlayer(), c.Long("serial_id"));
			w["lock"] = MasterRows.N(w, "lock") == 1 ? 0L : 1L;
			return new Dictionary<string, object> { ["lock"] = w["lock"], ["weapon"] = new Dictionary<string, object> { ["update"] = new List<object> { w } } };
		}

		static readonly long[] SkillCost = { 3000, 5000, 10000, 20000, 40000, 60000 };

		[Command("weapon.AddSkill")]
		static object AddSkill(Call c)
		{
			var p = c.NeedPlayer();
			var w = Find(p, c.Long("weapon_serial"));
			var f = FragmentsCommands.Find(p, c.Long("fragments_serial"));
			int pos = c.Int("pos");
			var skills = w.TryGetValue("skill", out var s) && s is List<object> l ? l : new List<object>();
			if (pos < 1 || pos > Math.Max(MasterRows.N(w, "max_skill"), 1)) throw new CommandError("400", "WPN-007", "no slot " + pos);
			if (MasterRows.N(f, "lock") == 1 || CharacterCommands.Holder(f) >= 0) throw new CommandError("400", "FRG-002", "fragment is locked or equipped");
			var slots = MasterRows.Rows(c, "ms_fragments_weapon_slot").Where(r => MasterRows.N(r, "fragments_id") == MasterRows.N(f, "fragments_id")).ToList();
			long roll = new Random().Next((int)Math.Max(1, slots.Sum(r => MasterRows.N(r, "prob"))));
			var drawn = slots.FirstOrDefault(r => (roll -= MasterRows.N(r, "prob")) < 0);
			long skill = drawn != null ? MasterRows.N(drawn, "skill_id") : MasterRows.N(MasterRows.Row(c, "ms_fragments", "fragments_id", MasterRows.N(f, "fragments_id")), "skill_id");
			long cost = SkillCost[Math.Min(skills.Count, SkillCost.Length - 1)];
			if (p.Magica < cost) throw new CommandError("400", "WPN-005", "not enough magica");
			p.Magica -= cost;
			while (skills.Count < pos) skills.Add(new Dictionary<string, object> { ["skill_id"] = 0L });
			skills[pos - 1] = new Dictionary<string, object> { ["skill_id"] = skill };
			w["skill"] = skills;
			p.Fragments.Remove(f);
			return new Dictionary<string, object>
			{
				["weapon"] = new Dictionary<string, object> { ["update"] = new List<object> { w } },
				["fragments"] = new Dictionary<string, object> { ["delete"] = new List<object> { new Dictionary<string, object> { ["serial_id"] = f["serial_id"] } } },
				["user_data"] = p.UserData(),
			};
		}
	}
}
