/*
 * Tests the daily login bonus screen that my page opens after the tutorial. The constructor builds
 * the scenes and moves the server's player to the missions step. Visit then opens my page, closes
 * the two windows that come before the bonus list, and returns the list once its items exist. Each
 * test changes player or table data before calling Visit.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class LoginBonusTests : MyPageTest
	{
		public LoginBonusTests()
		{
			MyPageHubTests.MyPageLayout(Fill);
			// The list prefab and its Image are added here because the screen reads them for the
			// total reward panel.
			SceneContent("LoginBonusListType", root =>
			{
				var total = Get<GameObject>(root.GetComponent<LoginBonusListType>(), "m_tuusanItemObject").AddComponent<LoginBonusListPrefub>();
				Get<GameObject>(total, "m_itemObject").AddComponent<Image>();
			});
			// Signs in at the name step and fetches the room update before the step moves on, so
			// my page later treats the update as recent.
			SignIn(QmaEnums.TutorialStep.InputName);
			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.StartMission, f));
		}

		/// <summary>My page opened anew at the tutorial's end, within the hour of its room update made during the tutorial: it asks again (the server's flag), through its start-up web view and Metis, to the day's login bonus screen.</summary>
		static LoginBonusListType Visit()
		{
			// Sets the last successful my page call to the server's current time, keeping it
			// within the hour of the room update.
			Set(typeof(global::MyPage), "m_myPageApiLastCallSuccsessDateTime", ServerTime.GetDateTime);
			SceneManager.LoadSceneAsync("MyPage", LoadSceneMode.Additive);
			Click(Find<WebviewWindow>(w => Get<TextMeshProUGUI>(w, "title").text == "Beginner missions").Close);
			Click(Get<Button>(Find<DialogMetis>(), "close"));
			var lb = Find<LoginBonusListType>();
			// Items are built over frames, so the test waits until the list is filled and then
			// gives two more frames for its texts.
			Until(() => Get<List<GameObject>>(lb, "m_bonusItemList").Count > 0);
			Frames(2);
			return lb;
		}

		[Fact]
		public void DayThree_TheHintNamesDayFoursTicket()
		{
			// Presets the player's login bonus step before my page opens.
			Player.LoginBonusSteps[1] = 2;
			var lb = Visit();
			Assert.Equal("×100", Get<TextMeshProUGUI>(lb, "m_todayItemNumTextMeshPro").text);
			Assert.Equal("次はSummon ticketをプレゼント！\n必ず手に入れようね！", Get<Text>(lb, "m_fukidashiText03").text);
		}

		[Fact]
		public void NoTotalTypeCampaign_HidesTheTotalPanel()
		{
			var lb = Visit();
			Assert.False(Get<GameObject>(lb, "m_tuusanDispObject").activeSelf);
		}

		[Fact]
		public void TotalTypeCampaign_ShowsItsTotalReward_AndClosesAfterItsThreePages()
		{
			var rows = Get<List<QmaTableTypes.LoginBonusDetail>>(Master.LoginBonusAccessor, "detailList");
			var total = rows[0];
			// The changed row is written back into the list, so the change holds even if the row
			// type is a value type.
			total.type = 0;
			rows[0] = total;
			var lb = Visit();
			var shown = Get<GameObject>(lb, "m_tuusanItemObject").GetComponent<LoginBonusListPrefub>();
			Assert.Equal("Daily login bonus", Get<Text>(lb, "m_tuusanItemText01").text);
			Assert.Equal("×50", Get<TextMeshProUGUI>(shown, "m_itemNumTextMeshPro").text);
			// Each of the three pages takes one Next tap, and the scene unloads after the last
			// one.
			for (int i = 0; i < 3; i++) Click(Get<Button>(lb, "m_nextButton"));
			Until(() => !SceneManager.GetSceneByName("LoginBonusListType").IsValid());
			Assert.Empty(Errors);
		}
	}
}
