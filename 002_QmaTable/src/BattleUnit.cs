/// <summary>
/// Callbacks a battle participant receives at quiz start and on correct or wrong answers.
/// </summary>
public interface BattleUnit
{
	void QuizStart();
	void QuizAnswerCorrect();
	void QuizAnswerWrong();
}
