/*
 * Script function that switches the camera to a mode named by one string.
 */
using System.Collections.Generic;

namespace QScript.Function.Battle
{
	public class SetCameraModeFunction : BattleEventParserFunction
	{
		internal SetCameraModeFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// The mode string is forwarded without checking; unknown modes are left to
			// SetCameraMode.
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.SetCameraMode(args[0]);
			return new Result(double.NaN, null);
		}
	}
}
