/*
 * Tests the achievement page: how reached missions are listed, how rewards are claimed one at a
 * time or together, and what progress is reported to the social platform. OpenPage puts fragments
 * and summon history into the player's server data, builds the page object inside the Achievement
 * scene, and waits for the list request before returning. The tests find list rows by their title
 * text and read the row's buttons and icons through reflection. They check the player's
 * server-side currency and the platform's recorded progress.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class AchievementTests : ShopsTest
	{
		AchievementPage OpenPage(int fragments, int draws)
		{
			// Serial ids run from 1 to fragments, and every fragment shares id 10101, so only the
			// count matters for the fragment missions.
			for (int i = 0; i < fragments; i++) Player.Fragments.Add(new Dictionary<string, object> { ["serial_id"] = (long)(i + 1), ["fragments_id"] = 10101L });
			// Each summon is an empty history entry, and only the number of entries counts toward
			// the summon mission.
			for (int i = 0; i < draws; i++) Player.GachaHistory.Add(new Dictionary<string, object>());
			Fill["Achievement"] = root =>
			{
				var page = new GameObject("AchievementPage");
				page.transform.SetParent(root.transform, false);
				// The object is made inactive before the page component is added and is activated
				// only after its node gets its component, so the page first runs with a complete
				// node.
				page.SetActive(false);
				var p = page.AddComponent<AchievementPage>();
				Get<GameObject>(p, "m_achievementNode").AddComponent<Wanted_Node_tokubetukadai>();
				page.SetActive(true);
			};
			Open<Achievement>("Achievement");
			Request("achievement.GetAchievementList");
			// Three frames let the list rows be built from the response.
			EngineLoop.Run(3);
			return Object.FindObjectOfType<AchievementPage>();
		}

		static Wanted_Node_tokubetukadai[] Nodes(AchievementPage page) =>
			page.GetComponentsInChildren<Wanted_Node_tokubetukadai>(true).Where(n => n && n.name.EndsWith("(Clone)")).ToArray();

		static Wanted_Node_tokubetukadai Node(AchievementPage page, string mission) => Nodes(page).Single(n => Get<TMPro.TextMeshProUGUI>(n, "text_title_").text == mission);

		[Fact]
		public void ReachedAchievement_IsListedFirst_AndItsRewardIsReceivedOnce()
		{
			var page = OpenPage(1, 0);
			// With one fragment and no summons, three rows are listed; the claim button shows only
			// on the fragment mission that has been reached.
			Assert.Equal(3, Nodes(page).Length);
			var first = Node(page, "Own a fragment");
			Assert.True(Get<GameObject>(first, "go_GetButton_").activeSelf);
			Assert.Equal("1/1", Get<TMPro.TextMeshProUGUI>(first, "text_Count_").text);
			Assert.False(Get<GameObject>(Node(page, "Own 10 fragments"), "go_GetButton_").activeSelf);
			Click(Get<Button>(first, "btn_GetButton_"));
			Request("achievement.GetReward");
			// The server adds the reward to the free gems before the page refreshes.
			Assert.Equal(10, Player.StoneFree);
			EngineLoop.Run(3);
			Assert.True(Get<GameObject>(Node(page, "Own a fragment"), "icon_Got_").activeSelf);
			Assert.False(Get<Button>(page, "m_ButtonBulkReward").interactable);
		}

		[Fact]
		public void RewardWithoutCharacters_KeepsTheClaimOpenUntilItsDialogIsClosed()
		{
			var page = OpenPage(1, 0);
			Click(Get<Button>(Node(page, "Own a fragment"), "btn_GetButton_"));
			Until(() => Object.FindObjectOfType<RewardDialogPrefab>() != null);
			EngineLoop.Run(10);
			// After ten frames the page is still in claim mode while the reward dialog is open,
			// and it goes back to waiting on the list only after the dialog closes.
			Assert.Equal(AchievementPage.AchievementMode.GetReward, Get<AchievementPage.AchievementMode>(page, "currentMode"));
			Click(Get<Button>(Object.FindObjectOfType<RewardDialogPrefab>(), "close"));
			Until(() => Get<AchievementPage.AchievementMode>(page, "currentMode") == AchievementPage.AchievementMode.ListViewWait);
		}

		[Fact]
		public void PlatformButton_SignsInToPlayGames_ShowsItsList_AndReachedAchievementsAreReported()
		{
			Social.Active = new UnityEngine.SocialPlatforms.Local();
			OpenPage(1, 0);
			var local = (UnityEngine.SocialPlatforms.Local)Social.Active;
			// Progress is reported when the page opens. No summons means no progress entry at all
			// for the three summons mission.
			Assert.Equal(100, local.progress["ach_first_fragment"]);
			Assert.False(local.progress.ContainsKey("ach_three_summons"));
			Click(Get<Button>(Object.FindObjectOfType<Achievement>(), "m_platformButton"));
			Assert.True(GooglePlayGames.PlayGamesPlatform.Activated);
			// The achievements UI waits until the local user's sign-in finishes, and then it is
			// shown once.
			Assert.Equal(0, local.achievementsUIShown);
			((UnityEngine.SocialPlatforms.Local.User)Social.localUser).CompleteAuthentication(true);
			Assert.Equal(1, local.achievementsUIShown);
			Assert.False(ResponseCacheBase<QMAAchivement>.Instance.GetBlock());
		}

		[Fact]
		public void AnAchievementPartlyReached_IsReportedToThePlatformAsAPercentage()
		{
			Social.Active = new UnityEngine.SocialPlatforms.Local();
			OpenPage(3, 0);
			var local = (UnityEngine.SocialPlatforms.Local)Social.Active;
			// Three of ten fragments is reported as 30 percent, compared to six decimal places.
			Assert.Equal(30, local.progress["ach_ten_fragments"], 6);
			Assert.Equal(100, local.progress["ach_first_fragment"]);
		}

		[Fact]
		public void BulkReward_ReceivesEveryReachedAchievement()
		{
			var page = OpenPage(10, 3);
			Assert.True(Get<Button>(page, "m_ButtonBulkReward").interactable);
			Click(Get<Button>(page, "m_ButtonBulkReward"));
			Request("achievement.GetBulkReward");
			// Ten fragments and three summons reach three missions, and one bulk request collects
			// all of them.
			Assert.Equal((60, 100), (Player.StoneFree, Player.Magica));
			Assert.Equal(3, Player.AchievementsReceived.Count);
			EngineLoop.Run(3);
			Assert.All(Nodes(page), n => Assert.False(Get<GameObject>(n, "go_GetButton_").activeSelf));
		}
	}
}
