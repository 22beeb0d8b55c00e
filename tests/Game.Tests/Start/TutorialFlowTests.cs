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
		/// <summary>My page as its hub test lays it out, with its character status's table; the equip scene as the characters' tests lay it out; the world map as its test lays it out (the quest select's parent, the map with the icons of the first world's dungeons).</summary>
		public TutorialFlowTests() : base(start: true)
		{
			MyPage.MyPageHubTests.MyPageLayout(Fill);
			var page = Fill["MyPage"];
			SceneContent("MyPage", root =>
			{
				page(root);
				Characters.CharactersTest.StatusTableLayout(Get<StatusTable>(Get<object>(root.GetComponent<global::MyPage>(), "m_charaStatusSet"), "m_statusTable"));
			});
			SceneContent("CharaEquip", root => Characters.CharactersTest.EquipLayout(root.GetComponent<CharaEquip>()));
			SceneContent("WorldMap", MyPage.WorldMapTests.WorldMapLayout);
		}

		/// <summary>What the title's and the first download's scene files hold: texts behind their TMP_Text fields, the download's Next button; the battle's scenes as GamePlayTest lays them out, the others as the test fills them.</summary>
		protected override void Loaded(Scene s)
		{
			if (s.name == "Title" || s.name == "Confirmation" || s.name == "AssetDownloadFirst") Title.TitleTest.Texts(s);
			if (s.name == "AssetDownloadFirst") Get<GameObject>(s.GetRootGameObjects()[0].GetComponent<SceneFlowBase>(), "m_ObjNext").AddComponent<Button>();
			if (s.name.StartsWith("Quiz") || new[] { "GamePlay", "GamePlayStage", "BattleStd", "GameResult" }.Contains(s.name)) base.Loaded(s);
			else if (Fill.TryGetValue(s.name, out var fill)) fill(s.GetRootGameObjects()[0]);
			AttackPositions(s);
		}

		/// <summary>Where the stage file places the spots the party runs to before the enemy: ahead of the players, so a run takes its frames.</summary>
		static void AttackPositions(Scene s)
		{
			if (s.name != "GamePlayStage") return;
			var stage = s.GetRootGameObjects()[0].GetComponent<GamePlayStage>();
			foreach (var spot in stage.objPlayerAttackPositionsShort.Concat(stage.objPlayerAttackPositionsLong)) spot.position = new Vector3(0, 0, 2);
		}

		/// <summary>A new user from the start: the title's terms agreed, the first download, "Yes" to the tutorial. The first tutorial battle (quest 99998) plays its navigator's lines, its OX quiz,
		/// the attack that fells the enemy and the drop box; its result its line, and its clear (the server's step: first battle, then my page to the character) brings the first-clear fragment and weapon.
		/// My page's steps: Leon's status, the equip screen where the picked fragment and weapon are equipped (the server moves the step on each) and the weapon's strength pages, then the world map's
		/// board to the tutorial quest's departure. The second tutorial battle (quest 99999): its OX quiz answered wrong twice (the navigator's retry, then her answer shown), the third asking answering itself right in forced mode, the fragment skill and the attack that leaves the enemy standing,
		/// the enemy's count-down and attack, the special skill's cut-in and hit that fells the enemy, the victory line; its result (tapped through) moves the step on to the gacha. My page opens the gacha in its tutorial
		/// layout, whose free draw (the server's tutorial summon) plays the product and the result and moves the step on to the name; my page's lines lead to the name input, and the name sent moves
		/// the step on to the beginner missions, whose lines end the forced tutorial (the step sent: start of the missions) on my page opened anew.</summary>
		[Fact]
		public void NewUser_YesToTheTutorial_FirstTutorialBattle_MyPagesSteps_SecondTutorialBattle_Gacha_Name_UpToTheBeginnerMissions()
		{
			Host.Start();
			Until(() => Find<TitleScene>() != null, 60);
			Find<TitleScene>().OnGameStart();
			Until(() => Find<Confirmation>() != null && Get<TMP_Text>(Find<Confirmation>(), "m_TextConfirmMessage").text != "");
			Find<Confirmation>().OnConsent();
			AssetDownloadFirst download = null;
			Until(() => (download = Find<AssetDownloadFirst>()) != null && Get<GameObject>(download, "m_ObjNext").activeSelf, 60);
			download.SendMessage("OnNext");
			Press(Master.StringAccessor.Get("DIALOG_TUTORIAL_SKIP_MESSAGE"), Master.StringAccessor.Get("DIALOG_YES"));
			var player = Server.State.Players.Values.Single();

			Assert.Equal(new[] { "ダンジョンに入ったわ", "敵が現れたわ", "クイズに正解すると攻撃できるの", "正解よ！攻撃しましょう", "敵をたおしたわ", "宝箱が出たわね" }, Play(_ => Host.Scenes.Contains("load GameResult")));
			Assert.Equal((int)QmaEnums.TutorialStep.FirstBattle, player.TutorialStep);
			Assert.Equal(new[] { "手に入れた報酬よ" }, Play(_ => Host.Scenes.Contains("unload GameResult")));
			Assert.Equal((int)QmaEnums.TutorialStep.MypageToCharadetail, player.TutorialStep);
			Assert.Equal((1, 1), (player.Fragments.Count, player.Weapons.Count));

			Assert.Equal(new[] { "ここがマイページよ", "レオンをタップしてみて", "装備を整えましょう", "かけらをセットしましょう", "このかけらを選んで", "装備ボタンを押して", "総合力が上がったわ", "次は武器よ",
				"武器を装備しましょう", "このタブよ", "この武器を選んで", "装備ボタンを押して", "武器を強化しましょう", "強化ボタンを押して", "これで準備はばっちりね", "準備ができたわね", "ワールドマップへ行きましょう",
				"ここがワールドマップよ", "クエストを選んでね", "出発の確認よ", "さあ出発しましょう" }, Play(_ => Host.Scenes.Count(x => x == "load GamePlay") == 2));
			var leon = player.Characters.Single(c => (long)c["chara_id"] == (long)QmaEnums.CharaId.Leon);
			Assert.Equal((player.Weapons[0]["serial_id"], player.Fragments[0]["serial_id"]), (((Dictionary<string, object>)leon["weapon"])["serial_id"], ((Dictionary<string, object>)((List<object>)leon["fragments"])[0])["serial_id"]));
			Assert.Equal(new[] { "load MyPage", "load CharaEquip", "unload CharaEquip", "load WorldMap", "unload WorldMap", "unload MyPage", "load GamePlay" }, Host.Scenes.SkipWhile(x => x != "load MyPage"));

			int hp = 0;
			var judges = new List<QuizBase.JUDGE>();
			Assert.Equal(new[] { "強い敵ね", "残念、もう一度よ", "答えはこれよ", "かけらのスキルが発動したわ", "まだ倒せないわね", "敵の攻撃までの回数が減ったわ", "敵の攻撃がくるわ", "必殺技ゲージがたまったわ", "必殺技を使いましょう" },
				Play(l => { hp = hp == 0 ? (int)(Find<GamePlayScene>()?.enemyStatus.currentHp ?? 0) : hp; return l.Contains("必殺技を使いましょう"); }, wrong: 2, judges: judges));
			Assert.Equal(new[] { QuizBase.JUDGE.WRONG, QuizBase.JUDGE.WRONG, QuizBase.JUDGE.CORRECT }, judges);
			Assert.Equal((int)QmaEnums.TutorialStep.SecondBattle, player.TutorialStep);
			Assert.Equal(new[] { "dungeon.Start", "dungeon.Create", "dungeon.Result", "dungeon.Start", "dungeon.Create" }, Sent.Where(c => c.StartsWith("dungeon.")));
			Assert.Equal(3, Host.Scenes.Skip(Host.Scenes.LastIndexOf("load GamePlay")).Count(x => x == "load QuizOX"));
			var scene = Find<GamePlayScene>();
			Assert.InRange(scene.enemyStatus.currentHp, 1u, (uint)hp - 1);
			Assert.True(scene.playerStatus.currentHp < scene.playerStatus.maxHp);

			bool cutin = false;
			uint? fallen = null;
			Assert.Equal(new[] { "必殺技を使いましょう", "よくやったわ" }, Play(l =>
			{
				cutin |= GameObject.Find("Hissatuwaza(Clone)") != null;
				if (fallen == null && l[^1] == "よくやったわ") fallen = Find<GamePlayScene>().enemyStatus.currentHp;
				return Host.Scenes.Count(x => x == "unload GameResult") == 2;
			}));
			Assert.True(cutin);
			Assert.Equal(0u, fallen);
			Assert.Equal((int)QmaEnums.TutorialStep.MypageToGacha, player.TutorialStep);

			Assert.Equal(new[] { "ここでかけらを召喚できるわ", "かけらが手に入ったわね", "仲間がそろったわね", "次はあなたの名前を教えて" }, Play(_ => Find<NameInput>() != null));
			Assert.Equal((100L, 11, (int)QmaEnums.TutorialStep.InputName), ((long)player.GachaHistory.Single()["gacha_id"], player.Fragments.Count, player.TutorialStep));
			EnterName("Alice");
			Assert.Equal(new[] { "いい名前ね", "これからよろしくね", "初心者ミッションが始まるわ", "ミッションをこなして報酬をもらいましょう" },
				Play(_ => ResponseCacheBase<TutorialCache>.Instance.Step == QmaEnums.TutorialStep.StartMission));
			Assert.Equal(("Alice", (int)QmaEnums.TutorialStep.StartMission), (player.Name, player.TutorialStep));
			Assert.True(ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial);
			EngineLoop.Run(30);
			Assert.NotNull(Find<global::MyPage>());
			Assert.Equal(new[] { "unload GameResult", "load MyPage", "load GachaSelect2", "load GachaProduct", "unload GachaProduct", "load GachaResult", "unload GachaResult", "unload GachaSelect2",
				"load NameInput", "unload NameInput", "unload MyPage", "load MyPage" }, Host.Scenes.Skip(Host.Scenes.LastIndexOf("load GameResult") + 1));
			Assert.Equal(new[] { "gacha.Exec", "user.SetUserName", "user.GetUserData", "tutorial.SetStep", "user.GetMyRoomUpdateInfo" }, Sent.SkipWhile(c => c != "gacha.Exec"));
			Assert.Empty(Errors);
		}

		/// <summary>Plays as a user would until the condition on the lines shown holds: taps through the navigator's lines (a touch that begins, then ends) and the tutorial board, closes the navigator's dialog, taps on through a result's pages to its OK and skips the gacha's product, answers as many quizzes wrong as wrong says and the rest right (the OX quiz's other button, then its ○ or ×, once its buttons are enabled) and presses nothing on a quiz in forced mode, which answers itself; returns the lines in their order, and adds each quiz's judge to judges.</summary>
		static List<string> Play(System.Func<List<string>, bool> until, double seconds = 60, int wrong = 0, List<QuizBase.JUDGE> judges = null)
		{
			var lines = new List<string>();
			int frame = 0;
			QuizBase answered = null;
			bool asking = false;
			Until(() =>
			{
				var quiz = Find<QuizBase>();
				if (quiz == null && asking) judges?.Add(QuizBase.jJudge);
				asking = quiz != null;
				if (quiz != null)
				{
					Input.touches = null;
					var answer = Get<System.Xml.XmlNode>(quiz, "nodeQuiz").SelectSingleNode("answer").InnerText;
					if (quiz != answered && quiz is QuizOX ox && !ox.forceCorrectMode && Get<Button>(ox, "btnMaru").enabled)
					{
						answered = quiz;
						if ((answer == "1") == (wrong-- <= 0)) ox.SetMaru(); else ox.SetBatsu();
					}
					return false;
				}
				var metis = Find<DialogMetis>();
				if (metis != null) Click(Get<Button>(metis, "close"));
				var result = Find<DungeonResult.GameResult>();
				if (result != null && frame % 30 == 0) Click(Get<Button>(result, Get<GameObject>(result, "m_objButtonOk").activeInHierarchy ? "m_buttonOk" : "m_buttonTapNext"));
				var product = Find<GachaProduct>();
				if (product != null && frame % 30 == 0) Click(Get<Button>(product, "m_buttonSkip"));
				var board = Find<TutorialBoard>();
				if (board != null && frame % 3 == 1 && Get<Button>(board, "m_button").gameObject.activeInHierarchy) Click(Get<Button>(board, "m_button"));
				var phase = frame++ % 3;
				Input.touches = phase == 2 ? null : new[] { new Touch { fingerId = 0, phase = phase == 0 ? TouchPhase.Began : TouchPhase.Ended } };
				var navi = Find<TutorialNavi>();
				var box = navi != null ? Get<StoryMessageBox>(navi, "m_messageBox") : null;
				if (box != null && box.gameObject.activeInHierarchy && Texts(box) is string line && line != "" && (lines.Count == 0 || lines[^1] != line)) lines.Add(line);
				return until(lines);
			}, seconds);
			Input.touches = null;
			return lines;
		}
	}
}
