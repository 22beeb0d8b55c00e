/*
 * Script function that shakes the screen using a numeric type read from one argument.
 */
namespace QScript.Function.Battle
{
	public class ShakeScreenFunction : BattleEventParserFunction
	{
		internal ShakeScreenFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			var args = Utils.GetFunctionArgs(parser, data, ref from);
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			uint type = 0u;
			// uint.TryParse rejects negatives, decimals and empty text, so "-1" or "1.5" is only
			// logged; "2" passes as type 2.
			if (!uint.TryParse(args[0], out type))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			// The range of valid types is decided by ShakeScreen, not checked here.
			Commands.ShakeScreen(type);
			return new Result(double.NaN, null);
		}
	}
}
