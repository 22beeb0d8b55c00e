/*
 * Starts quizzes from scripts. The no-argument form calls ExecuteNormalQuiz; the other form takes
 * exactly one difficulty string.
 */
using QScript;

namespace QScript.Function.Battle
{
	public class ExecuteNormalQuizFunction : BattleEventParserFunction
	{
		internal ExecuteNormalQuizFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		/// <summary>
		/// Reads no arguments, so any text after the function name is left unparsed by this call.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Commands.ExecuteNormalQuiz();
			return new Result(double.NaN, null);
		}
	}

	public class ExecuteQuizWithDifficultyFunction : BattleEventParserFunction
	{
		internal ExecuteQuizWithDifficultyFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			var args = Utils.GetFunctionArgs(parser, data, ref from);
			// The difficulty string is passed through as written; unknown values are not checked
			// here and are left to the commands implementation.
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			Commands.ExecuteQuizWithDifficulty(args[0]);
			return new Result(double.NaN, null);
		}
	}
}
