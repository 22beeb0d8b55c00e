/*
 * Script function that hides a named object with a smoke effect.
 */
namespace QScript.Function.Battle
{
	public class VanishWithSmokeEffectFunction : BattleEventParserFunction
	{
		internal VanishWithSmokeEffectFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			var args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly one argument, the object name, forwarded as written to the command.
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.VanishWithSmokeEffect(args[0]);
			return new Result(double.NaN, null);
		}
	}
}
