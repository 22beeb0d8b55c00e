/*
 * Floating text over the player or over an enemy. Each function takes exactly one message and
 * forwards it unchanged to its own command.
 */
using System.Collections.Generic;

namespace QScript.Function.Battle
{
	public class FlyTextToPlayerFunction : BattleEventParserFunction
	{
		internal FlyTextToPlayerFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// The message is one argument, so text that the argument parser splits into several
			// parts is rejected and logged instead.
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.FlyTextToPlayer(args[0]);
			return new Result(double.NaN, null);
		}
	}

	/// <summary>
	/// Same parsing as the player version; only the target command differs.
	/// </summary>
	public class FlyTextToEnemyFunction : BattleEventParserFunction
	{
		internal FlyTextToEnemyFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.FlyTextToEnemy(args[0]);
			return new Result(double.NaN, null);
		}
	}
}
