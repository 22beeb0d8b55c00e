/*
 * Moves a named object toward a literal position. It reads six arguments: name, x, y, z, speed per
 * second and a quaternion flag. The three coordinates are parsed into a Vector3, and the first
 * value that fails parsing is logged and stops the call.
 */
using QScript;
using System.Collections.Generic;
using System.Globalization;

namespace QScript.Function.Battle
{
	public class MoveToMTFunction : BattleEventParserFunction
	{
		internal MoveToMTFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Expected order is name, x, y, z, speed, flag, so "box", "1", "0", "-2.5", "3",
			// "true" moves box toward (1, 0, -2.5) at speed 3.
			if (args.Count != 6)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			string name = args[0];
			float[] values = new float[3];
			for (int n = 0; n < values.Length; n++)
			{
				// args[n + 1] skips the name, so values[0..2] take args[1..3]; parsing stops at
				// the first failure, with earlier values already filled.
				if (!float.TryParse(args[n + 1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out values[n]))
				{
					parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
					return new Result(double.NaN, null);
				}
			}
			float speedPerSec;
			if (!float.TryParse(args[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out speedPerSec))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}
			bool isEnableQuaternion;
			if (!bool.TryParse(args[5], out isEnableQuaternion))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			// Speed and flag are forwarded unchecked; a zero or negative speed is left to
			// MoveToMT.
			Commands.MoveToMT(name, new UnityEngine.Vector3(values[0], values[1], values[2]), speedPerSec, isEnableQuaternion);
			return new Result(double.NaN, null);
		}
	}
}
