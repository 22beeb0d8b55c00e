/*
 * Runs the opening sequence. It parses six arguments, an asset path, a name, source and
 * destination anchor names, a speed and a quaternion flag, and hands them in one call to Prologue.
 */
using System.Collections.Generic;
using System.Globalization;

namespace QScript.Function.Battle
{
	public class PrologueFunction : BattleEventParserFunction
	{
		internal PrologueFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Six arguments in that order; the four strings pass through as written, and only
			// speed and flag are parsed.
			if (args.Count != 6)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			string relativePath = args[0];
			string name = args[1];
			string srcPosName = args[2];
			string destPosName = args[3];
			float speedPerSec = 0.0f;
			// Invariant-culture float, so "1.5" is 1.5 whatever the device locale; a failure is
			// logged and skips the whole prologue.
			if (!float.TryParse(args[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out speedPerSec))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}
			bool isEnableQuaternion = false;
			if (!bool.TryParse(args[5], out isEnableQuaternion))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			// Forwards in the same order as the script arguments, so swapping the source and
			// destination strings reverses the move.
			Commands.Prologue(relativePath, name, srcPosName, destPosName, speedPerSec, isEnableQuaternion);
			return new Result(double.NaN, null);
		}
	}
}
