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
				GameObject Child(string name) { var g = new GameObject(name); g.transform.SetParent(list.transform, false); return g; }
				Set(list, "m_buttonDayOfWeek", Enumerable.Range(0, 7).Select(i => Child("day" + i).AddComponent<Button>()).ToArray());
				Set(list, "m_objWeekCursor", Enumerable.Range(0, 7).Select(i => Child("cursor" + i)).ToArray());
				Set(list, "m_objWeekText", Enumerable.Range(0, 7).Select(i => Child("today" + i)).ToArray());
				list.gameObject.SetActive(true);
			});
		}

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
			Assert.Equal("1回無料", Get<TextMeshProUGUI>(list, "m_textCost").text);
			Assert.True(Get<GameObject[]>(list, "m_objWeekCursor")[today].activeSelf);

			int other = (today + 3) % 7;
			Click(Get<Button[]>(list, "m_buttonDayOfWeek")[other]);
			var shown = Shown(list).Single();
			Assert.Equal((uint)(1010 + other), shown.QuestId);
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
			Start();
			Assert.Equal(100, Player.StoneFree);
			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			var list = Get<SpecialDungeon.SpecialQuestList>(Open<SpecialDungeon.SpecialDungeonTop>("SpecialDungeonTop"), "m_questList");
			Until(() => Get<List<SpecialDungeon.SpecialDungeonButton>>(list, "m_buttonList").Count == 7);
			Assert.Equal("50", Get<TextMeshProUGUI>(list, "m_textCost").text);
			long gems = Player.StoneFree;
			Start();
			Start();
			Assert.Equal(gems - 100, Player.StoneFree);
			Assert.Equal((uint)(gems - 100), ResponseCacheBase<UserDataCache>.Instance.Get().Stone);
			GameRequest.Dungeon.Start(quest, QmaEnums.DungeonDifficulty.Normal, null, null, null);
			Until(() => UnityPlayer.Host.Requests.Contains(("dungeon.Start", "400")));
		}
	}
}
