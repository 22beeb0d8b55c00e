/*
 * Script function taking one motion type string and passing it to PlayPartyMotion unchanged.
 */
using UnityEngine;

namespace QScript.Function.Battle
{
	public class PlayPartyMotionFunction : BattleEventParserFunction
	{
		internal PlayPartyMotionFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			var args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly one argument; any other count is logged and no motion plays.
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.PlayPartyMotion(args[0]);
			return new Result(double.NaN, null);
		}
	}
}
