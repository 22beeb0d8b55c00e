/*
 * Script function that fires an animation trigger on a named object.
 */
using QScript;
using System.Collections.Generic;

namespace QScript.Function.Battle
{
	public class SetAnimationTriggerFunction : BattleEventParserFunction
	{
		internal SetAnimationTriggerFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly two arguments, object name then trigger name, both passed as written.
			if (args.Count != 2)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			string name = args[0];
			string trigger = args[1];
			Commands.SetAnimationTrigger(name, trigger);
			return new Result(double.NaN, null);
		}
	}
}
