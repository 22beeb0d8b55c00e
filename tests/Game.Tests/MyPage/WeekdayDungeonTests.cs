/*
 * Drives the weekday special-dungeon screen against the test server. It checks which quest the
 * list shows for each day, that the first play is free and later plays cost gems, and that a
 * departure through the confirm dialog leads into play. The constructor gives the quest list seven
 * day buttons, cursors and today markers, gives the departure confirm its back button and
 * four-slot arrays, and then adds the MyPage hub layout. Each test waits for the list to hold
 * seven banners before asserting. Quest ids are 1010 plus the local weekday, so on a Thursday (4)
 * the test expects 1014.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class WeekdayDungeonTests : MyPageTest
	{
		public WeekdayDungeonTests()
		{
			SceneContent("SpecialDungeonTop", root =>
			{
				var top = root.GetComponent<SpecialDungeon.SpecialDungeonTop>();
				var list = Get<SpecialDungeon.SpecialQuestList>(top, "m_questList");
				// Child parents each new object under the list without keeping its world position,
				// so the three arrays below sit inside the list.
				GameObject Child(string name) { var g = new GameObject(name); g.transform.SetParent(list.transform, false); return g; }
				// Each array has one entry per DayOfWeek value, with Sunday at index 0, which the
				// tests index with today's number.
				Set(list, "m_buttonDayOfWeek", Enumerable.Range(0, 7).Select(i => Child("day" + i).AddComponent<Button>()).ToArray());
				Set(list, "m_objWeekCursor", Enumerable.Range(0, 7).Select(i => Child("cursor" + i)).ToArray());
				Set(list, "m_objWeekText", Enumerable.Range(0, 7).Select(i => Child("today" + i)).ToArray());
				list.gameObject.SetActive(true);
				var confirm = Get<DepartureConfirm.DepartureConfirm>(top, "m_departureConfirm");
				T[] Parts<T>(string name, int n) where T : Component => Enumerable.Range(0, n).Select(i => { var g = new GameObject(name + i); g.transform.SetParent(confirm.transform, false); return g.AddComponent<T>(); }).ToArray();
				Set(confirm, "m_buttonBack", Parts<Button>("Back", 1));
				Set(confirm, "m_textFeatureName", Parts<TextMeshProUGUI>("Feature", 4));
				Set(confirm, "m_emblemIcon", Parts<Image>("Emblem", 4));
				Set(confirm, "m_textEmblemBonus", Parts<TextMeshProUGUI>("Bonus", 4));
				Set(confirm, "m_textEmblemBoost", Parts<TextMeshProUGUI>("Boost", 4));
			});
			MyPageHubTests.MyPageLayout(Fill);
		}

		/// <summary>
		/// A banner counts as shown by its own active flag. The list keeps all seven in
		/// m_buttonList and hides the rest.
		/// </summary>
		static SpecialDungeon.SpecialDungeonButton[] Shown(SpecialDungeon.SpecialQuestList list) =>
			Get<List<SpecialDungeon.SpecialDungeonButton>>(list, "m_buttonList").Where(b => b.gameObject.activeSelf).ToArray();

		[Fact]
		public void Weekday_ListsTodaysQuestFromTheServer_DayButtonsSwitchTheList()
		{
			SignIn();
			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			var top = Open<SpecialDungeon.SpecialDungeonTop>("SpecialDungeonTop");
			var list = Get<SpecialDungeon.SpecialQuestList>(top, "m_questList");
			Until(() => Get<List<SpecialDungeon.SpecialDungeonButton>>(list, "m_buttonList").Count == 7);
			int today = (int)DateTime.Now.DayOfWeek;
			Assert.Equal(new uint[] { (uint)(1010 + today) }, Shown(list).Select(b => b.QuestId));
			// Nothing has been played yet today, so the cost reads as one free play.
			Assert.Equal("1回無料", Get<TextMeshProUGUI>(list, "m_textCost").text);
			Assert.True(Get<GameObject[]>(list, "m_objWeekCursor")[today].activeSelf);

			// Adding 3 modulo 7 always lands on another day: Friday (5) gives 1, which is Monday.
			int other = (today + 3) % 7;
			Click(Get<Button[]>(list, "m_buttonDayOfWeek")[other]);
			var shown = Shown(list).Single();
			Assert.Equal((uint)(1010 + other), shown.QuestId);
			// Switching days moves the cursor off today.
			Assert.False(Get<GameObject[]>(list, "m_objWeekCursor")[today].activeSelf);

			Assert.Empty(Errors);
		}

		[Fact]
		public void Weekday_FirstPlayIsFree_TheListThenAsksItsGems_WhichTheNextPlayTakes_UntilClosedForTheDay()
		{
			SignIn();
			Player.StoneFree = 100;
			uint quest = (uint)(1010 + (int)DateTime.Now.DayOfWeek);
			void Start() => Send(f => GameRequest.Dungeon.Start(quest, QmaEnums.DungeonDifficulty.Normal, f, null, null));
			// The first start of the day is free, so all 100 gems stay.
			Start();
			Assert.Equal(100, Player.StoneFree);
			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			var list = Get<SpecialDungeon.SpecialQuestList>(Open<SpecialDungeon.SpecialDungeonTop>("SpecialDungeonTop"), "m_questList");
			Until(() => Get<List<SpecialDungeon.SpecialDungeonButton>>(list, "m_buttonList").Count == 7);
			// After that play the list asks for 50 gems.
			Assert.Equal("50", Get<TextMeshProUGUI>(list, "m_textCost").text);
			long gems = Player.StoneFree;
			Start();
			Start();
			// Two paid starts at 50 each take 100 gems down to 0, both in the player record and in
			// the client's user cache.
			Assert.Equal(gems - 100, Player.StoneFree);
			Assert.Equal((uint)(gems - 100), ResponseCacheBase<UserDataCache>.Instance.Get().Stone);
			// A fourth start, sent with no callback, is expected to come back from the server with
			// result code 400.
			GameRequest.Dungeon.Start(quest, QmaEnums.DungeonDifficulty.Normal, null, null, null);
			Until(() => UnityPlayer.Host.Requests.Contains(("dungeon.Start", "400")));
		}

		[Fact]
		public void Weekday_TodaysBannerOpensTheDeparture_WhoseYesTakesTheGems_AndStartsThePlay()
		{
			SignIn();
			Player.StoneFree = 100;
			uint quest = (uint)(1010 + (int)DateTime.Now.DayOfWeek);
			// One free play comes first, so the banner's departure then costs gems.
			Send(f => GameRequest.Dungeon.Start(quest, QmaEnums.DungeonDifficulty.Normal, f, null, null));
			Click(Get<Button>(MyPageHubTests.FirstVisit(), "m_buttonWeeklyDungeon"));
			var top = Find<SpecialDungeon.SpecialDungeonTop>();
			var list = Get<SpecialDungeon.SpecialQuestList>(top, "m_questList");
			Until(() => Get<List<SpecialDungeon.SpecialDungeonButton>>(list, "m_buttonList").Count == 7);
			long gems = Player.StoneFree;
			Click(Get<Button>(Shown(list).Single(), "m_buttonDeparture"));

			var confirm = Get<DepartureConfirm.DepartureConfirm>(top, "m_departureConfirm");
			// Waits until the confirm's opening animation on layer 0 reaches normalized time 1,
			// plus one more frame, before reading its contents.
			Until(() => confirm.gameObject.activeInHierarchy && Get<Animator>(confirm, "m_animator").GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);
			Frames(1);
			Assert.Equal(quest, confirm.TransformWeekQuestPos.GetComponentInChildren<SpecialDungeon.SpecialDungeonButton>().QuestId);
			Assert.Equal("(50消費)", Get<TextMeshProUGUI>(confirm, "m_textCost").text);
			Click(Get<Button>(confirm, "m_buttonOk"));
			Press("Use 50 gems to depart?", "Yes");
			// Yes leaves MyPage; the scene is gone once its handle is no longer valid.
			Until(() => !UnityEngine.SceneManagement.SceneManager.GetSceneByName("MyPage").IsValid());
			Assert.Equal(global::MyPage.NextScene.StagePlay, global::MyPage.nextScene);

			// The stage-play coroutine loads GamePlay and records the quest in the server's play
			// record, and the gems fall by the 50 shown.
			Run(RootScene.CoStagePlay(false));
			Until(() => UnityPlayer.Host.Scenes.Contains("load GamePlay"));
			Assert.Equal((long)quest, Player.Play["quest_id"]);
			Assert.Equal(gems - 50, Player.StoneFree);
			Assert.Equal((uint)(gems - 50), ResponseCacheBase<UserDataCache>.Instance.Get().Stone);
			Assert.Empty(Errors);
		}
	}
}
