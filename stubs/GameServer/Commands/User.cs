// Stand-in for the game server's user.* commands (the name set at the tutorial's name step moves the step on to the beginner missions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	static class UserCommands
	{
		static Dictionary<string, object> UserData(PlayerState p) => new Dictionary<string, object> { ["user_data"] = p.UserData() };

		static string CheckName(Call c, string key, int max)
		{
			string s = c.Str(key);
			return s.Trim().Length == 0 || s.Length > max || s.IndexOfAny(new[] { '<', '>', '\n' }) >= 0 ? null : s;
		}

		[Command("user.Regist")]
		static object Regist(Call c)
		{
			var p = c.NeedPlayer();
			string name = CheckName(c, "name", 8) ?? throw new CommandError("400", "USR-001", "bad name");
			p.Name = name;
			p.Registered = true;
			if (p.Characters.Count == 0)
				foreach (var r in MasterRows.Rows(c, "ms_character").Where(r => MasterRows.N(r, "first_set") == 1).OrderBy(r => MasterRows.N(r, "sort_id")))
					p.Characters.Add(Character(r, p));
			p.Modified = DateTime.UtcNow;
			return UserData(p);
		}

		/// <summary>A character as the player first has it: its master row's starting stats, in the deck while it has room.</summary>
		internal static Dictionary<string, object> Character(Dictionary<string, object> r, PlayerState p) => new Dictionary<string, object>
		{
			["chara_id"] = r["chara_id"], ["level"] = 1L, ["exp"] = 0L, ["hp"] = r["min_hp"], ["atk"] = r["min_atk"], ["def"] = r["min_def"], ["tec"] = r["min_tec"],
			["mnd"] = r["min_mnd"], ["sp_skill_id"] = r["default_sp_skill_id"], ["deck_pos"] = p.Characters.Count < 4 ? p.Characters.Count + 1L : 0L,
			["fragments"] = new List<object>(), ["weapon"] = new Dictionary<string, object>(), ["avatar"] = new List<object>(), ["skill"] = new List<object>(),
		};

		[Command("user.GetUserData")]
		static object GetUserData(Call c)
		{
			var p = c.NeedPlayer();
			var r = UserData(p);
			r["tutorial"] = p.Tutorial();
			r["character"] = new Dictionary<string, object> { ["refresh"] = p.Characters.ToList<object>() };
			r["fragments"] = new Dictionary<string, object> { ["refresh"] = p.Fragments.ToList<object>() };
			r["scenario"] = new Dictionary<string, object> { ["refresh"] = CharacterCommands.OpenScenarios(c, p) };
			return r;
		}

		[Command("user.GetProfile")]
		static object GetProfile(Call c)
		{
			c.NeedPlayer();
			var p = c.State.Find(c.Long("player_id")) ?? throw new CommandError("404", "USR-404", "no such player");
			return new Dictionary<string, object>
			{
				["player_id"] = p.PlayerId, ["name"] = p.Name, ["comment"] = p.Comment, ["arcade"] = 0L,
				["regist_datetime"] = PlayerState.Date(p.RegistTime), ["modified"] = PlayerState.Date(p.Modified),
			};
		}

		[Command("user.SetNotification")]
		static object SetNotification(Call c)
		{
			var p = c.NeedPlayer();
			p.Notification = c.Bool("notification");
			return new Dictionary<string, object> { ["notification"] = p.Notification ? 1L : 0L };
		}

		[Command("user.SetUserComment")]
		static object SetUserComment(Call c)
		{
			var p = c.NeedPlayer();
			string s = CheckName(c, "comment", 40);
			if (s == null) return new Dictionary<string, object> { ["result"] = 0L, ["input_string"] = c.Str("comment") };
			p.Comment = s;
			var r = UserData(p);
			r["result"] = 1L;
			return r;
		}

		[Command("user.SetUserName")]
		static object SetUserName(Call c)
		{
			var p = c.NeedPlayer();
			string s = CheckName(c, "name", 8);
			if (s == null) return new Dictionary<string, object> { ["result"] = 0L, ["input_string"] = c.Str("name") };
			p.Name = s;
			if (p.TutorialStep == (int)QmaEnums.TutorialStep.InputName) p.TutorialStep = (int)QmaEnums.TutorialStep.StartBeginnerMission;
			var r = UserData(p);
			r["result"] = 1L;
			r["tutorial"] = p.Tutorial();
			return r;
		}
	}
}
