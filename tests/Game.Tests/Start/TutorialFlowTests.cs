using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityPlayer;
using Xunit;

namespace Game.Tests.Start
{
	public class TutorialFlowTests : GamePlay.GamePlayTest
	{
		public TutorialFlowTests() : base(start: true) { }

		/// <summary>What the title's and the first download's scene files hold: texts behind their TMP_Text fields, the download's Next button.</summary>
		protected override void Loaded(Scene s)
		{
			if (s.name == "Title" || s.name == "Confirmation" || s.name == "AssetDownloadFirst")
				foreach (var c in s.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>(true)).ToList())
					for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
						foreach (var f in t.GetFields(Any | System.Reflection.BindingFlags.DeclaredOnly))
							if (f.FieldType == typeof(TMP_Text) && f.GetValue(c) == null)
							{
								var go = new GameObject(f.Name);
								go.transform.SetParent(c.transform, false);
								f.SetValue(c, go.AddComponent<TextMeshProUGUI>());
							}
			if (s.name == "AssetDownloadFirst") Get<GameObject>(s.GetRootGameObjects()[0].GetComponent<SceneFlowBase>(), "m_ObjNext").AddComponent<Button>();
			base.Loaded(s);
		}

		[Fact]
		public void NewUser_TakesTheTutorial_TwoTutorialBattlesAndMyPagesStepsToItsEnd()
		{
			Host.Start();
			Until(() => Find<TitleScene>() != null, 60);
			Frames(60);
			Find<TitleScene>().OnGameStart();
			Until(() => Find<Confirmation>() != null && Get<TMP_Text>(Find<Confirmation>(), "m_TextConfirmMessage").text != "");
			Find<Confirmation>().OnConsent();
			AssetDownloadFirst dl = null;
			Until(() => (dl = Find<AssetDownloadFirst>()) != null && Get<GameObject>(dl, "m_ObjNext").activeSelf, 60);
			dl.SendMessage("OnNext");
			Press(Master.StringAccessor.Get("DIALOG_TUTORIAL_SKIP_MESSAGE"), Master.StringAccessor.Get("DIALOG_YES"));
			Assert.Equal(new[] { "ダンジョンに入ったわ", "敵が現れたわ", "クイズに正解すると攻撃できるの", "正解よ！攻撃しましょう", "敵をたおしたわ", "宝箱が出たわね" }, Play("load GameResult"));
			Assert.Equal((int)QmaEnums.TutorialStep.FirstBattle, Server.State.Players.Values.Single().TutorialStep);
			Assert.Equal(new[] { "手に入れた報酬よ" }, Play("unload GameResult"));
			Assert.Equal((int)QmaEnums.TutorialStep.MypageToCharadetail, Server.State.Players.Values.Single().TutorialStep);
		}

		/// <summary>Plays as a user would until the scene event: taps through the navigator's lines (a touch that begins, then ends), answers each OX quiz right; returns the navigator's cuts in their order.</summary>
		static List<string> Play(string until)
		{
			var lines = new List<string>();
			int frame = 0;
			QuizOX answered = null;
			Until(() =>
			{
				var quiz = Find<QuizOX>();
				if (quiz != null)
				{
					Input.touches = null;
					if (Get<Button>(quiz, "btnMaru").enabled && quiz != answered)
					{
						answered = quiz;
						if (Get<System.Xml.XmlNode>(quiz, "nodeQuiz").SelectSingleNode("answer").InnerText == "1") quiz.SetMaru(); else quiz.SetBatsu();
					}
					return false;
				}
				var phase = frame++ % 3;
				Input.touches = phase == 2 ? null : new[] { new Touch { fingerId = 0, phase = phase == 0 ? TouchPhase.Began : TouchPhase.Ended } };
				var navi = Find<TutorialNavi>();
				if (navi != null && Get<StoryMessageBox>(navi, "m_messageBox").gameObject.activeInHierarchy && Texts(Get<StoryMessageBox>(navi, "m_messageBox")) is string line && line != "" && (lines.Count == 0 || lines[^1] != line)) lines.Add(line);
				return Host.Scenes.Contains(until);
			}, 120);
			Input.touches = null;
			return lines;
		}
	}
}
