using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityPlayer;
using WorldMapScene;
using Xunit;

namespace Game.Tests.MyPage
{
	public class WorldMapTests : MyPageTest
	{
		/// <summary>What the WorldMap scene holds: the quest select's parent, and the map under the scroll's world root with the icon of the first world's dungeon (its sprite named as the dungeon's icon).</summary>
		public WorldMapTests() => SceneContent("WorldMap", WorldMapLayout);

		internal static void WorldMapLayout(GameObject root)
		{
			var main = root.GetComponent<WorldMapMain>();
			Get<Transform>(main, "m_parentQuestSelect").gameObject.SetActive(true);
			var scroll = Get<WorldMapScroll>(main, "m_worldMapScroll");
			scroll.gameObject.SetActive(true);
			var world = Get<Transform>(scroll, "m_transformWorldRoot");
			world.gameObject.SetActive(true);
			var map = new GameObject("WorldMap");
			map.transform.SetParent(world, false);
			Set(map.AddComponent<WorldMap>(), "m_normalDungeonIcons", new[] { "dungeon_001", "dungeon_10010" }.Select(name =>
			{
				var icon = new GameObject(name);
				icon.transform.SetParent(map.transform, false);
				var normal = icon.AddComponent<DungeonIconNormal>();
				Get<Image>(normal, "m_imageDungeonIcon").sprite = new Sprite { name = name };
				Get<Button>(normal, "m_buttonSelect").gameObject.AddComponent<Animator>();
				return normal;
			}).ToArray());
		}

		static string State(WorldMapMain map) => Get<FSM.StateMachine>(map, "m_fsm").GetState().name;

		/// <summary>At the map step (nothing cleared, so no difficulty is announced) the navigator's scripts play the tutorial board's cuts: 801 opens the quest list, 805 the tutorial quest's departure, 809 (after a tap on the board) starts it.</summary>
		[Fact]
		public void AtTheMapStep_TheTutorialBoardPlaysItsCuts_FromTheQuestListToTheTutorialQuestsDeparture()
		{
			SignIn(QmaEnums.TutorialStep.MypageToWorldmap);
			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			var map = Open<WorldMapMain>("WorldMap");
			var played = new System.Collections.Generic.List<string>();
			Until(() =>
			{
				Assert.Null(Object.FindObjectOfType<DialogMetis>());
				Tap();
				var state = Get<Animator>(Find<TutorialBoard>(), "m_animatorCut").GetCurrentAnimatorStateInfo(0);
				foreach (var n in new[] { "cut_801", "cut_805", "cut_809" })
					if (state.IsName(n) && !played.Contains(n)) played.Add(n);
				return played.Contains("cut_809");
			}, 30);
			Assert.Equal(new[] { "cut_801", "cut_805", "cut_809" }, played);
			Assert.True(Find<QuestSelect.QuestSelect>().DepartureConfirm.gameObject.activeInHierarchy);
			Assert.DoesNotContain("load Story", Host.Scenes);
			Until(() =>
			{
				Click(Get<Button>(Find<TutorialBoard>(), "m_button"));
				return !SceneManager.GetSceneByName("WorldMap").IsValid();
			});
			Assert.Equal(global::MyPage.NextScene.StagePlay, global::MyPage.nextScene);
			Assert.Equal(1u, Result.questId);
		}

		/// <summary>1-1 cleared (so its story has played): the map first tells that its Hard is open (Extreme waits for Hard), then its help page; the quest list opens Normal and Hard.</summary>
		[Fact]
		public void QuestSelect_ADungeonIconListsItsQuests_AQuestOpensTheDeparture_WhoseYesStartsTheQuest()
		{
			SignIn();
			Player.Dungeon["1/1"] = 1L;
			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			var map = Open<WorldMapMain>("WorldMap");
			Assert.Equal(new[] { "You cleared Normal!", "Academy Woods Hard is now open.", "More dungeons are coming soon." },
				Get<TMPro.TextMeshProUGUI>(Find<DialogMetis>(), "message").text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries));
			Click(Get<Button>(Find<DialogMetis>(), "close"));
			Click(Find<WebviewWindow>().Close);
			Until(() => State(map) == "SelectDungeon");

			Click(Get<Button>(Object.FindObjectOfType<DungeonIconNormal>(), "m_buttonSelect"));
			var select = Find<QuestSelect.QuestSelect>();
			Until(() => select.IsOpened());
			var tabs = Get<System.Collections.Generic.Dictionary<QmaEnums.DungeonDifficulty, Button>>(Get<QuestSelect.QuestList>(select, "m_questList"), "m_difficultyButtonDic");
			Assert.Equal((true, true, false), (tabs[QmaEnums.DungeonDifficulty.Normal].interactable, tabs[QmaEnums.DungeonDifficulty.Hard].interactable, tabs[QmaEnums.DungeonDifficulty.Extreme].interactable));
			var quest = Object.FindObjectsOfType<QuestSelect.QuestButton>().Single();
			Assert.Equal("1-1", Get<TMPro.TextMeshProUGUI>(quest, "m_textFloorName").text);
			Click(Get<Button>(quest, "m_button"));

			var confirm = select.DepartureConfirm;
			Until(() => State(map) == "QuestComfirm" && Get<Animator>(confirm, "m_animator").GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);
			Frames(1);
			Assert.Equal("1-1", Get<TMPro.TextMeshProUGUI>(confirm.TransformStoryQuestPos.GetComponentInChildren<QuestSelect.QuestButton>(), "m_textFloorName").text);
			Click(Get<Button>(confirm, "m_buttonOk"));
			Press("Depart on this quest?", "Yes");
			Until(() => !SceneManager.GetSceneByName("WorldMap").IsValid());
			Assert.Equal(global::MyPage.NextScene.StagePlay, global::MyPage.nextScene);
			Assert.Equal((1u, QmaEnums.DungeonDifficulty.Normal), (Result.questId, Result.difficulty));
			Assert.Empty(Errors);

			long ap = Player.Ap;
			Run(RootScene.CoStagePlay(false));
			Until(() => Host.Scenes.Contains("load GamePlayStage"));
			Assert.Equal(new[] { "dungeon.Start", "dungeon.Create" }, Sent.Where(c => c.StartsWith("dungeon.")));
			Assert.Equal(ap - 5, Player.Ap);
		}
	}
}
