/*
 * Moves a named object to a named anchor. Arguments are name, anchor, speed per second and a
 * quaternion flag, parsed in that order, and any failure is logged and stops the move.
 */
using QScript;
using System.Collections.Generic;
using System.Globalization;

namespace QScript.Function.Battle
{
	public class MoveToFunction : BattleEventParserFunction
	{
		internal MoveToFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly four arguments; this form takes an anchor name, while MoveToMTFunction takes
			// raw coordinates.
			if (args.Count != 4)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			string name = args[0];
			string anchorName = args[1];
			float speedPerSec;
			// Invariant culture, so "2.5" is 2.5 on any locale; "2,5" is read with the comma as a
			// thousands separator and gives 25.
			if (!float.TryParse(args[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out speedPerSec))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}
			bool isEnableQuaternion;
			// Only "true" or "false", in any case, is accepted for the flag.
			if (!bool.TryParse(args[3], out isEnableQuaternion))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.MoveTo(name, anchorName, speedPerSec, isEnableQuaternion);
			return new Result(double.NaN, null);
		}
	}
}
