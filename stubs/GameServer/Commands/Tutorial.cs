// Stand-in for the game server's tutorial.* commands.
using System.Collections.Generic;

namespace GameServer
{
	static class TutorialCommands
	{
		[Command("tutorial.SetStep")]
		static object SetStep(Call c)
		{
			var p = c.NeedPlayer();
			int step = c.Int("step", -1);
			if (step < 0) throw new CommandError("400", "TUT-001", "bad step");
			p.TutorialStep = step;
			return new Dictionary<string, object> { ["tutorial"] = p.Tutorial() };
		}

		[Command("tutorial.Skip")]
		static object Skip(Call c)
		{
			var p = c.NeedPlayer();
			p.TutorialSkip = 1;
			p.TutorialStep = (int)QmaEnums.TutorialStep.End;
			return new Dictionary<string, object> { ["tutorial"] = p.Tutorial() };
		}
	}
}
