/*
 * Fetches a quiz over the quiz API, by id or by genre, and opens the scene its type names, then
 * checks the calls sent, the quiz id and genre, the question text, the buttons, the clock and the
 * early-answer bonus. OpenQuiz waits for the fetch to finish, passes the node to QuizSearch and
 * calls QuizBase.Initialize. Only then does it load the quiz scene and return the QuizBase found
 * there.
 */
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class QuizTests : GamePlayTest
	{
		XmlNode m_Node;

		QuizBase OpenQuiz(uint target = 0, QmaEnums.QuizGenre genre = QmaEnums.QuizGenre.Nongenre)
		{
			var queue = new QuizDataQueue(null);
			var output = new CoroutineOutParameter<XmlNode>();
			bool got = false;
			// A target of 0 asks for one quiz of the given genre; any other value asks for that
			// quiz id.
			Run(Get(target == 0 ? queue.CoGetQuiz(1, genre, output) : queue.CoGetTargetQuiz(target, output), () => got = true));
			Until(() => got);
			m_Node = output.output;
			QuizSearch.Instance.Initialize(m_Node);
			var type = (QmaEnums.QuizType)int.Parse(m_Node.SelectSingleNode("type").InnerText);
			QuizBase.Initialize(0, 0, 0);
			var op = SceneManager.LoadSceneAsync(Utils.GetQuizSceneName(type), LoadSceneMode.Additive);
			Until(() => op.isDone);
			return Find<QuizBase>();
		}

		/// <summary>
		/// Runs the fetch coroutine to its end before calling done, so the waiting flag turns true
		/// only once the output holds the node.
		/// </summary>
		static IEnumerator Get(IEnumerator co, System.Action done)
		{
			yield return co;
			done();
		}

		[Theory]
		[InlineData(103u, "Quiz4taku")]
		[InlineData(104u, "QuizRensou")]
		[InlineData(109u, "QuizJunbannate")]
		public void EachType_FetchedByGetTargetQuiz_OpensItsScene_AndRunsTheClock(uint id, string sceneName)
		{
			var quiz = OpenQuiz(id);
			Assert.Contains("quiz.GetTargetQuiz", Sent);
			Assert.Contains("load " + sceneName, UnityPlayer.Host.Scenes);
			Assert.Equal((int)id, quiz.GetQuizID());
			// Waits up to 10 seconds for the count to drop below 19.5, which shows the clock is
			// running.
			Until(() => quiz.GetTimeCount() < 19.5f, 10);
		}

		[Fact]
		public void OX_FetchedByGetQuiz_ShowsTheQuestion_OpensTheButtons_AndRunsTheClock()
		{
			var quiz = (QuizOX)OpenQuiz();
			// Among the calls starting with "quiz.", only a single GetQuiz may appear, with no
			// target fetch.
			Assert.Equal(new[] { "quiz.GetQuiz" }, System.Linq.Enumerable.Where(Sent, s => s.StartsWith("quiz.")));
			Assert.Equal(101, quiz.GetQuizID());
			Assert.Equal(QmaEnums.QuizGenre.Anime, quiz.GetGenre());
			var line = Get<QuizKokubanLine[]>(Get<QuizKokuban>(quiz, "kokuban"), "m_lines")[0];
			Assert.Equal("The sun rises in the east.", Get<UnityEngine.UI.Text>(line, "m_text").text);
			var maru = Get<UnityEngine.UI.Button>(quiz, "btnMaru");
			Assert.False(maru.enabled);
			Until(() => maru.enabled);
			Until(() => quiz.GetTimeCount() < 19f);
			Assert.False(quiz.IsTimeUp());
		}

		[Fact]
		public void AGenreAskedOverTheApi_GetsAQuizOfThatGenre()
		{
			var quiz = OpenQuiz(genre: QmaEnums.QuizGenre.Geinou);
			Assert.Equal(QmaEnums.QuizGenre.Geinou, quiz.GetGenre());
		}

		[Fact]
		public void EarlyBonus_IsATenthAtFullTime_ScalesWithTheTimeLeft_AndIsZeroWhenNotCorrect()
		{
			var quiz = OpenQuiz();
			var timer = Get<QuizKokuban>(quiz, "kokuban").Timer;
			QuizBase.jJudge = QuizBase.JUDGE.CORRECT;
			quiz.GetEarlyAnswerBonus(out float full);
			Assert.Equal(0.1f, full, 4);
			timer.Reset(8.5f);
			quiz.GetEarlyAnswerBonus(out float half);
			Assert.InRange(quiz.GetTimeCount(), 1f, 16.9f);
			// With the verdict correct, the bonus is a tenth scaled by the time left over 17, so a
			// count of 8.5 gives 0.1 × 8.5 / 17 = 0.05.
			Assert.Equal(0.1f * quiz.GetTimeCount() / 17f, half, 4);
			QuizBase.jJudge = QuizBase.JUDGE.WRONG;
			quiz.GetEarlyAnswerBonus(out float none);
			Assert.Equal(0f, none);
		}
	}
}
