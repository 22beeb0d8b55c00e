using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class QuizTutorialTests : GamePlayTest
	{
		static readonly string[] Buttons = { "quizGroup/Buttons/QuizButton", "quizGroup/Buttons/QuizButton (1)", "quizGroup/Buttons/QuizButton (2)", "quizGroup/Buttons/QuizButton (3)",
			"quizGroup/Buttons/QuizButton (4)", "quizGroup/Buttons/QuizButton (5)", "quizGroup/Buttons/QuizButton (6)", "quizGroup/Buttons/QuizButton (7)", "quizGroup (1)/Buttons/QuizButton (8)" };

		static Transform Path(Transform t, string path)
		{
			foreach (var name in path.Split('/'))
			{
				var next = t.Find(name);
				if (next == null) { next = new GameObject(name).transform; next.SetParent(t, false); }
				t = next;
			}
			return t;
		}

		/// <summary>The menu's layout as the scene file holds it.</summary>
		static void Layout(Scene s, LoadSceneMode m)
		{
			if (s.name != "QuizTutorial") return;
			var root = s.GetRootGameObjects()[0].transform;
			var body = Path(root, "Canvas/AspectRatioKeeper/QuizTutorial/image_frame/Body");
			foreach (var b in Buttons)
			{
				Path(Path(body, b + "/Button_Next/Button"), "Text_name").gameObject.AddComponent<TMPro.TextMeshProUGUI>();
				Path(body, b + "/Button_Next/Button").gameObject.AddComponent<Button>();
				Path(body, b + "/Button_Next/Image_sumi").gameObject.SetActive(false);
			}
			Path(root, "Button_Back").gameObject.AddComponent<Button>();
		}

		[Fact]
		public void Menu_ShowsTheClearedMark_OfTheTypesTheServerHasCleared()
		{
			Send(f => GameRequest.QuizTutorial.Clear((uint)QmaEnums.QuizType.Ox, f, null, f));
			Assert.True(QuizTutorialCache.Instance.IsClear(QmaEnums.QuizType.Ox));
			SceneManager.sceneLoaded += Layout;
			try
			{
				var op = SceneManager.LoadSceneAsync("QuizTutorial", LoadSceneMode.Additive);
				Until(() => op.isDone);
				var scene = Find<QuizTutorialScene>();
				Until(() => Get<System.Collections.IList>(scene, "m_buttonlist") != null);
				var body = scene.transform.Find("Canvas/AspectRatioKeeper/QuizTutorial/image_frame/Body");
				Assert.True(body.Find(Buttons[0] + "/Button_Next/Image_sumi").gameObject.activeSelf);
				Assert.All(Buttons.Skip(1), b => Assert.False(body.Find(b + "/Button_Next/Image_sumi").gameObject.activeSelf));
				Assert.Equal(new[] { "quiz_tutorial.Clear" }, Sent.Where(c => c.StartsWith("quiz_tutorial")));
			}
			finally { SceneManager.sceneLoaded -= Layout; }
		}
	}
}
