using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class QuizJudgeTests : GamePlayTest
	{
		static IEnumerator Then(IEnumerator co, System.Action done)
		{
			yield return co;
			done();
		}

		/// <summary>An OX quiz (101: "The sun rises in the east.", ○) answered with its ○ or × button: the magic circle shows where it was pressed, the judge marks play the verdict, the quiz ends.</summary>
		[Theory]
		[InlineData(true, QuizBase.JUDGE.CORRECT)]
		[InlineData(false, QuizBase.JUDGE.WRONG)]
		public void OX_AnAnswerIsJudged_ByTheMarkOfItsVerdict_ThenTheQuizEnds(bool maru, QuizBase.JUDGE verdict)
		{
			var output = new CoroutineOutParameter<System.Xml.XmlNode>();
			bool got = false;
			Run(Then(new QuizDataQueue(null).CoGetTargetQuiz(101, output), () => got = true));
			Until(() => got);
			QuizSearch.Instance.Initialize(output.output);
			QuizBase.Initialize(0, 0, 0);
			var op = SceneManager.LoadSceneAsync("QuizOX", LoadSceneMode.Additive);
			Until(() => op.isDone);
			var quiz = Find<QuizOX>();
			Until(() => Get<UnityEngine.UI.Button>(quiz, "btnMaru").enabled);
			if (maru) quiz.SetMaru(); else quiz.SetBatsu();
			Until(() => QuizBase.bIsQuizEnd);
			Assert.Equal(verdict, QuizBase.jJudge);
			Assert.NotNull(Find<MagicCircle>());
			var judge = Find<QuizJudge>();
			Assert.Same(Get<Transform>(judge, maru ? "m_judgeGood" : "m_judgeBad").GetComponent<Animator>(), Get<Animator>(judge, "m_animatorCurrent"));
			Assert.Empty(Errors);
		}
	}
}
