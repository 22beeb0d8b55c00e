/*
 * Exercises the missions scene against the server: the list, single and bulk claims, the beginner
 * missions and the New badges on each tab. The constructor registers WantedLayout, so each load of
 * the scene gets its three tab pages placed in the scroller. OpenMissions opens the scene and
 * waits for the list, and Nodes reads the visible mission nodes of one tab.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class MissionTests : MyPageTest
	{
		public MissionTests() => SceneContent("Wanted", WantedLayout);

		/// <summary>What the missions scene holds: the three tab pages in the scroller.</summary>
		internal static void WantedLayout(GameObject root)
		{
			var content = root.GetComponent<Wanted_Content>();
			var pages = Get<ScrollRectAdsorb>(content, "ScrollRectAdsorb_").content;
			// The pages are parented in this order, so content index 0 is Daily, 1 is Weekly and 2
			// is Special; the badge test scrolls to index 1 to view Weekly.
			foreach (var tab in new[] { "ts_DailyContent_", "ts_WeeklyContent_", "ts_SpecialContent_" }) Get<Transform>(content, tab).SetParent(pages, false);
		}

		Wanted_Content OpenMissions()
		{
			Open<Wanted>("Wanted");
			var wc = Object.FindObjectOfType<Wanted_Content>();
			// Waits for both the list request and the first daily node, then runs ten more frames
			// before returning.
			Until(() => Count("special_mission.GetMissionList") > 0 && Nodes(wc, "ts_DailyContent_").Length > 0);
			EngineLoop.Run(10);
			return wc;
		}

		static Wanted_Node_tokubetukadai[] Nodes(Wanted_Content wc, string tab) =>
			Get<Transform>(wc, tab).GetComponentsInChildren<Wanted_Node_tokubetukadai>(true).Where(n => n.gameObject.activeSelf).ToArray();

		static string Title(Wanted_Node_tokubetukadai n) => Get<TextMeshProUGUI>(n, "text_title_").text;

		[Fact]
		public void Missions_ListFromServer_ClaimOne_RewardGranted_NodeShowsReceived()
		{
			SignIn();
			var wc = OpenMissions();
			var daily = Nodes(wc, "ts_DailyContent_");
			Assert.Equal(new[] { "ログインする", "APを回復する" }, daily.Select(Title));
			Assert.Equal("1/1", Get<TextMeshProUGUI>(daily[0], "text_Count_").text);
			Assert.True(Get<GameObject>(daily[0], "go_GetButton_").activeSelf);
			Assert.False(Get<GameObject>(daily[1], "go_GetButton_").activeSelf);
			Assert.True(Get<Button>(wc, "btn_GetRewardInBulk_").interactable);

			long stones = Player.StoneFree;
			Click(Get<Button>(daily[0], "btn_GetButton_"));
			Until(() => Object.FindObjectOfType<RewardDialogPrefab>() != null);
			// Claiming the login mission adds 10 gems both on the server and in the client's user
			// data cache, whose Stone field is unsigned.
			Assert.Equal(stones + 10, Player.StoneFree);
			Assert.Equal((uint)(stones + 10), ResponseCacheBase<UserDataCache>.Instance.Get().Stone);
			Click(Get<Button>(Object.FindObjectOfType<RewardDialogPrefab>(), "close"));
			Until(() => Nodes(wc, "ts_DailyContent_").Any(n => Get<GameObject>(n, "icon_Got_").activeSelf));
			daily = Nodes(wc, "ts_DailyContent_");
			// After the reward dialog closes, the claimed mission sits at the end of the daily
			// list with no get button.
			Assert.Equal("ログインする", Title(daily.Last()));
			Assert.False(Get<GameObject>(daily.Last(), "go_GetButton_").activeSelf);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Missions_BulkClaim_TakesEveryClearedMission_AndCountsTowardsOthers()
		{
			SignIn();
			Player.StoneFree = 100;
			// The recovery spends all 100 gems and clears the AP mission, so both daily missions
			// can be claimed.
			Send(f => GameRequest.User.RecoveryAp(f));
			var wc = OpenMissions();
			var daily = Nodes(wc, "ts_DailyContent_");
			Assert.All(daily, n => Assert.True(Get<GameObject>(n, "go_GetButton_").activeSelf));
			Assert.Equal("0/3", Get<TextMeshProUGUI>(Nodes(wc, "ts_SpecialContent_").Single(), "text_Count_").text);

			Click(Get<Button>(wc, "btn_GetRewardInBulk_"));
			Until(() => Object.FindObjectOfType<RewardDialogPrefab>() != null);
			Assert.Equal(1, Count("special_mission.GetRewardInBulk"));
			// The 0 gems left after recovery, plus the 10 from the login mission, give 10.
			Assert.Equal((10L, 500L), (Player.StoneFree, Player.Magica));
			Click(Get<Button>(Object.FindObjectOfType<RewardDialogPrefab>(), "close"));
			Until(() => Nodes(wc, "ts_DailyContent_").Count(n => Get<GameObject>(n, "icon_Got_").activeSelf) == 2 && Nodes(wc, "ts_SpecialContent_").Length == 1);
			Assert.False(Get<Button>(wc, "btn_GetRewardInBulk_").interactable);
			// Both claims count towards the special mission, moving it from 0/3 to 2/3, and no
			// second list request is sent.
			Assert.Equal("2/3", Get<TextMeshProUGUI>(Nodes(wc, "ts_SpecialContent_").Single(), "text_Count_").text);
			Assert.Equal(1, Count("special_mission.GetMissionList"));
			Assert.Empty(Errors);
		}

		[Fact]
		public void Missions_BeginnerPeriod_DailyTabHoldsTheFirstMissions_LockedOnesTellWhyOnTap()
		{
			SignIn(QmaEnums.TutorialStep.StartMission);
			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			var wc = OpenMissions();
			var daily = Nodes(wc, "ts_DailyContent_");
			Assert.Equal(new[] { "マイページを訪れる", "最初のダンジョンをクリアする", "依頼の報酬を受け取る" }, daily.Select(Title));
			Assert.True(Get<GameObject>(daily[0], "go_GetButton_").activeSelf);
			var locked = Get<GameObject>(daily[1], "go_GoButton_").transform.Find("Button").GetComponent<Button>();
			Assert.False(locked.interactable);
			locked.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
			// The locked mission's button is not interactable, yet a pointer-down on it still
			// opens a dialog that names the condition.
			Assert.Contains("Clear the first dungeon", Press("Clear the first dungeon", "OK"));

			Click(Get<Button>(daily[0], "btn_GetButton_"));
			Until(() => Object.FindObjectOfType<RewardDialogPrefab>() != null);
			Click(Get<Button>(Object.FindObjectOfType<RewardDialogPrefab>(), "close"));
			Until(() => Nodes(wc, "ts_DailyContent_").Length == 3 && Title(Nodes(wc, "ts_DailyContent_")[2]) == "マイページを訪れる");
			daily = Nodes(wc, "ts_DailyContent_");
			// The claimed visit mission has moved to the end, and the reward mission now shows 1/1
			// because the claim itself counted.
			Assert.Equal(new[] { "依頼の報酬を受け取る", "最初のダンジョンをクリアする", "マイページを訪れる" }, daily.Select(Title));
			Assert.Equal("1/1", Get<TextMeshProUGUI>(daily[0], "text_Count_").text);
			Assert.True(Get<GameObject>(daily[2], "icon_Got_").activeSelf);

			Click(Get<Button>(daily[0], "btn_GetButton_"));
			Until(() => Object.FindObjectOfType<RewardDialogPrefab>() != null);
			// Between them, the two claims send one GetReward request and one GetRewardInBulk
			// request.
			Assert.Equal((1, 1), (Count("special_mission.GetReward"), Count("special_mission.GetRewardInBulk")));
			Assert.Equal(1000L, Player.Magica);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Missions_NewBadges_ClearPerTabWhenViewed_AndAreRememberedInTheSettingFile()
		{
			SignIn();
			var wc = OpenMissions();
			Assert.False(Get<Image>(wc, "image_NewTab_Daily_").enabled);
			Assert.True(Get<Image>(wc, "image_NewTab_Weekly_").enabled);
			Assert.True(Get<GameObject>(Nodes(wc, "ts_WeeklyContent_").Single(), "icon_New_").activeSelf);
			Assert.NotNull(QmaSettingFile.GetInstance().GetSaveData(Wanted_BadgeDateTime.SaveDataKey_Dairy_));
			Assert.Null(QmaSettingFile.GetInstance().GetSaveData(Wanted_BadgeDateTime.SaveDataKey_Weekly_));

			// Index 1 is the Weekly page in WantedLayout's order. Viewing it clears the Weekly tab
			// badge and stores the Weekly key in the setting file.
			Get<ScrollRectAdsorb>(wc, "ScrollRectAdsorb_").SetAdorbTargetByContentIdx(1);
			Until(() => !Get<Image>(wc, "image_NewTab_Weekly_").enabled);
			Assert.NotNull(QmaSettingFile.GetInstance().GetSaveData(Wanted_BadgeDateTime.SaveDataKey_Weekly_));
			Assert.True(Get<Image>(wc, "image_NewTab_Special_").enabled);

			Click(Object.FindObjectOfType<Wanted>().m_backButton);
			Until(() => Object.FindObjectOfType<Wanted_Content>() == null);
			wc = OpenMissions();
			// After reopening, the Weekly node that was viewed has no New icon, while the Special
			// node, never viewed, keeps its icon.
			Assert.False(Get<GameObject>(Nodes(wc, "ts_WeeklyContent_").Single(), "icon_New_").activeSelf);
			Assert.True(Get<GameObject>(Nodes(wc, "ts_SpecialContent_").Single(), "icon_New_").activeSelf);
			Assert.Empty(Errors);
		}
	}
}
