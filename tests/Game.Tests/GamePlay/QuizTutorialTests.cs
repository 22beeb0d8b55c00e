using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class QuizTutorialTests : GamePlayTest
	{
		static readonly string[] Buttons = { "quizGroup/Buttons/QuizButton", "quizGroup/Buttons/QuizButton (1)", "quizGroup/Buttons/QuizButton (2)", "quizGroup/Buttons/QuizButton (3)",
			"quizGroup/Buttons/QuizButton (4)", "quizGroup/Buttons/QuizButton (5)", "quizGroup/Buttons/QuizButton (6)", "quizGroup/Buttons/QuizButton (7)", "quizGroup (1)/Buttons/QuizButton (8)" };

		public QuizTutorialTests()
		{
			SceneManager.sceneLoaded += (s, m) => { if (s.name == "QuizTutorial") Layout(s.GetRootGameObjects()[0].transform); };
			SceneManager.sceneLoaded += (s, m) => QuizContent(s.GetRootGameObjects().FirstOrDefault()?.GetComponent<QuizBase>());
		}

		/// <summary>The menu's layout as the scene file holds it.</summary>
		static void Layout(Transform root)
		{
			var body = Lay<Transform>(root, "Canvas/AspectRatioKeeper/QuizTutorial/image_frame/Body");
			foreach (var b in Buttons)
			{
				Lay<TMPro.TextMeshProUGUI>(body, b + "/Button_Next/Button/Text_name");
				Lay<Button>(body, b + "/Button_Next/Button");
				Lay<Transform>(body, b + "/Button_Next/Image_sumi").gameObject.SetActive(false);
			}
			Lay<Button>(root, "Button_Back");
			Lay<Transform>(root, "Canvas/AspectRatioKeeper/QuizTutorial/ImageBG");
			Lay<Transform>(root, "Canvas/Footter");
		}

		/// <summary>What each quiz scene's file holds inside it that its code reads: the templates that it clones beside themselves (Narabekae's tile,
		/// Mojipanel's key and answer panel, Slot's reel with its letter, Senmusubi's row), their parents and the Buttons, Texts, Animators and
		/// layout on them; Junbannate's choices' Animators; Choutatou's UI.</summary>
		static void QuizContent(QuizBase quiz)
		{
			GameObject On(string field) { var g = Get<GameObject>(quiz, field); g.SetActive(true); return g; }
			switch (quiz)
			{
				case QuizNarabekae _:
					On("objChoicesParent").AddComponent<HorizontalLayoutGroup>();
					var tile = Lay<Button>(On("objChoicesBtnPrefab").transform, "Button").gameObject;
					tile.AddComponent<EventTrigger>();
					tile.AddComponent<Animator>();
					Lay<Text>(tile.transform, "Text");
					Lay<RectTransform>(tile.transform, "collision");
					On("objOkBtn").AddComponent<Button>();
					break;
				case QuizMojiPanel _:
					var panel = On("objAnsPanelPrefab").transform;
					panel.SetParent(On("objAnsPanelsParent").transform, false);
					On("objBSBtn").transform.SetParent(panel.parent, false);
					Lay<Text>(panel, "Text");
					Lay<Animator>(panel, "Panelblack");
					var key = On("objChoicesBtnPrefab");
					key.AddComponent<Button>();
					key.AddComponent<Animator>();
					Lay<Text>(key.transform, "Text");
					On("objChoicesParentUpper");
					On("objChoicesParentBottom");
					break;
				case QuizSlot _:
					var reel = On("NodeSlot");
					var slot = reel.AddComponent<SlotChoice>();
					var scroll = reel.AddComponent<ScrollRectAdsorb>();
					scroll.movementType = ScrollRect.MovementType.Unrestricted;
					scroll.viewport = Lay<RectTransform>(reel.transform, "Viewport");
					scroll.content = Lay<RectTransform>(scroll.viewport, "Content");
					scroll.content.pivot = new Vector2(0.5f, 1f);
					scroll.content.localPosition = new Vector3(0f, 150f);
					scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
					scroll.content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
					slot.SlotTextCanvus = scroll.content.gameObject;
					slot.SlotTextNode.transform.SetParent(scroll.content, false);
					slot.SlotTextNode.SetActive(true);
					slot.SlotTextNode.AddComponent<Animator>();
					slot.SlotTextNode.AddComponent<LayoutElement>().preferredHeight = 100f;
					Lay<Text>(slot.SlotTextNode.transform, "Text");
					On("NodeSlotCanvus");
					break;
				case QuizSenmusubi _:
					var row = On("ChoiceButtonNode").AddComponent<SenmusubiChoice>();
					row.Line.AddComponent<LineRenderer>();
					row.AdditionalLine.AddComponent<Image>();
					row.AdditionalLine.AddComponent<Animator>();
					break;
				case QuizJunbannate _:
					foreach (var c in Get<JunbannateChoice[]>(quiz, "ChoiceToggle")) c.ToggleObject.AddComponent<Animator>();
					break;
				case QuizChoutatou2 _:
					ChoutatouContent(Get<QuizChoutatou2UI>(quiz, "m_choutatouUI"));
					break;
			}
		}

		/// <summary>Choutatou's UI as its scene holds it: the page scroll (its view, the page and button templates, the swap parent), the count-down
		/// (its controller counts 3, 2, 1) and answer count with their Animators, the common parts' stars (an easing star in each of the four effect slots) and balloons under
		/// "MultiCommonParts" with its "Result" canvas; the UI on.</summary>
		internal static void ChoutatouContent(QuizChoutatou2UI ui)
		{
			var pages = Get<QuizChoutatou2Scroll>(ui, "m_scrollCurrent");
			var view = Lay<ScrollRect>(pages.transform, "View");
			view.viewport = Lay<RectTransform>(view.transform, "Viewport");
			view.content = Lay<RectTransform>(view.viewport, "Content");
			Set(pages, "m_scroll", view);
			Set(pages, "m_scrollAdsorb", view.gameObject.AddComponent<ScrollRectAdsorbEx>());
			Set(pages, "m_scrollConvetor", view.gameObject.AddComponent<ScrollRectConveyorEx>());
			Set(pages, "m_transformSwap", Lay<Transform>(pages.transform, "Swap"));
			foreach (var f in new[] { "m_srcPage8", "m_srcPage12" }) { Set(pages, f, Lay<QuizChoutatou2Page>(pages.transform, f)); Lay<GridLayoutGroup>(pages.transform, f); }
			var button = Lay<QuizChoutatou2Button>(pages.transform, "Button");
			foreach (var f in new[] { "m_curveButtonPush", "m_curveButtonRelease" }) Set(button, f, AnimationCurve.Linear(0f, 0f, 0.1f, 0f));
			Set(pages, "m_srcObjChoutatouButton", button);
			var countDown = Get<QuizChoutatou2CountDown>(ui, "m_countDown");
			SceneAnimator.OnRoot(countDown, "m_animator", "Assets/Animations/Choutatou2CountDown.controller");
			var count = Get<QuizChoutatou2AnswerCount>(ui, "m_answerCount");
			Set(count, "m_animator", count.gameObject.AddComponent<Animator>());
			var parts = Get<MultiCommonParts>(ui, "m_multiCommonParts");
			parts.name = "MultiCommonParts";
			Lay<Transform>(parts.transform, "Result");
			parts.objConnecting = new GameObject("Connecting");
			foreach (var slot in parts.objEffect)
			{
				var star = Lay<StarEffectController>(slot.transform, "Star");
				star.objController = star.gameObject;
				star.gameObject.AddComponent<Easing.EasingTransform>();
			}
			foreach (var balloon in parts.objFukidashi) { balloon.AddComponent<Animator>(); Lay<TMPro.TextMeshPro>(balloon.transform, "Text"); }
			foreach (var c in new Component[] { pages, count, countDown, parts, ui }) c.gameObject.SetActive(true);
		}

		QuizTutorialScene OpenMenu()
		{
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
			var scene = OpenMenu();
			var body = scene.transform.Find("Canvas/AspectRatioKeeper/QuizTutorial/image_frame/Body");
			Assert.True(body.Find(Buttons[0] + "/Button_Next/Image_sumi").gameObject.activeSelf);
			Assert.All(Buttons.Skip(1), b => Assert.False(body.Find(b + "/Button_Next/Image_sumi").gameObject.activeSelf));
			Assert.Equal(new[] { "quiz_tutorial.Clear" }, Sent.Where(c => c.StartsWith("quiz_tutorial")));
		}

		/// <summary>A finger's tap on the object: the touch begins and the pointer goes down on it, then the touch ends and the pointer goes up.</summary>
		static void Tap(EventTrigger on)
		{
			foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Ended })
			{
				Input.touches = new[] { new Touch { fingerId = 0, phase = phase } };
				Frames(1);
				if (phase == TouchPhase.Began) on.OnPointerDown(new PointerEventData(null)); else on.OnPointerUp(new PointerEventData(null));
			}
			Input.touches = null;
			Frames(1);
		}

		/// <summary>The player's answer, right or wrong, through what the quiz shows: the choice of that text (the method its button calls), the tiles
		/// tapped into order, the keys of the word, each reel turned to its letter, each row linked to its match, the toggles in order, every right
		/// choice pressed.</summary>
		static void Answer(QuizBase quiz, bool right)
		{
			switch (quiz)
			{
				case QuizOX ox:
					if (right) ox.SetMaru(); else ox.SetBatsu();
					break;
				case Quiz4taku _:
				case QuizRensou _:
					var pick = System.Array.FindIndex(Get<Text[]>(quiz, "textChoices"), t => (t.text == (quiz is Quiz4taku ? "Apple" : "Cat")) == right);
					quiz.GetType().GetMethod("SetChoice" + (pick + 1)).Invoke(quiz, null);
					break;
				case QuizNarabekae narabekae:
					var tiles = Get<GameObject[]>(quiz, "objChoices").Where(g => g != null).ToList();
					for (int i = 0; i < tiles.Count; i++)
					{
						var order = tiles.OrderBy(g => g.transform.localPosition.x).ToList();
						var want = order.Skip(i).First(g => g.GetComponentInChildren<Text>().text == "ABCD".Substring(i, 1));
						if (want == order[i]) continue;
						Tap(order[i].GetComponentInChildren<EventTrigger>());
						Tap(want.GetComponentInChildren<EventTrigger>());
						Until(() => Get<int>(quiz, "iSwap1") < 0);
					}
					narabekae.SetOK();
					break;
				case QuizMojiPanel mojipanel:
					var keys = Get<GameObject[]>(quiz, "objChoicesBtn").Where(g => g != null).ToList();
					foreach (var letter in right ? "CAT" : "XYZ") Click(keys.First(k => k.GetComponentInChildren<Text>().text == letter.ToString()).GetComponent<Button>());
					mojipanel.PushOKAction();
					break;
				case QuizSlot _:
					var reels = Get<SlotChoice[]>(quiz, "SlotNodeChoice");
					for (int i = 0; i < reels.Length; i++)
						for (int turn = 0; turn < 3 && (reels[i].GetCurrentAnswer() == "CAT".Substring(i, 1)) != right; turn++)
						{
							Click(reels[i].ButtonUp);
							Until(() => Get<bool>(Get<ScrollRectAdsorb>(reels[i], "SlotScroll"), "m_stable"));
							Frames(1);
						}
					Click(Get<Button>(quiz, "DesideButton"));
					break;
				case QuizSenmusubi _:
					var rows = Get<SenmusubiChoice[]>(quiz, "ChoiceBtn");
					var sound = new[] { "Cat", "Dog", "Cow", "Duck" }.Zip(new[] { "Meow", "Woof", "Moo", "Quack" }, (l, r) => (l, r)).ToDictionary(x => x.l, x => x.r);
					foreach (var left in rows)
					{
						left.ButtonL.isOn = true;
						rows.First(r => r.ButtonLabelR.text == sound[left.ButtonLabelL.text]).ButtonR.isOn = true;
					}
					break;
				case QuizJunbannate _:
					var choices = Get<JunbannateChoice[]>(quiz, "ChoiceToggle").Where(c => c.gameObject.activeSelf).OrderBy(c => System.Array.IndexOf(new[] { "One", "Two", "Three", "Four" }, c.ToggleText.text)).ToList();
					if (!right) choices.Reverse();
					foreach (var c in choices) c.ChoiceToggle.isOn = true;
					break;
				case QuizChoutatou2 _:
					Assert.Equal("1", Get<TMPro.TextMeshPro>(Get<QuizChoutatou2CountDown>(Get<QuizChoutatou2UI>(quiz, "m_choutatouUI"), "m_countDown"), "m_tmpCount").text);
					foreach (var b in Get<System.Collections.Generic.List<QuizChoutatou2Button>>(Get<QuizChoutatou2Scroll>(Get<QuizChoutatou2UI>(quiz, "m_choutatouUI"), "m_scrollCurrent"), "m_buttonList").Where(b => b.GetIsCorrect()))
						b.PushPlayer();
					break;
			}
		}

		/// <summary>
		/// Each button hands the tutorial file's first quiz of its type to the quiz search (the OX button quiz 1, not the second tutorial battle's
		/// OX quiz 2; the four-choice button quiz 10) and opens its scene over the menu; the quiz shows its question, runs its clock, takes the
		/// player's answer and judges it; then the scene goes, the menu comes back and the type's first clear is sent and marked on its button.
		/// Right or wrong as each type gives it cheaply (Choutatou is judged only on its quota or the time).
		/// </summary>
		[Theory]
		[InlineData(0, 1, "QuizOX", true)]
		[InlineData(1, 10, "Quiz4taku", false)]
		[InlineData(2, 3, "QuizRensou", true)]
		[InlineData(3, 4, "QuizNarabekae", true)]
		[InlineData(4, 5, "QuizMojipanel", false)]
		[InlineData(5, 6, "QuizSlot", true)]
		[InlineData(6, 7, "QuizSenmusubi", true)]
		[InlineData(7, 8, "QuizJunbannate", false)]
		[InlineData(8, 9, "QuizChoutatou2", true)]
		public void EachButton_PlaysTheTutorialQuizOfItsType_JudgesTheAnswer_AndReturnsToTheMenu(int button, int quizId, string sceneName, bool right)
		{
			var scene = OpenMenu();
			var body = scene.transform.Find("Canvas/AspectRatioKeeper/QuizTutorial/image_frame/Body/" + Buttons[button] + "/Button_Next");
			Click(body.Find("Button").GetComponent<Button>());
			Assert.Equal(quizId, QuizSearch.Instance.GetQuizID());
			Until(() => UnityPlayer.Host.Scenes.Contains("load " + sceneName));
			var quiz = Find<QuizBase>();
			var question = Get<RectMask2DFillAmount>(Get<QuizKokubanLine[]>(Get<QuizKokuban>(quiz, "kokuban"), "m_lines")[0], "m_mask");
			Until(() => question.fillAmount > 0f);
			Assert.Equal(quizId, quiz.GetQuizID());
			var time = quiz.GetTimeCount();
			Until(() => quiz.GetTimeCount() < time);
			Answer(quiz, right);
			Until(() => QuizBase.bIsQuizEnd);
			Assert.Equal(right ? QuizBase.JUDGE.CORRECT : QuizBase.JUDGE.WRONG, QuizBase.jJudge);
			Until(() => UnityPlayer.Host.Scenes.Contains("unload " + sceneName) && body.Find("Image_sumi").gameObject.activeSelf);
			Assert.True(scene.transform.Find("Canvas/AspectRatioKeeper/QuizTutorial/image_frame").gameObject.activeSelf);
			Assert.Equal(1, Count("quiz_tutorial.Clear"));
			Assert.Empty(Errors);
		}
	}
}
