/*
 * Script function that ends the event by calling ExitEvent, with no arguments read.
 */
namespace QScript.Function.Battle
{
	public class ExitEventFunction : BattleEventParserFunction
	{
		internal ExitEventFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Commands.ExitEvent();
			return new Result(double.NaN, null);
		}
	}
}
