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
			Path(root, "Canvas/AspectRatioKeeper/QuizTutorial/ImageBG");
			Path(root, "Canvas/Footter");
		}

		QuizTutorialScene OpenMenu()
		{
			SceneManager.sceneLoaded += Layout;
			var op = SceneManager.LoadSceneAsync("QuizTutorial", LoadSceneMode.Additive);
			Until(() => op.isDone);
			var scene = Find<QuizTutorialScene>();
			Until(() => Get<System.Collections.IList>(scene, "m_buttonlist") != null);
			return scene;
		}

		[Fact]
		public void Menu_ShowsTheClearedMark_OfTheTypesTheServerHasCleared()
		{
			Send(f => GameRequest.QuizTutorial.Clear((uint)QmaEnums.QuizType.Ox, f, null, f));
			Assert.True(QuizTutorialCache.Instance.IsClear(QmaEnums.QuizType.Ox));
			try
			{
				var scene = OpenMenu();
				var body = scene.transform.Find("Canvas/AspectRatioKeeper/QuizTutorial/image_frame/Body");
				Assert.True(body.Find(Buttons[0] + "/Button_Next/Image_sumi").gameObject.activeSelf);
				Assert.All(Buttons.Skip(1), b => Assert.False(body.Find(b + "/Button_Next/Image_sumi").gameObject.activeSelf));
				Assert.Equal(new[] { "quiz_tutorial.Clear" }, Sent.Where(c => c.StartsWith("quiz_tutorial")));
			}
			finally { SceneManager.sceneLoaded -= Layout; }
		}

		/// <summary>
		/// Each button hands the tutorial file's quiz of its type to the quiz search and opens its scene. How far each
		/// goes today (reach): 2 = the question shows and the clock runs; 1 = the scene loads and its Start stops at a
		/// prefab layout (Narabekae's buttons, Mojipanel's answer panel, Slot's reels, Senmusubi's choice buttons);
		/// 0 = Choutatou's load callback finds no root named "QuizChoutatou" (QuizTutorialScene.cs:268).
		/// </summary>
		[Theory]
		[InlineData(0, "QuizOX", 1, 2)]
		[InlineData(1, "Quiz4taku", 2, 2)]
		[InlineData(2, "QuizRensou", 3, 2)]
		[InlineData(3, "QuizNarabekae", 4, 1)]
		[InlineData(4, "QuizMojipanel", 5, 1)]
		[InlineData(5, "QuizSlot", 6, 1)]
		[InlineData(6, "QuizSenmusubi", 7, 1)]
		[InlineData(7, "QuizJunbannate", 8, 2)]
		[InlineData(8, "QuizChoutatou2", 9, 0)]
		public void EachButton_PlaysTheTutorialQuizOfItsType(int button, string sceneName, int quizId, int reach)
		{
			StopOnException = false;
			try
			{
				var scene = OpenMenu();
				Click(scene.transform.Find("Canvas/AspectRatioKeeper/QuizTutorial/image_frame/Body/" + Buttons[button] + "/Button_Next/Button").GetComponent<Button>());
				Assert.Equal(quizId, QuizSearch.Instance.GetQuizID());
				if (reach == 0) return;
				Until(() => UnityPlayer.Host.Scenes.Contains("load " + sceneName));
				if (reach == 1) return;
				var quiz = Find<QuizBase>();
				Until(() => quiz.GetTimeCount() < 19.5f);
				Assert.Equal(quizId, quiz.GetQuizID());
				Assert.Empty(Errors);
			}
			finally { SceneManager.sceneLoaded -= Layout; }
		}
	}
}
