using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class MissionTests : MyPageTest
	{
		readonly List<string> m_Errors = new List<string>();

		public MissionTests()
		{
			Application.logMessageReceived += OnLog;
			SceneContent("Wanted", root =>
			{
				root.AddComponent<Wanted_BadgeDateTime>();
				root.AddComponent<Wanted_Acquired>();
				var content = root.AddComponent<Wanted_Content>();
				var prefabs = new GameObject("prefabs");
				prefabs.SetActive(false);
				var node = new GameObject("Node_tokubetukadai");
				node.transform.SetParent(prefabs.transform, false);
				node.AddComponent<Wanted_Node_tokubetukadai>();
				Set(content, "pf_Node_tokubetukadai_", node);
				var pages = Get<ScrollRectAdsorb>(content, "ScrollRectAdsorb_").content;
				foreach (var tab in new[] { "ts_DailyContent_", "ts_WeeklyContent_", "ts_SpecialContent_" }) Get<Transform>(content, tab).SetParent(pages, false);
			});
		}

		void OnLog(string c, string st, LogType t) { if (t == LogType.Exception || t == LogType.Error) m_Errors.Add(c + "\n" + st); }

		public override void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			base.Dispose();
		}

		Wanted_Content OpenMissions()
		{
			Open<Wanted>("Wanted");
			var wc = Object.FindObjectOfType<Wanted_Content>();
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
			Assert.Equal(stones + 10, Player.StoneFree);
			Assert.Equal((uint)(stones + 10), ResponseCacheBase<UserDataCache>.Instance.Get().Stone);
			Click(Get<Button>(Object.FindObjectOfType<RewardDialogPrefab>(), "close"));
			Until(() => Nodes(wc, "ts_DailyContent_").Any(n => Get<GameObject>(n, "icon_Got_").activeSelf));
			daily = Nodes(wc, "ts_DailyContent_");
			Assert.Equal("ログインする", Title(daily.Last()));
			Assert.False(Get<GameObject>(daily.Last(), "go_GetButton_").activeSelf);
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void Missions_BulkClaim_TakesEveryClearedMission_AndCountsTowardsOthers()
		{
			SignIn();
			Player.StoneFree = 100;
			Send(f => GameRequest.User.RecoveryAp(f));
			var wc = OpenMissions();
			var daily = Nodes(wc, "ts_DailyContent_");
			Assert.All(daily, n => Assert.True(Get<GameObject>(n, "go_GetButton_").activeSelf));
			Assert.Equal("0/3", Get<TextMeshProUGUI>(Nodes(wc, "ts_SpecialContent_").Single(), "text_Count_").text);

			Click(Get<Button>(wc, "btn_GetRewardInBulk_"));
			Until(() => Object.FindObjectOfType<RewardDialogPrefab>() != null);
			Assert.Equal(1, Count("special_mission.GetRewardInBulk"));
			Assert.Equal((10L, 500L), (Player.StoneFree, Player.Magica));
			Click(Get<Button>(Object.FindObjectOfType<RewardDialogPrefab>(), "close"));
			Until(() => Nodes(wc, "ts_DailyContent_").Count(n => Get<GameObject>(n, "icon_Got_").activeSelf) == 2 && Nodes(wc, "ts_SpecialContent_").Length == 1);
			Assert.False(Get<Button>(wc, "btn_GetRewardInBulk_").interactable);
			Assert.Equal("2/3", Get<TextMeshProUGUI>(Nodes(wc, "ts_SpecialContent_").Single(), "text_Count_").text);
			Assert.Equal(1, Count("special_mission.GetMissionList"));
			Assert.Empty(m_Errors);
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

			Get<ScrollRectAdsorb>(wc, "ScrollRectAdsorb_").SetAdorbTargetByContentIdx(1);
			Until(() => !Get<Image>(wc, "image_NewTab_Weekly_").enabled);
			Assert.NotNull(QmaSettingFile.GetInstance().GetSaveData(Wanted_BadgeDateTime.SaveDataKey_Weekly_));
			Assert.True(Get<Image>(wc, "image_NewTab_Special_").enabled);

			Object.FindObjectOfType<Wanted>().Exit();
			Until(() => Object.FindObjectOfType<Wanted_Content>() == null);
			wc = OpenMissions();
			Assert.False(Get<GameObject>(Nodes(wc, "ts_WeeklyContent_").Single(), "icon_New_").activeSelf);
			Assert.True(Get<GameObject>(Nodes(wc, "ts_SpecialContent_").Single(), "icon_New_").activeSelf);
			Assert.Empty(m_Errors);
		}
	}
}
