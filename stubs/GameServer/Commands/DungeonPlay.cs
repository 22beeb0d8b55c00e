// Stand-in for the game server's dungeon play commands (Start, Create, Continue, UseItem, Resume, Result, Retire, End, ReadScenario) over the dungeon master tables; the tutorial's two quests move the tutorial step on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public Dictionary<string, object> Play;
		/// <summary>The seed of the next dungeon played (its rooms' draws and the game's); 0 draws one.</summary>
		public long DungeonSeed;
	}

	static class DungeonPlayCommands
	{
		const long ContinueStones = 100;
		/// <summary>The tutorial's quests (not in the dungeon lists): the step a player is at while one is played, and the step its clear moves on to.</summary>
		internal static readonly Dictionary<long, (QmaEnums.TutorialStep play, QmaEnums.TutorialStep clear)> TutorialQuests = new Dictionary<long, (QmaEnums.TutorialStep, QmaEnums.TutorialStep)>
		{
			[99998] = (QmaEnums.TutorialStep.FirstBattle, QmaEnums.TutorialStep.MypageToCharadetail),
			[99999] = (QmaEnums.TutorialStep.SecondBattle, QmaEnums.TutorialStep.MypageToGacha),
		};

		static void TutorialStep(PlayerState p, long quest, bool clear)
		{
			if (TutorialQuests.TryGetValue(quest, out var t) && p.TutorialStep < (int)(clear ? t.clear : t.play)) p.TutorialStep = (int)(clear ? t.clear : t.play);
		}
		static long N(Dictionary<string, object> d, string k) => MasterRows.N(d, k);
		static List<Dictionary<string, object>> Rows(Call c, string t) => MasterRows.Rows(c, t);

		static Dictionary<string, object> Floor(Call c, long quest, long difficulty) =>
			Rows(c, "ms_dungeon_floor").FirstOrDefault(r => N(r, "quest_id") == quest && N(r, "difficulty") == difficulty)
			?? throw new CommandError("400", "DGN-001", "no quest " + quest + "/" + difficulty);

		static Dictionary<string, object> Play(Call c) => c.NeedPlayer().Play ?? throw new CommandError("400", "DGN-002", "no dungeon in play");

		static T Lot<T>(Random rnd, IList<T> rows, Func<T, long> prob)
		{
			long total = rows.Sum(prob), r = total > 0 ? (long)(rnd.NextDouble() * total) : 0;
			foreach (var row in rows) if ((r -= prob(row)) < 0) return row;
			return rows.FirstOrDefault();
		}

		internal static Dictionary<string, object> Monster(Call c, Random rnd, long group)
		{
			var m = Lot(rnd, Rows(c, "ms_dungeon_monster_prob").Where(r => N(r, "group_id") == group).ToList(), r => N(r, "prob"));
			var row = Rows(c, "ms_dungeon_monster").FirstOrDefault(r => N(r, "monster_id") == N(m, "monster_id"))
				?? throw new CommandError("500", "DGN-003", "no monster for group " + group);
			return new Dictionary<string, object>
			{
				["monster_id"] = N(row, "monster_id"), ["hp"] = N(row, "hp"), ["atk"] = N(row, "atk"), ["def"] = N(row, "def"),
				["first_counter"] = N(row, "first_counter"), ["atk_counter"] = N(row, "atk_counter"),
				["emblem"] = new List<object> { new Dictionary<string, object> { ["hp"] = 100L, ["emblem"] = N(row, "emblem_id") } },
			};
		}

		static List<object> Drops(Call c, Random rnd, Dictionary<string, object> floor, long quest, bool boss)
		{
			var rows = Rows(c, "ms_dungeon_drop").Where(r => N(r, "dungeon_id") == N(floor, "dungeon_id") && (N(r, "quest_id") == 0 || N(r, "quest_id") == quest)).ToList();
			if (rows.Count == 0) return new List<object>();
			var d = Lot(rnd, rows, r => N(r, boss ? "boss_prob" : "prob"));
			return new List<object> { new Dictionary<string, object> { ["drop_id"] = N(d, "drop_id"), ["box_rarity"] = N(d, "box_rarity") } };
		}

		static Dictionary<string, object> Battle(Call c, Random rnd, Dictionary<string, object> floor, long quest, long group, bool boss) =>
			new Dictionary<string, object> { ["monster"] = Monster(c, rnd, group), ["reward"] = Drops(c, rnd, floor, quest, boss) };

		/// <summary>The weapon a deck member fights with: the one worn, else the character's default weapon (bare hands, serial 0).</summary>
		internal static long WeaponId(Call c, Dictionary<string, object> ch, Dictionary<string, object> w) =>
			N(w, "weapon_id") != 0 ? N(w, "weapon_id") : N(MasterRows.Rows(c, "ms_character").FirstOrDefault(r => N(r, "chara_id") == N(ch, "chara_id")), "default_weapon_id");

		static List<object> Deck(Call c, PlayerState p)
		{
			var deck = new List<object>();
			foreach (var ch in p.Characters.Where(x => N(x, "deck_pos") > 0).OrderBy(x => N(x, "deck_pos")))
			{
				var w = ch.TryGetValue("weapon", out var wo) ? wo as Dictionary<string, object> : null;
				deck.Add(new Dictionary<string, object>
				{
					["player_id"] = p.PlayerId, ["user_id"] = p.PlayerId, ["comment"] = p.Comment, ["user_name"] = p.Name,
					["chara_id"] = N(ch, "chara_id"), ["level"] = Math.Max(1, N(ch, "level")), ["hp"] = N(ch, "hp"), ["atk"] = N(ch, "atk"),
					["def"] = N(ch, "def"), ["tec"] = N(ch, "tec"), ["mnd"] = N(ch, "mnd"), ["sp_skill_id"] = N(ch, "sp_skill_id"),
					["weapon"] = new Dictionary<string, object>
					{
						["weapon_id"] = WeaponId(c, ch, w), ["hp"] = N(w, "hp"), ["atk"] = N(w, "atk"), ["def"] = N(w, "def"),
						["tec"] = N(w, "tec"), ["mnd"] = N(w, "mnd"), ["skill"] = w != null && w.TryGetValue("skill", out var s) ? s : new List<object>(),
					},
					["fragments"] = new List<object>(),
					["avatar"] = ch.TryGetValue("avatar", out var av) ? av : new List<object>(),
				});
			}
			return deck;
		}

		[Command("dungeon.Start")]
		static object Start(Call c)
		{
			var p = c.NeedPlayer();
			long quest = c.Long("quest_id"), difficulty = c.Long("difficulty");
			var floor = Floor(c, quest, difficulty);
			bool week = N(floor, "week_day") < 7;
			long gems = week ? DungeonListCommands.WeekNeed(p, quest) : 0;
			if (gems < 0) throw new CommandError("400", "DGN-011", "weekday quest closed for today");
			if (p.Ap < N(floor, "need_ap")) throw new CommandError("400", "DGN-010", "not enough ap");
			if (p.StoneBuy + p.StoneFree < gems) throw new CommandError("400", "DGN-012", "not enough stones");
			p.Ap -= N(floor, "need_ap");
			long free = Math.Min(p.StoneFree, gems);
			p.StoneFree -= free;
			p.StoneBuy -= gems - free;
			if (week) DungeonListCommands.WeekPlayed(p, quest);
			p.Play = new Dictionary<string, object> { ["quest_id"] = quest, ["difficulty"] = difficulty, ["key"] = ServerState.NewKey(), ["seed"] = p.DungeonSeed != 0 ? p.DungeonSeed : (long)new Random().Next(1, int.MaxValue) };
			TutorialStep(p, quest, false);
			return new Dictionary<string, object> { ["key"] = p.Play["key"], ["user_data"] = p.UserData(), ["tutorial"] = p.Tutorial() };
		}

		[Command("dungeon.Create")]
		static object Create(Call c)
		{
			var play = Play(c);
			if (play.TryGetValue("data", out var made)) return made;
			long quest = (long)play["quest_id"], difficulty = (long)play["difficulty"], seed = (long)play["seed"];
			var floor = Floor(c, quest, difficulty);
			var rnd = new Random((int)seed);
			var rooms = new List<object>();
			foreach (var r in Rows(c, "ms_dungeon_room").Where(r => N(r, "quest_id") == quest && N(r, "difficulty") == difficulty).OrderBy(r => N(r, "room_id")))
			{
				bool boss = N(r, "type") >= 30;
				var room = new Dictionary<string, object>();
				if (N(r, "event_group_id") != 0)
				{
					var ev = Lot(rnd, Rows(c, "ms_dungeon_event_prob").Where(x => N(x, "group_id") == N(r, "event_group_id")).ToList(), x => N(x, "prob"));
					var evRow = Rows(c, "ms_dungeon_event").First(x => N(x, "event_id") == N(ev, "event_id"));
					var e = new Dictionary<string, object> { ["event_id"] = N(evRow, "event_id"), ["reward"] = Drops(c, rnd, floor, quest, boss) };
					string[] keys = { "rand", "battle1", "battle2", "battle3" };
					for (int i = 0; i < keys.Length; i++)
					{
						long id = N(evRow, "monster_id" + Math.Max(1, i)), group = id != 0 ? id : N(r, "monster_group_id");
						e[keys[i]] = Battle(c, rnd, floor, quest, group, boss);
					}
					room["event"] = e;
				}
				else room["battle"] = Battle(c, rnd, floor, quest, N(r, "monster_group_id"), boss);
				rooms.Add(room);
			}
			var data = new Dictionary<string, object>
			{
				["room_info"] = new Dictionary<string, object>
				{
					["quest_property"] = new Dictionary<string, object>
					{
						["play_type"] = N(floor, "week_day") == 7 ? 1L : 2L, ["dungeon_id"] = N(floor, "dungeon_id"), ["quest_id"] = quest,
						["difficulty"] = difficulty, ["rand_seed"] = seed, ["multi_fragments"] = new List<object>(),
					},
					["room"] = rooms,
				},
				["deck_info"] = Deck(c, c.Player),
			};
			play["data"] = data;
			return data;
		}

		[Command("dungeon.DungeonContinue")]
		static object Continue(Call c)
		{
			var p = c.NeedPlayer();
			Play(c);
			if (p.StoneBuy + p.StoneFree < ContinueStones) throw new CommandError("400", "DGN-020", "not enough stones");
			long free = Math.Min(p.StoneFree, ContinueStones);
			p.StoneFree -= free;
			p.StoneBuy -= ContinueStones - free;
			p.Play["continue"] = N(p.Play, "continue") + 1;
			return new Dictionary<string, object> { ["user_data"] = p.UserData() };
		}

		[Command("dungeon.UseItem")]
		static object UseItem(Call c)
		{
			var p = c.NeedPlayer();
			Play(c);
			var item = p.Items.FirstOrDefault(i => N(i, "item_id") == c.Long("item_id") && N(i, "num") > 0) ?? throw new CommandError("400", "DGN-030", "no item " + c.Long("item_id"));
			item["num"] = N(item, "num") - 1;
			return new Dictionary<string, object> { ["item"] = Items(p) };
		}

		[Command("dungeon.Resume")]
		static object Resume(Call c)
		{
			var p = c.NeedPlayer();
			if (p.Play == null) throw new CommandError("700", "DGN-050", "no battle to resume");
			return new Dictionary<string, object> { ["quest_id"] = p.Play["quest_id"], ["difficulty"] = p.Play["difficulty"], ["key"] = p.Play["key"], ["status"] = p.Play.ContainsKey("data") ? 2L : 1L };
		}

		static Dictionary<string, object> Items(PlayerState p) => new Dictionary<string, object> { ["refresh"] = p.Items.ToList<object>() };

		static Dictionary<string, object> NewWeapon(Call c, long id)
		{
			var m = MasterRows.Row(c, "ms_weapon", "weapon_id", id);
			return new Dictionary<string, object> { ["serial_id"] = c.State.NewId(), ["weapon_id"] = id, ["weapon_base_id"] = N(m, "weapon_base_id"), ["level"] = 0L, ["atk"] = N(m, "atk"),
				["lock"] = 0L, ["max_skill"] = 0L, ["skill"] = new List<object>(), ["get_date"] = PlayerState.Date(DateTime.Now) };
		}

		static List<object> Rewards(Call c, long rewardId, long reason)
		{
			var list = new List<object>();
			var p = c.Player;
			foreach (var r in Rows(c, "ms_dungeon_reward").Where(r => N(r, "reward_id") == rewardId && rewardId != 0))
			{
				long cat = N(r, "category_type"), id = N(r, "category_id"), num = Math.Max(1, N(r, "num"));
				long ex = 0;
				if (cat == 6) p.Magica += num;
				else if (cat == 4) p.StoneFree += num;
				else if (cat == 1) for (int i = 0; i < num; i++) { var f = GachaCommands.NewFragment(c, id); p.Fragments.Add(f); ex = N(f, "serial_id"); }
				else if (cat == 3) for (int i = 0; i < num; i++) { var w = NewWeapon(c, id); p.Weapons.Add(w); ex = N(w, "serial_id"); }
				else ItemCommands.Add(p, id, num);
				list.Add(new Dictionary<string, object> { ["category"] = cat, ["id"] = id, ["ex_id"] = ex, ["num"] = num, ["reason"] = reason, ["is_direct"] = 1L, ["is_new"] = false });
			}
			return list;
		}

		static object Finish(Call c, bool clear)
		{
			var p = c.NeedPlayer();
			var play = Play(c);
			if (!play.TryGetValue("data", out var dataObj)) throw new CommandError("400", "DGN-040", "dungeon not created");
			long quest = (long)play["quest_id"], difficulty = (long)play["difficulty"], roomNum = Math.Max(0, c.Long("room_num"));
			var floor = quest == 0 ? null : Floor(c, quest, difficulty);
			var info = (Dictionary<string, object>)((Dictionary<string, object>)dataObj)["room_info"];
			var rooms = info["room"] as List<object>;
			if (roomNum > rooms.Count) throw new CommandError("400", "DGN-041", "room_num over " + rooms.Count);
			var roomRows = Rows(c, "ms_dungeon_room").Where(r => N(r, "quest_id") == quest && N(r, "difficulty") == difficulty).OrderBy(r => N(r, "room_id")).Take((int)roomNum).ToList();
			var rewardList = new List<object>();
			foreach (Dictionary<string, object> room in rooms.Take((int)roomNum))
			{
				var b = (room.TryGetValue("battle", out var bo) ? bo : room["event"]) as Dictionary<string, object>;
				foreach (Dictionary<string, object> d in (List<object>)b["reward"])
				{
					var drop = Rows(c, "ms_dungeon_drop").FirstOrDefault(r => N(r, "drop_id") == N(d, "drop_id"));
					rewardList.AddRange(Rewards(c, N(drop, "reward_id"), 2));
				}
			}
			long charaExp = roomRows.Sum(r => N(r, "chara_exp")), fragExp = roomRows.Sum(r => N(r, "fragments_exp")), magica = 0;
			var result = new Dictionary<string, object> { ["dungeon_play_type"] = ((Dictionary<string, object>)info["quest_property"])["play_type"] };
			string clearKey = quest + "/" + difficulty;
			if (clear)
			{
				if (roomNum != rooms.Count) throw new CommandError("400", "DGN-042", "clear before the last room");
				magica = N(floor, "min_magica");
				p.Magica += magica;
				rewardList.AddRange(Rewards(c, N(floor, "clear_reward_id"), 3));
				result["first_reward_list"] = p.Dungeon.ContainsKey(clearKey) ? new List<object>() : Rewards(c, N(floor, "first_clear_reward_id"), 4);
				if (floor != null) p.Dungeon[clearKey] = 1L;
				TutorialStep(p, quest, true);
				foreach (var kv in DungeonListCommands.Lists(c, p)) result[kv.Key] = kv.Value;
			}
			foreach (var ch in p.Characters.Where(x => N(x, "deck_pos") > 0))
			{
				ch["exp"] = N(ch, "exp") + charaExp;
				var next = Rows(c, "ms_character_level").Where(r => N(r, "need_exp") <= N(ch, "exp")).Select(r => N(r, "level")).DefaultIfEmpty(N(ch, "level")).Max();
				ch["level"] = Math.Max(N(ch, "level"), next);
			}
			p.Extra["quiz_history"] = c.Str("quiz_log");
			p.Play = null;
			result["reward_list"] = rewardList;
			result["get_magica"] = magica;
			result["chara_exp"] = charaExp;
			result["fragments_exp"] = fragExp;
			result["user_data"] = p.UserData();
			result["tutorial"] = p.Tutorial();
			result["item"] = Items(p);
			result["fragments"] = new Dictionary<string, object> { ["refresh"] = p.Fragments.ToList<object>() };
			result["weapon"] = new Dictionary<string, object> { ["refresh"] = p.Weapons.ToList<object>() };
			result["character"] = new Dictionary<string, object> { ["update"] = p.Characters.Where(x => N(x, "deck_pos") > 0).ToList<object>() };
			return result;
		}

		[Command("dungeon.Result")]
		static object Result(Call c) => Finish(c, true);

		[Command("dungeon.Retire")]
		static object Retire(Call c) => Finish(c, false);

		[Command("dungeon.End")]
		static object End(Call c)
		{
			var p = c.NeedPlayer();
			p.Play = null;
			return new Dictionary<string, object> { ["user_data"] = p.UserData() };
		}

		[Command("dungeon.ReadScenario")]
		static object ReadScenario(Call c)
		{
			c.NeedPlayer().Extra["scenario_read_" + c.Long("quest_id")] = 1L;
			return null;
		}
	}
}
