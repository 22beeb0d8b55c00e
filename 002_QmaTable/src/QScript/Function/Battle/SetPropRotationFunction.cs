/*
 * Sets a named object's rotation from three numbers. It parses them into a Vector3 and forwards
 * it, and any parse failure is logged and nothing changes.
 */
using QScript;
using System.Collections.Generic;
using System.Globalization;

namespace QScript.Function.Battle
{
	public class SetPropRotationFunction : BattleEventParserFunction
	{
		internal SetPropRotationFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Four arguments in order name, x, y, z; for example "door", "0", "90", "0" gives
			// Vector3(0, 90, 0).
			if (args.Count != 4)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			string name = args[0];
			float[] values = new float[3];
			for (int n = 0; n < values.Length; n++)
			{
				// Each component uses invariant-culture parsing, and the first bad value stops the
				// call before SetPropRotation runs.
				if (!float.TryParse(args[n + 1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out values[n]))
				{
					parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
					return new Result(double.NaN, null);
				}
			}

			Commands.SetPropRotation(name, new UnityEngine.Vector3(values[0], values[1], values[2]));
			return new Result(double.NaN, null);
		}
	}
}
