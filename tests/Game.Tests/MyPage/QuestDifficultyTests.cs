using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityPlayer;
using WorldMapScene;
using Xunit;

namespace Game.Tests.MyPage
{
	public class QuestDifficultyTests : GamePlay.GamePlayTest
	{
		/// <summary>My page as its hub test lays it out, the world map as its test does, the story as the story tests do; the battle's scenes as GamePlayTest lays them out.</summary>
		public QuestDifficultyTests()
		{
			MyPageHubTests.MyPageLayout(Fill);
			SceneContent("WorldMap", WorldMapTests.WorldMapLayout);
			SceneContent("Story", Story.StoryTest.Content);
		}

		protected override void Loaded(Scene s)
		{
			if (Fill.TryGetValue(s.name, out var fill)) fill(s.GetRootGameObjects()[0]);
			else base.Loaded(s);
		}

		static string State(WorldMapMain map) => Get<FSM.StateMachine>(map, "m_fsm").GetState().name;

		/// <summary>As the root does after a departure: the quest played (each OX quiz answered right) to its result, tapped through to its OK; then my page, which opens the world map at the quest.</summary>
		static WorldMapMain PlayToTheMap()
		{
			int ends = Count("dungeon.End");
			Run(RootScene.CoStagePlay(false));
			QuizOX answered = null;
			int frame = 0;
			Until(() =>
			{
				var quiz = Find<QuizOX>();
				if (quiz != null && quiz != answered && Get<Button>(quiz, "btnMaru").enabled)
				{
					answered = quiz;
					if (Get<System.Xml.XmlNode>(quiz, "nodeQuiz").SelectSingleNode("answer").InnerText == "1") quiz.SetMaru(); else quiz.SetBatsu();
				}
				var result = Find<DungeonResult.GameResult>();
				if (result != null && frame++ % 30 == 0) Click(Get<Button>(result, Get<GameObject>(result, "m_objButtonOk").activeInHierarchy ? "m_buttonOk" : "m_buttonTapNext"));
				return Count("dungeon.End") > ends && Host.Scenes.Last() == "unload GameResult";
			}, 120);
			Run(RootScene.co_scene("MyPage", RootScene.CoSceneOption.SceneEnd));
			WorldMapMain map = null;
			Until(() => (map = Find<WorldMapMain>()) != null);
			return map;
		}

		static string[] Announced()
		{
			DialogMetis d = null;
			Until(() => (d = Find<DialogMetis>()) != null);
			var lines = Get<TMPro.TextMeshProUGUI>(d, "message").text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
			Click(Get<Button>(d, "close"));
			return lines;
		}

		/// <summary>From the map: the dungeon's icon opens its quest list (its difficulty tabs' states returned); the difficulty's 1-1 (after its story, tapped through, where it plays) opens the departure, whose "Yes" leaves my page for the quest.</summary>
		static (bool, bool, bool) Depart(WorldMapMain map, QmaEnums.DungeonDifficulty difficulty)
		{
			Until(() => State(map) == "SelectDungeon");
			Click(Get<Button>(Object.FindObjectOfType<DungeonIconNormal>(), "m_buttonSelect"));
			QuestSelect.QuestSelect select = null;
			Until(() => (select = Find<QuestSelect.QuestSelect>()) != null && select.IsOpened());
			var tabs = Get<System.Collections.Generic.Dictionary<QmaEnums.DungeonDifficulty, Button>>(Get<QuestSelect.QuestList>(select, "m_questList"), "m_difficultyButtonDic");
			var open = (tabs[QmaEnums.DungeonDifficulty.Normal].interactable, tabs[QmaEnums.DungeonDifficulty.Hard].interactable, tabs[QmaEnums.DungeonDifficulty.Extreme].interactable);
			Click(tabs[difficulty]);
			var quest = Object.FindObjectsOfType<QuestSelect.QuestButton>().Single(b => b.gameObject.activeInHierarchy);
			Assert.Equal("1-1", Get<TMPro.TextMeshProUGUI>(quest, "m_textFloorName").text);
			Click(Get<Button>(quest, "m_button"));
			var confirm = select.DepartureConfirm;
			int n = 0;
			Until(() =>
			{
				if (Find<global::Story>() is global::Story story && ++n % 10 == 0) Click(Get<Button>(story, "m_messegeNextButton"));
				return State(map) == "QuestComfirm" && Get<Animator>(confirm, "m_animator").GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
			}, 60);
			Frames(1);
			Click(Get<Button>(confirm, "m_buttonOk"));
			Press("Depart on this quest?", "Yes");
			Until(() => !SceneManager.GetSceneByName("MyPage").IsValid());
			Assert.Equal(global::MyPage.NextScene.StagePlay, global::MyPage.nextScene);
			Assert.Equal((1u, difficulty), (Result.questId, Result.difficulty));
			return open;
		}

		/// <summary>A new player's first my page of the launch (its room update and start-up events), its world map: quest 1 lists only Normal open; 1-1 Normal departs and is cleared, and my page opens the map at quest 1, which tells
		/// that Hard is open (Extreme waits for Hard), then its help page; Hard's 1-1 departs (10 AP) and plays to its result, and back on the map Extreme is told of and departs. My page sends no further room update.</summary>
		[Fact]
		public void Cleared_1_1_Normal_TheMapInTheSameLaunchOpensHard_WhoseClearOpensExtreme()
		{
			Click(Get<Button>(MyPageHubTests.FirstVisit(), "m_buttonWorldMap"));
			WorldMapMain map = null;
			Until(() => (map = Find<WorldMapMain>()) != null);
			Assert.Equal((true, false, false), Depart(map, QmaEnums.DungeonDifficulty.Normal));

			map = PlayToTheMap();
			Assert.Equal(new[] { "You cleared Normal!", "Academy Woods Hard is now open.", "More dungeons are coming soon." }, Announced());
			WebviewWindow help = null;
			Until(() => (help = Find<WebviewWindow>()) != null);
			Click(help.Close);
			long ap = Player.Ap;
			Assert.Equal((true, true, false), Depart(map, QmaEnums.DungeonDifficulty.Hard));

			map = PlayToTheMap();
			Assert.Equal(ap - 10, Player.Ap);
			Assert.Equal(new[] { "You cleared Hard!", "Academy Woods Extreme is now open." }, Announced());
			Assert.Equal((true, true, true), Depart(map, QmaEnums.DungeonDifficulty.Extreme));
			Assert.Equal(1, Count("user.GetMyRoomUpdateInfo"));
			Assert.Empty(Errors);
		}
	}
}
