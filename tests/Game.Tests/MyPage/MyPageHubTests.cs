/*
 * Covers My Page's first visit of a launch: the room update request, the badges it fills, the
 * start-up events in their order, the missions and world map buttons, and the once-a-day login
 * bonus. MyPageLayout fills the scene content callbacks for MyPage and Wanted. Visit resets the
 * page's static last-call time before loading the scene, and the Close helpers with StartUpEvents
 * dismiss each event in the order FirstVisit follows. Badge and Badges read the page's private
 * badge map and each badge's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class MyPageHubTests : MyPageTest
	{
		/// <summary>What the My Page scene holds: the avatar unit in its copy object.</summary>
		internal static void MyPageLayout(System.Collections.Generic.Dictionary<string, Action<GameObject>> fill)
		{
			fill["MyPage"] = root =>
			{
				var unit = new GameObject("unit").AddComponent<QmaAvatarGameUnit>();
				unit.transform.SetParent(root.GetComponent<global::MyPage>().m_avatarUnitCopyObj.transform, false);
				new GameObject("shadow", typeof(UnitShadow), typeof(SpriteRenderer)).transform.SetParent(unit.transform, false);
			};
			fill["Wanted"] = MissionTests.WantedLayout;
		}

		public MyPageHubTests() => MyPageLayout(Fill);

		static string State(global::MyPage page) => Get<FSM.StateMachine>(page, "m_fsm").GetState().name;

		/// <summary>A launch's first visit: the page asks for the room update (its hourly throttle starts afresh).</summary>
		static global::MyPage Visit()
		{
			// A default DateTime makes the last successful call look long past, so the room update
			// is requested again.
			Set(typeof(global::MyPage), "m_myPageApiLastCallSuccsessDateTime", new DateTime());
			SceneManager.LoadSceneAsync("MyPage", LoadSceneMode.Additive);
			return Find<global::MyPage>();
		}

		/// <summary>
		/// Picks the window by its title text, so that different open webviews can be told apart.
		/// </summary>
		static void CloseWebview(string title) => Click(Find<WebviewWindow>(w => Get<TextMeshProUGUI>(w, "title").text == title).Close);

		static string CloseMetis()
		{
			var d = Find<DialogMetis>();
			var text = Texts(d);
			Click(Get<Button>(d, "close"));
			return text;
		}

		static LoginBonusListType LoginBonus()
		{
			var lb = Find<LoginBonusListType>();
			// Waits until the bonus item list is filled, then runs two more frames before the
			// caller reads its texts.
			Until(() => Get<List<GameObject>>(lb, "m_bonusItemList").Count > 0);
			Frames(2);
			return lb;
		}

		static void CloseLoginBonus(LoginBonusListType lb)
		{
			Click(Get<Button>(lb, "m_nextButton"));
			Click(Get<Button>(lb, "m_nextButton"));
			// Returns only once the LoginBonusListType scene has unloaded.
			Until(() => !SceneManager.GetSceneByName("LoginBonusListType").IsValid());
		}

		/// <summary>The remaining start-up events of a day: the account link reminder, then the pickup news.</summary>
		static void StartUpEvents(global::MyPage page)
		{
			Find<TransitSettingWindow>().CloseAction();
			CloseWebview("オススメ情報");
			Until(() => State(page) == "Main");
		}

		/// <summary>A launch's first visit through its start-up events (the beginner missions' page, Metis's notice, the login bonus, the account link reminder, the pickup news) to Main.</summary>
		internal static global::MyPage FirstVisit()
		{
			var page = Visit();
			CloseWebview("Beginner missions");
			CloseMetis();
			CloseLoginBonus(LoginBonus());
			StartUpEvents(page);
			return page;
		}

		/// <summary>
		/// Finds the badge that the private m_dictBadge map holds for the page's button field.
		/// </summary>
		static QmaBadge Badge(global::MyPage page, string button) => Get<Dictionary<Button, QmaBadge>>(page, "m_dictBadge")[Get<Button>(page, button)];
		/// <summary>
		/// Reads the Value field of each badge list entry by reflection.
		/// </summary>
		static int[] Badges(QmaBadge b) => Get<System.Collections.IList>(b, "badgeList").Cast<object>().Select(r => Get<int>(r, "Value")).ToArray();

		[Fact]
		public void Hub_FirstVisitOfTheDay_UpdatesBadgesAndShowsTheStartUpEvents_MissionsButtonOpensWanted_AndComesBack()
		{
			SignIn();
			Player.Presents.AddRange(new[] { new Dictionary<string, object> { ["received"] = 0L }, new Dictionary<string, object> { ["received"] = 0L } });
			Player.Mails.Add(new Dictionary<string, object> { ["read"] = 0L, ["circle"] = 1L });
			var page = Visit();
			CloseWebview("Beginner missions");
			Assert.Contains("Login bonus is now open!", CloseMetis());
			CloseLoginBonus(LoginBonus());
			StartUpEvents(page);

			Assert.Equal(1, Count("user.GetMyRoomUpdateInfo"));
			Until(() => Badges(Badge(page, "m_buttonPresent")).Length == 1 && Badges(Badge(page, "m_buttonMailBox")).Length == 1);
			// Two unreceived presents show 2, and the single unread mail, with circle 1, shows 1.
			Assert.Equal(new[] { 2 }, Badges(Badge(page, "m_buttonPresent")));
			Assert.Equal(new[] { 1 }, Badges(Badge(page, "m_buttonMailBox")));
			Assert.Equal(new[] { 0 }, Badges(Badge(page, "m_buttonWanted")));
			Assert.Empty(Badges(Badge(page, "m_buttonWizemansTrial")));
			Until(() => Toasts().Any(t => t.Contains("ログインする")));

			Click(Get<Button>(page, "m_buttonWanted"));
			var wanted = Find<Wanted>();
			Until(() => State(page) == "SubScene");
			Frames(5);
			Click(wanted.m_backButton);
			Until(() => !SceneManager.GetSceneByName("Wanted").IsValid() && State(page) == "Main");
			// Going to Wanted and back sends no second room update.
			Assert.Equal(1, Count("user.GetMyRoomUpdateInfo"));
			// Only the load and unload entries for these three scenes are compared, in order.
			Assert.Equal(new[] { "load MyPage", "load LoginBonusListType", "unload LoginBonusListType", "load Wanted", "unload Wanted" }, UnityPlayer.Host.Scenes.Where(s => s.Contains("MyPage") || s.Contains("LoginBonus") || s.Contains("Wanted")));
			Assert.Empty(Errors);
		}

		[Fact]
		public void WorldMapButton_OpensTheMapStackedOnMyPage()
		{
			SignIn();
			var page = FirstVisit();
			Click(Get<Button>(page, "m_buttonWorldMap"));
			var map = Find<WorldMapScene.WorldMapMain>();
			Until(() => State(page) == "SubScene");
			Assert.Equal("WorldMap", map.gameObject.scene.name);
			// The map loads in its own WorldMap scene, with this page as its parent scene.
			Assert.Same(page, map.parentScene);
		}

		[Fact]
		public void Badges_UnreadVendorMailShowsNoCount_EvenWithCircleMail_NoPresentsNoBadge()
		{
			SignIn();
			Player.Mails.AddRange(new[] { new Dictionary<string, object> { ["read"] = 0L, ["circle"] = 0L }, new Dictionary<string, object> { ["read"] = 0L, ["circle"] = 1L } });
			var page = FirstVisit();
			Until(() => Badges(Badge(page, "m_buttonMailBox")).Length == 1);
			Frames(5);
			// With an unread circle-0 mail beside the circle-1 mail, the mail badge holds 0, and
			// with no presents the present badge holds nothing.
			Assert.Equal(new[] { 0 }, Badges(Badge(page, "m_buttonMailBox")));
			Assert.Empty(Badges(Badge(page, "m_buttonPresent")));
			Assert.Empty(Errors);
		}

		[Fact]
		public void LoginBonus_ShownOncePerDay_WithTheDaysReward_NextDayAdvancesAStep()
		{
			SignIn();
			long gems = Player.StoneFree;
			var page = Visit();
			CloseWebview("Beginner missions");
			CloseMetis();
			var lb = LoginBonus();
			Assert.Equal("Daily login bonus", Get<Text>(lb, "m_fukidashiText01").text);
			Assert.Equal("×50", Get<TextMeshProUGUI>(lb, "m_todayItemNumTextMeshPro").text);
			var days = Get<List<GameObject>>(lb, "m_bonusItemList").Select(g => g.GetComponent<LoginBonusListPrefub>()).ToArray();
			Assert.Equal(new[] { "1日目", "2日目", "3日目", "4日目", "5日目" }, days.Select(d => Get<TextMeshProUGUI>(d, "m_dateTextMeshPro").text));
			Assert.Equal(gems + 50, Player.StoneFree);
			// Day 1 adds 50 gems both on the server and in the client cache.
			Assert.Equal((uint)(gems + 50), ResponseCacheBase<UserDataCache>.Instance.Get().Stone);
			CloseLoginBonus(lb);
			StartUpEvents(page);

			SceneManager.UnloadSceneAsync("MyPage");
			Until(() => !SceneManager.GetSceneByName("MyPage").IsValid());
			page = Visit();
			Until(() => Count("user.GetMyRoomUpdateInfo") == 2);
			Until(() => State(page) == "Main");
			// A second visit on the same day asks for the room update again (count 2), but the
			// bonus scene was loaded only once and no gems are added.
			Assert.Single(UnityPlayer.Host.Scenes, "load LoginBonusListType");
			Assert.Equal(gems + 50, Player.StoneFree);

			SceneManager.UnloadSceneAsync("MyPage");
			Until(() => !SceneManager.GetSceneByName("MyPage").IsValid());
			// Moving the last bonus day back by one makes the next visit a new day.
			Player.LoginBonusDay = DateTime.Today.AddDays(-1);
			page = Visit();
			lb = LoginBonus();
			Assert.Equal("×500", Get<TextMeshProUGUI>(lb, "m_todayItemNumTextMeshPro").text);
			days = Get<List<GameObject>>(lb, "m_bonusItemList").Select(g => g.GetComponent<LoginBonusListPrefub>()).ToArray();
			// The new day's reward is 500 Magica, and only the first day's entry shows its got
			// mark.
			Assert.Equal(new[] { true, false, false, false, false }, days.Select(d => Get<GameObject>(d, "m_itemGet").activeSelf));
			Assert.Equal(500L, Player.Magica);
			CloseLoginBonus(lb);
			Until(() => State(page) == "Main");
			Assert.Empty(Errors);
		}
	}
}
