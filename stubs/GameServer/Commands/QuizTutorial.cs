// Stand-in for the game server's quiz_tutorial.* commands: the quiz types whose tutorial the player has cleared.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	static class QuizTutorialCommands
	{
		[Command("quiz_tutorial.Clear")]
		static object Clear(Call c)
		{
			var p = c.NeedPlayer();
			long type = c.Long("type");
			if (type <= 0) throw new CommandError("400", "QTU-001", "bad quiz type");
			if (!p.Extra.TryGetValue("quiz_tutorial", out var o)) p.Extra["quiz_tutorial"] = o = new List<object>();
			var list = (List<object>)o;
			if (!list.Cast<Dictionary<string, object>>().Any(d => (long)d["quiz_type"] == type))
				list.Add(new Dictionary<string, object> { ["quiz_type"] = type, ["clear_date"] = PlayerState.Date(System.DateTime.UtcNow) });
			return new Dictionary<string, object> { ["quiz_tutorial"] = list };
		}
	}
}
