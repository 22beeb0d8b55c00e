using System.Linq;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests.GamePlay
{
	public class ScratchQ : GamePlayTest
	{
		readonly ITestOutputHelper o;
		public ScratchQ(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void Q()
		{
			var queue = new QuizDataQueue(null);
			var output = new CoroutineOutParameter<System.Xml.XmlNode>();
			bool got = false;
			Run(G(queue.CoGetQuiz(1, QmaEnums.QuizGenre.Nongenre, output), () => got = true));
			Until(() => got);
			QuizSearch.Instance.Initialize(output.output);
			QuizBase.Initialize(0, 0, 0);
			var op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("QuizOX", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			Until(() => op.isDone);
			var quiz = Find<QuizOX>();
			var maru = Get<UnityEngine.UI.Button>(quiz, "btnMaru");
			Until(() => maru.enabled);
			maru.onClick.Invoke();
			try { Until(() => QuizBase.bIsQuizEnd, 10); }
			finally { o.WriteLine(string.Join("\n", Logs.Take(3))); }
		}
		static System.Collections.IEnumerator G(System.Collections.IEnumerator co, System.Action done) { yield return co; done(); }
	}
}
