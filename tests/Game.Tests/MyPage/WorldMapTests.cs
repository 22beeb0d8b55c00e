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
	}
}
