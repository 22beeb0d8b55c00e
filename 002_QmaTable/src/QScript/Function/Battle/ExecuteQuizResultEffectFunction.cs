/*
 * Two argument-free script functions that trigger the quiz result effect and the treasure box
 * reward effect, each returning NaN with null text.
 */
namespace QScript.Function.Battle
{
	public class ExecuteQuizResultEffectFunction : BattleEventParserFunction
	{
		internal ExecuteQuizResultEffectFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Commands.ExecuteQuizResultEffect();
			return new Result(double.NaN, null);
		}
	}

	public class FallTreasureBoxFunction : BattleEventParserFunction
	{
		internal FallTreasureBoxFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		/// <summary>
		/// No arguments are parsed, and no check here ties this call to an earlier quiz.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Commands.FallTreasureBox();
			return new Result(double.NaN, null);
		}
	}
}
