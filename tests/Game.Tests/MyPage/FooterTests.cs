/*
 * Checks which footer tabs a tutorial step leaves usable, the dialog that a locked tab shows when
 * tapped, and the mission tab's badge after the room update reaches the client.
 */
using System.Linq;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class FooterTests : MyPageTest
	{
		/// <summary>
		/// This order matches the expected arrays below, so labo and market are the third and
		/// fourth entries.
		/// </summary>
		static readonly string[] Tabs = { "home", "party", "labo", "market", "gacha", "mission" };
		static Button Tab(string name) => Get<Button>(Footer, name);

		[Fact]
		public void Footer_TabsStayLockedDuringTheForcedTutorial()
		{
			SignIn(QmaEnums.TutorialStep.MypageToWorldmap);
			Footer.SetInteractable(true);
			UnityEngine.EngineLoop.Run(2);
			// Even two frames after SetInteractable(true), every tab stays locked at this step.
			Assert.All(Tabs, t => Assert.False(Tab(t).interactable));
		}

		[Fact]
		public void Footer_BeginnerLocksLabAndMarketUntilTheirDungeon_MissionTabShowsTheServersBadge()
		{
			SignIn(QmaEnums.TutorialStep.StartMission);
			Footer.SetInteractable(true);
			Assert.Equal(new[] { true, true, false, false, true, true }, Tabs.Select(t => Tab(t).interactable));
			Assert.Equal("Beginner", Get<TextMeshProUGUI>(Footer, "missionTitle").text);
			Assert.Empty(Get<System.Collections.IList>(Tab("mission").GetComponent<QmaBadge>(), "badgeList"));

			Tab("market").GetComponent<EventTrigger>().OnPointerDown(new PointerEventData(null));
			Press("third dungeon", "OK");

			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			Footer.SetInteractable(true);
			// The mission badge gains its one entry only after the room update is sent and the
			// footer is refreshed.
			Until(() => Get<System.Collections.IList>(Tab("mission").GetComponent<QmaBadge>(), "badgeList").Count == 1, 5);
			Assert.Empty(Errors);
		}
	}
}
