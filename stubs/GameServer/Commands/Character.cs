// Stand-in for the game server's character.* commands: equip (the tutorial's fragment and weapon steps move on), avatar, deck and the fragment stories over the player's characters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public readonly List<Dictionary<string, object>> Scenarios = new List<Dictionary<string, object>>();
	}

	static class CharacterCommands
	{
		public static Dictionary<string, object> Find(PlayerState p, long charaId) =>
			p.Characters.FirstOrDefault(x => MasterRows.N(x, "chara_id") == charaId) ?? throw new CommandError("400", "CHR-001", "no character " + charaId);

		static Dictionary<string, object> Lists(IEnumerable<Dictionary<string, object>> charas, IEnumerable<Dictionary<string, object>> weapons, IEnumerable<Dictionary<string, object>> frags)
		{
			var r = new Dictionary<string, object> { ["character"] = new Dictionary<string, object> { ["update"] = charas.Distinct().Cast<object>().ToList() } };
			if (weapons.Any()) r["weapon"] = new Dictionary<string, object> { ["update"] = weapons.Distinct().Cast<object>().ToList() };
			if (frags.Any()) r["fragments"] = new Dictionary<string, object> { ["update"] = frags.Distinct().Cast<object>().ToList() };
			return r;
		}

		internal static long Holder(Dictionary<string, object> x) => x.TryGetValue("equip_chara_id", out var v) && v != null ? Convert.ToInt64(v) : -1;

		[Command("character.Equip")]
		static object Equip(Call c)
		{
			var p = c.NeedPlayer();
			long id = c.Long("chara_id");
			var chara = Find(p, id);
			var charas = new List<Dictionary<string, object>> { chara };
			var weapons = new List<Dictionary<string, object>>();
			var frags = new List<Dictionary<string, object>>();
			long ws = c.Long("weapon");
			var w = ws == 0 ? null : WeaponCommands.Find(p, ws);
			var fs = Enumerable.Range(1, 4).Select(i => c.Long("fragments" + i)).ToList();
			var news = fs.Where(s => s != 0).Select(s => FragmentsCommands.Find(p, s)).ToList();
			if (news.Select(f => f["serial_id"]).Distinct().Count() != news.Count) throw new CommandError("400", "CHR-002", "the same fragment twice");
			foreach (var old in p.Weapons.Where(x => Holder(x) == id || x == w))
			{
				long holder = Holder(old);
				if (holder >= 0 && holder != id) { var h = Find(p, holder); h["weapon"] = new Dictionary<string, object>(); charas.Add(h); }
				old["equip_chara_id"] = -1L;
				weapons.Add(old);
			}
			foreach (var old in p.Fragments.Where(x => Holder(x) == id || news.Contains(x)))
			{
				long holder = Holder(old);
				if (holder >= 0 && holder != id)
				{
					var h = Find(p, holder);
					h["fragments"] = ((h.TryGetValue("fragments", out var l) ? l as List<object> : null) ?? new List<object>())
						.Where(e => MasterRows.N((Dictionary<string, object>)e, "serial_id") != MasterRows.N(old, "serial_id")).ToList();
					charas.Add(h);
				}
				old["equip_chara_id"] = -1L;
				frags.Add(old);
			}
			if (w != null) w["equip_chara_id"] = id;
			chara["weapon"] = w == null ? new Dictionary<string, object>() : new Dictionary<string, object> { ["serial_id"] = w["serial_id"], ["weapon_id"] = w["weapon_id"], ["weapon_base_id"] = w.TryGetValue("weapon_base_id", out var b) ? b : 0L };
			var slots = new List<object>();
			for (int i = 0; i < 4; i++)
			{
				if (fs[i] == 0) continue;
				var f = FragmentsCommands.Find(p, fs[i]);
				f["equip_chara_id"] = id;
				slots.Add(new Dictionary<string, object> { ["slot"] = (long)(i + 1), ["serial_id"] = f["serial_id"] });
			}
			chara["fragments"] = slots;
			var r = Lists(charas, weapons, frags);
			if (p.TutorialStep == (int)QmaEnums.TutorialStep.SetFragments && slots.Count > 0) p.TutorialStep = (int)QmaEnums.TutorialStep.TotalPower;
			else if (p.TutorialStep == (int)QmaEnums.TutorialStep.SetWeapon && w != null) p.TutorialStep = (int)QmaEnums.TutorialStep.MypageToWorldmap;
			r["tutorial"] = p.Tutorial();
			return r;
		}

		[Command("character.SetAvatar")]
		static object SetAvatar(Call c)
		{
			var p = c.NeedPlayer();
			var chara = Find(p, c.Long("chara_id"));
			var pos = c.List("set_pos").Select(o => Convert.ToInt64(o)).ToList();
			var ids = c.List("avatar_id").Select(o => Convert.ToInt64(o)).ToList();
			if (pos.Count == 0 || pos.Count != ids.Count) throw new CommandError("400", "CHR-003", "set_pos and avatar_id differ in length");
			var avatar = ((chara.TryGetValue("avatar", out var a) ? a as List<object> : null) ?? new List<object>()).Cast<Dictionary<string, object>>().ToList();
			for (int i = 0; i < pos.Count; i++)
			{
				if (ids[i] != 0) MasterRows.Row(c, "ms_avatar_item", "avatar_id", ids[i]);
				avatar.RemoveAll(x => MasterRows.N(x, "set_pos") == pos[i]);
				if (ids[i] != 0) avatar.Add(new Dictionary<string, object> { ["set_pos"] = pos[i], ["avatar_id"] = ids[i] });
			}
			chara["avatar"] = avatar.Cast<object>().ToList();
			return Lists(new[] { chara }, new Dictionary<string, object>[0], new Dictionary<string, object>[0]);
		}

		[Command("character.SetDeck")]
		static object SetDeck(Call c)
		{
			var p = c.NeedPlayer();
			var chara = Find(p, c.Long("set_chara_id"));
			long pos = c.Long("set_pos"), old = MasterRows.N(chara, "deck_pos");
			if (pos < 0 || pos > 4) throw new CommandError("400", "CHR-004", "bad deck position " + pos);
			var changed = new List<Dictionary<string, object>> { chara };
			foreach (var other in p.Characters.Where(x => x != chara && pos != 0 && MasterRows.N(x, "deck_pos") == pos))
			{
				other["deck_pos"] = old;
				changed.Add(other);
			}
			chara["deck_pos"] = pos;
			return Lists(changed, new Dictionary<string, object>[0], new Dictionary<string, object>[0]);
		}

		static Dictionary<string, object> Scenario(Call c, PlayerState p, long id)
		{
			var s = p.Scenarios.FirstOrDefault(x => MasterRows.N(x, "scenario_id") == id);
			if (s != null) return s;
			var m = MasterRows.Row(c, "ms_character_scenario", "scenario_id", id);
			var frag = MasterRows.Rows(c, "ms_fragments").FirstOrDefault(f => MasterRows.N(f, "scenario_id") == id);
			if (frag != null && !p.Fragments.Any(f => MasterRows.N(f, "fragments_id") == MasterRows.N(frag, "fragments_id")))
				throw new CommandError("400", "CHR-005", "scenario " + id + " is not open");
			p.Scenarios.Add(s = new Dictionary<string, object>
			{
				["scenario_id"] = id, ["character_id"] = MasterRows.N(m, "chara_id"), ["fragments_id"] = MasterRows.N(frag, "fragments_id"), ["type"] = MasterRows.N(m, "type"), ["read"] = 0L,
			});
			return s;
		}

		public static List<object> OpenScenarios(Call c, PlayerState p) =>
			MasterRows.Rows(c, "ms_fragments").Where(f => MasterRows.N(f, "scenario_id") != 0 && p.Fragments.Any(x => MasterRows.N(x, "fragments_id") == MasterRows.N(f, "fragments_id")))
				.Select(f => MasterRows.N(f, "scenario_id")).Distinct().Select(id => (object)Scenario(c, p, id)).ToList();

		[Command("character.ReadScenario")]
		static object ReadScenario(Call c)
		{
			var p = c.NeedPlayer();
			var s = Scenario(c, p, c.Long("scenario_id"));
			if (MasterRows.N(s, "read") == 0) s["read"] = 1L;
			return new Dictionary<string, object> { ["scenario"] = new Dictionary<string, object> { ["update"] = new List<object> { s } } };
		}

		[Command("character.GetScenarioReward")]
		static object GetScenarioReward(Call c)
		{
			var p = c.NeedPlayer();
			long id = c.Long("scenario_id");
			var s = Scenario(c, p, id);
			if (MasterRows.N(s, "read") != 1) throw new CommandError("400", "CHR-006", "scenario " + id + " is unread or its reward was taken");
			s["read"] = 2L;
			var rewards = new List<object>();
			var items = new List<object>();
			foreach (var r in MasterRows.Rows(c, "ms_scenario_reward").Where(r => MasterRows.N(r, "scenario_id") == id))
			{
				long num = MasterRows.N(r, "num");
				rewards.Add(new Dictionary<string, object> { ["category"] = MasterRows.N(r, "category_type"), ["id"] = MasterRows.N(r, "category_id"), ["num"] = num, ["is_direct"] = 1L });
				items.Add(ItemCommands.Add(p, MasterRows.N(r, "category_id"), num));
			}
			return new Dictionary<string, object>
			{
				["reward_list"] = rewards, ["item"] = new Dictionary<string, object> { ["update"] = items },
				["scenario"] = new Dictionary<string, object> { ["update"] = new List<object> { s } },
			};
		}
	}
}
