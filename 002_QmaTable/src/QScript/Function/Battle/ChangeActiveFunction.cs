/*
 * Script function taking an object name and a true/false flag, which it passes to ChangeActive to
 * show or hide that object.
 */
using QScript;
using System.Collections.Generic;

namespace QScript.Function.Battle
{
	public class ChangeActiveFunction : BattleEventParserFunction
	{
		internal ChangeActiveFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly two arguments are required; any other count is logged and nothing changes.
			if (args.Count != 2)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			string name = args[0];
			bool isActive;
			// bool.TryParse accepts "true" or "false" in any letter case, so "1" or "yes" fails
			// and is only logged.
			if (!bool.TryParse(args[1], out isActive))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.ChangeActive(name, isActive);
			return new Result(double.NaN, null);
		}
	}
}
