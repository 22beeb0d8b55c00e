/*
 * Script function that shows a party two-way choice from a message and two option strings.
 */
using System.Collections.Generic;

namespace QScript.Function.Battle
{
	public class ExecutePtChoices2Function : BattleEventParserFunction
	{
		internal ExecutePtChoices2Function(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Arguments are in order message, first choice, second choice; any other count is
			// logged and the choice is not shown.
			if (args.Count != 3)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.ExecutePtChoices2(args[0], args[1], args[2]);
			return new Result(double.NaN, null);
		}
	}
}
