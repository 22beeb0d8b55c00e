/*
 * Opens the weapon fuse and fragment fuse screens, taps their pick thumbnail to open a list
 * picker, and drives that list's sort menu. OpenMenu clicks the sort/filter button and waits for
 * m_flagSe, Toggles reads one row of toggles, and Order reads the serials shown. The weapons,
 * fragments and serials come from the WeaponPickTest base. The first test checks that Ok applies a
 * sort and order while Cancel keeps the saved choice; the second checks that turning one filter
 * off hides its fragments.
 */
using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Lists
{
	/// <summary>The sort menu that a list prefab holds, in the pickers that the weapon screens make from the list prefabs.</summary>
	public class SortMenuTests : Weapons.WeaponPickTest
	{
		/// <summary>The list's sort menu as its sort/filter button opens it, once its "in" animation is over.</summary>
		static ThumbnailListSortMenu OpenMenu(ThumbnailListBase list)
		{
			var menu = Get<ThumbnailListSortMenu>(list, "m_sortMenu");
			Click(Get<Button>(list, "m_buttonSortFilter"));
			// m_flagSe is the flag this waits on for the end of the menu's "in" animation.
			Until(() => Get<bool>(menu, "m_flagSe"));
			return menu;
		}

		/// <summary>The toggles of one menu row (filters, sorts, order) in their order.</summary>
		static SortFilterToggle[] Toggles(ThumbnailListSortMenu menu, string row) => Get<Transform>(menu, row).GetComponentsInChildren<SortFilterToggle>();
		static void Tap(Toggle t) => t.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
		/// <summary>
		/// Single throws unless exactly one list is active, so the picker must be open.
		/// </summary>
		static ThumbnailListBase List() => Object.FindObjectsOfType<ThumbnailListBase>().Single(l => l.gameObject.activeInHierarchy);
		static List<ulong> Order(ThumbnailListBase list) => list.content.GetComponentsInChildren<ThumbnailBase>().Select(t => t.serialId).ToList();

		[Fact]
		public void WeaponPicker_OkSortsByTheChosenSortAndOrder_CancelKeepsTheSavedChoice()
		{
			// Three copies of weapon 1001: ordered by get date they run b, c, a, and by attack
			// they are b 100, c 200, a 300.
			var (a, b, c) = (Weapon(1001), Weapon(1001), Weapon(1001));
			(a["get_date"], b["get_date"], c["get_date"]) = ("2026-01-03 00:00:00", "2026-01-01 00:00:00", "2026-01-02 00:00:00");
			(a["atk"], b["atk"], c["atk"]) = (300L, 100L, 200L);
			Refresh();
			// The level-up button is turned on as the scene loads, as the screen would show it.
			SceneContent("WeaponMarge", root => Get<Component>(root.GetComponent<WeaponMarge>(), "m_buttonLevelUp").gameObject.SetActive(true));
			var fuse = Open<WeaponMarge>("WeaponMarge");
			Frames(3);
			Tap(Get<WeaponThumbnail>(fuse, "m_baseWeaponThumb"));
			Shown();
			var list = List();
			var menu = OpenMenu(list);
			// The weapon menu has one filter, six sorts and two order toggles.
			Assert.Equal(new[] { 1, 6, 2 }, new[] { "m_parentFilters", "m_parentSorts", "m_parentSortOrder" }.Select(r => Toggles(menu, r).Length));
			Tap(Toggles(menu, "m_parentSorts")[(int)WeaponThumbnailList.SortType.GetTime]);
			// Order toggle 1 is ascending, as the sortOrder assert below shows.
			Tap(Toggles(menu, "m_parentSortOrder")[1]);
			Click(Get<Button>(menu, "m_buttonOk"));
			Frames(2);
			Assert.False(menu.gameObject.activeSelf);
			// Get time ascending gives the earliest first: b, c, a.
			Assert.Equal(new[] { b, c, a }.Select(Serial), Order(list));
			Assert.Equal(ThumbnailListSortMenu.SortOrder.Ascend, list.sortOrder);

			menu = OpenMenu(list);
			Tap(Toggles(menu, "m_parentSorts")[(int)WeaponThumbnailList.SortType.Atk]);
			Tap(Toggles(menu, "m_parentSortOrder")[0]);
			// Cancel drops the attack sort and first-order taps just made.
			Click(Get<Button>(menu, "m_buttonCancel"));
			Frames(2);
			Assert.Equal(new[] { b, c, a }.Select(Serial), Order(list));
			menu = OpenMenu(list);
			// On reopening, the menu shows the saved get time and ascending choice again.
			Assert.True(Toggles(menu, "m_parentSorts")[(int)WeaponThumbnailList.SortType.GetTime].isOn);
			Assert.Equal(new[] { false, true }, Toggles(menu, "m_parentSortOrder").Select(t => t.isOn));
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}

		[Fact]
		public void FragmentPicker_OkAppliesTheFilters_OneFilterLeftOutHidesItsFragments()
		{
			SceneContent("WeaponFragmentsMarge", root =>
			{
				var screen = root.GetComponent<WeaponFragmentsMarge>();
				// The level-up button, marquee list and slot root are turned on before the
				// screen's code runs.
				foreach (var f in new[] { "m_buttonLevelUp", "m_marqueeList", "m_slotRoot" }) Get<Component>(screen, f).gameObject.SetActive(true);
			});
			var w = Weapon(1002, maxSkill: 1);
			// One skill slot holding skill id 0, so the weapon has a slot to pick a fragment for.
			w["skill"] = new List<object> { new Dictionary<string, object> { ["skill_id"] = 0L } };
			var low = Fragment(Server.State.NewId(), 10101);
			var high = Fragment(Server.State.NewId(), 10301);
			Refresh();
			var screen = Open<WeaponFragmentsMarge>("WeaponFragmentsMarge");
			Frames(3);
			Tap(Get<WeaponThumbnail>(screen, "m_baseWeaponThumb"));
			Tap(Shown(w));
			Closed();
			Tap(Get<FragmentsThumbnail>(Get<WeaponFragmentsMargeMarqueeList>(screen, "m_marqueeList"), "m_materialFragmentsThumb"));
			Shown();
			var list = List();
			var menu = OpenMenu(list);
			// The fragment menu has five filters, eight sorts and two orders, and every filter
			// starts on.
			Assert.Equal(new[] { 5, 8, 2 }, new[] { "m_parentFilters", "m_parentSorts", "m_parentSortOrder" }.Select(r => Toggles(menu, r).Length));
			Assert.All(Toggles(menu, "m_parentFilters"), t => Assert.True(t.isOn));
			Tap(Toggles(menu, "m_parentFilters")[0]);
			Click(Get<Button>(menu, "m_buttonOk"));
			Frames(2);
			// 0b11110 is 30: bit 0 is cleared by turning off filter 0 and the other four stay set,
			// so filter i maps to bit i.
			Assert.Equal(0b11110, list.filterFlags);
			// Only the 10301 fragment stays, so 10101 falls under filter 0.
			Assert.Equal(new[] { Serial(high) }, Order(list));
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}
	}
}
