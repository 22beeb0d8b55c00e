/*
 * Script function that plays a sound effect named by one symbol string.
 */
using UnityEngine;

namespace QScript.Function.Battle
{
	public class PlaySeFunction : BattleEventParserFunction
	{
		internal PlaySeFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			var args = Utils.GetFunctionArgs(parser, data, ref from);
			// The symbol is not checked here; an unknown symbol is left to PlaySe.
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.PlaySe(args[0]);
			return new Result(double.NaN, null);
		}
	}
}
