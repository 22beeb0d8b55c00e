/*
 * Script function that calls ExecuteNormalBattleFunction on the commands with no argument parsing
 * and returns NaN with null text.
 */
namespace QScript.Function.Battle
{
	public class ExecuteNormalBattleFunction : BattleEventParserFunction
	{
		internal ExecuteNormalBattleFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Commands.ExecuteNormalBattleFunction();
			return new Result(double.NaN, null);
		}
	}
}
