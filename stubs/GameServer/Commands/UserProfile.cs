// Stand-in for the game server's profile card fields (user.GetProfile) and the comment's update time, added to the boot's user commands.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public DateTime CommentTime = DateTime.Now;
	}

	static class UserProfileCommands
	{
		[Extend("user.GetProfile")]
		static void GetProfile(Call c, Dictionary<string, object> r)
		{
			var p = c.State.Find(c.Long("player_id"));
			r["last_comment_update"] = PlayerState.Date(p.CommentTime);
			r["magica"] = p.Magica;
			r["login"] = (long)Math.Max(1, (DateTime.UtcNow.Date - p.RegistTime.Date).Days + 1);
			r["album"] = new Dictionary<string, object> { ["value"] = (long)p.Fragments.Select(f => MasterRows.N(f, "fragments_id")).Distinct().Count(), ["ranking"] = 1L };
		}

		[Extend("user.SetUserComment")]
		static void SetUserComment(Call c, Dictionary<string, object> r)
		{
			if (MasterRows.N(r, "result") == 1) c.Player.CommentTime = DateTime.Now;
		}
	}
}
