/*
 * Return the result of an earlier choice or answer as the script value. Both forward the commands'
 * string, which the base implementation gives as null.
 */
namespace QScript.Function.Battle
{
	public class GetPrecedingResultChoiceFunction : BattleEventParserFunction
	{
		internal GetPrecedingResultChoiceFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			// No arguments are read; scripts must check for a null result when no result exists.
			string choice = Commands.GetPrecedingResultChoice();
			return new Result(double.NaN, choice);
		}
	}

	public class GetPrecedingResultAnswerFunction : BattleEventParserFunction
	{
		internal GetPrecedingResultAnswerFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			string answer = Commands.GetPrecedingResultAnswer();
			return new Result(double.NaN, answer);
		}
	}
}
