/*
 * Tests the fragment sell screen. OpenSell refreshes user data, registers the scene content with
 * the sort menu, card slots and list shown, opens the screen and waits for the list. Tests tap
 * list thumbnails to move fragments into the card slots, read the running price, confirm through
 * dialogs, and check the server's magica and fragment list, the user data cache and the rebuilt
 * list. Filter drives the sort menu, and a long tap opens the detail scene, whose content
 * DetailScene registers first.
 */
using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Fragments
{
	public class SellTests : FragsellTest
	{
		FragmentsSell2 OpenSell()
		{
			Refresh();
			SceneContent("FragmentsSell2", root =>
			{
				var sell = root.GetComponent<FragmentsSell2>();
				// SortMenu places a copy of the menu prefab in the screen's m_sortMenu field; it
				// is made active here.
				SortMenu(sell).gameObject.SetActive(true);
				foreach (var f in new[] { "m_transformCardRoot", "m_rectTransformThumbList" }) Get<Transform>(sell, f).gameObject.SetActive(true);
			});
			var scene = Open<FragmentsSell2>("FragmentsSell2");
			Until(() => Listed(scene).Count > 0);
			Frames(5);
			return scene;
		}

		static List<FragmentsThumbnail> Listed(FragmentsSell2 sell) => Get<RectTransform>(sell, "m_rectTransformThumbList").GetComponentsInChildren<FragmentsThumbnail>().ToList();
		static FragmentsThumbnail Listed(FragmentsSell2 sell, long serial) => Listed(sell).Single(t => t.serialId == (ulong)serial);
		static FragmentsThumbnail[] Slots(FragmentsSell2 sell) => Get<Transform>(sell, "m_transformCardRoot").GetComponentsInChildren<FragmentsThumbnail>().ToArray();
		/// <summary>
		/// Unlike EnhanceTest's Tap, no frames are waited after the click, so checks run right
		/// after it.
		/// </summary>
		static void Tap(ThumbnailBase t) => Click(Get<LongTapButton>(t, "m_button"));
		static string Price(FragmentsSell2 sell) => Get<TextMeshProUGUI>(sell, "m_priceText").text;

		[Fact]
		public void PickedFragments_AreSoldForTheirPrice_AndTheListIsRebuiltWithoutThem()
		{
			Fragment(1, 10101); Fragment(2, 10102); Fragment(3, 10201, locked: true);
			// Fragment 4 is equipped both in its own record and in the character's slot list, so
			// it never appears; locked fragment 3 is listed but cannot be tapped.
			Fragment(4, 10101)["equip_chara_id"] = Player.Characters[0]["chara_id"];
			Player.Characters[0]["fragments"] = new List<object> { new Dictionary<string, object> { ["slot"] = 1L, ["serial_id"] = 4L } };
			long magica = Player.Magica;
			var sell = OpenSell();
			Assert.Equal(new ulong[] { 1, 2, 3 }, Listed(sell).Select(t => t.serialId).OrderBy(x => x));
			Assert.False(Get<LongTapButton>(Listed(sell, 3), "m_button").interactable);
			Assert.False(Get<Button>(sell, "m_buttonSell").interactable);
			Tap(Listed(sell, 1));
			Tap(Listed(sell, 2));
			// Fragments 10101 and 10102 sell for 10 each, so two picks price 20.
			Assert.Equal("20", Price(sell));
			// Picks fill the slots in order; the third slot is empty with id 0.
			Assert.Equal(new uint[] { 10101, 10102, 0 }, Slots(sell).Take(3).Select(t => t.fragmentsId));
			Click(Get<Button>(sell, "m_buttonSell"));
			Assert.Contains("Sell 2 fragment(s) for 20 magica?", Press("fragment(s)", "Yes"));
			Until(() => Count("fragments.Sell") == 1);
			Assert.Equal(magica + 20, Player.Magica);
			// The sold serials 1 and 2 are gone; locked 3 and equipped 4 remain.
			Assert.Equal(new[] { 3L, 4L }, Player.Fragments.Select(f => (long)f["serial_id"]));
			Assert.Equal((uint)(magica + 20), ResponseCacheBase<UserDataCache>.Instance.Get().Magica);
			// The list is rebuilt after the sale, so this waits until only serial 3 is shown.
			Until(() => Listed(sell).Count == 1 && Listed(sell)[0].serialId == 3);
			Assert.Equal("0", Price(sell));
			Assert.False(Get<Button>(sell, "m_buttonSell").interactable);
			Until(() => Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == "Got 20 magica."));
		}

		[Fact]
		public void RareEnhancedOrLimitBrokenPicks_WarnAndWaitForTheCheckBox()
		{
			Fragment(1, 10301, level: 5, rank: 1);
			var sell = OpenSell();
			Tap(Listed(sell, 1));
			Assert.Equal("120", Price(sell));
			Click(Get<Button>(sell, "m_buttonSell"));
			var dialog = TopDialog();
			// One fragment that is rare, at level 5 and at rank 1 adds all three warning lines
			// before the question, and prices at 120.
			Assert.Contains("A rare fragment is included.\nAn enhanced fragment is included.\nA limit-broken fragment is included.\nSell 1 fragment(s) for 120 magica?", Texts(dialog));
			// Yes is found by its label among all the dialog's buttons, inactive ones included.
			var yes = dialog.GetComponentsInChildren<Button>(true).Single(x => x.GetComponentInChildren<TMP_Text>()?.text == "Yes");
			Assert.False(yes.interactable);
			Click(Get<Button>(dialog, "m_toggleCheck"));
			Assert.True(yes.interactable);
			Click(yes);
			Until(() => Count("fragments.Sell") == 1 && Player.Fragments.Count == 0);
		}

		[Fact]
		public void TappingAFilledSlot_PutsTheFragmentBack()
		{
			Fragment(1, 10101); Fragment(2, 10201);
			var sell = OpenSell();
			Tap(Listed(sell, 1));
			Tap(Listed(sell, 2));
			Assert.Equal("40", Price(sell));
			// Tapping slot 0 returns fragment 1: the price drops from 40 to 30 (10201 alone) and
			// fragment 2 moves up into slot 0.
			Tap(Slots(sell)[0]);
			Assert.False(Listed(sell, 1).selected);
			Assert.Equal("30", Price(sell));
			Assert.Equal(10201u, Slots(sell)[0].fragmentsId);
			Tap(Slots(sell)[0]);
			Assert.Equal("0", Price(sell));
			Assert.False(Get<Button>(sell, "m_buttonSell").interactable);
		}

		[Fact]
		public void SortMenuFilters_ShowOnlyTheChosenRarities()
		{
			Fragment(1, 10101); Fragment(2, 10201); Fragment(3, 10301);
			var sell = OpenSell();
			var menu = Get<ThumbnailListSortMenu>(sell, "m_sortMenu");
			// Each tap flips one toggle and the menu keeps its state between openings: tapping 1
			// and 2 leaves only toggle 0 on, showing serial 1; tapping 1 and 0 next leaves only
			// toggle 1, showing serial 2.
			Filter(sell, menu, 1, 2);
			Assert.Equal(new ulong[] { 1 }, Listed(sell).Where(t => t.gameObject.activeSelf).Select(t => t.serialId));
			Assert.False(Get<TextMeshProUGUI>(sell, "m_textNoItem").gameObject.activeSelf);
			Filter(sell, menu, 1, 0);
			Assert.Equal(new ulong[] { 2 }, Listed(sell).Where(t => t.gameObject.activeSelf).Select(t => t.serialId));
		}

		/// <summary>Opens the sort menu with its button, taps the filter toggles of those rarities, presses OK.</summary>
		static void Filter(FragmentsSell2 sell, ThumbnailListSortMenu menu, params int[] taps)
		{
			Click(Get<Button>(sell, "m_buttonSort"));
			Until(() => Get<bool>(menu, "m_flagSe"));
			var toggles = Get<Transform>(menu, "m_parentFilters").GetComponentsInChildren<SortFilterToggle>();
			foreach (var i in taps) Touch(toggles[i]);
			Click(Get<Button>(menu, "m_buttonOk"));
			Frames(3);
		}

		[Fact]
		public void LongTap_OpensTheFragmentsDetail_WithoutPickingIt()
		{
			Fragment(1, 10201, level: 3);
			var sell = OpenSell();
			DetailScene();
			// Invoking onLongTap directly skips the hold timing; the fragment is not picked and
			// the price stays 0.
			Get<LongTapButton>(Listed(sell, 1), "m_button").onLongTap.Invoke();
			var detail = Find<FragmentsDetails>();
			Until(() => detail.m_baseRoot.GetComponentInChildren<FragmentsThumbnail>(true) != null);
			Assert.Equal(10201u, detail.m_baseRoot.GetComponentInChildren<FragmentsThumbnail>(true).fragmentsId);
			// Level 3 against this fragment's cap of 30.
			Assert.Equal("Lv 3/30", Get<TextMeshProUGUI>(detail, "m_lvText").text);
			Assert.False(Listed(sell, 1).selected);
			Assert.Equal("0", Price(sell));
		}

		[Fact]
		public void AFragmentLockedMeanwhile_IsRefused_AndThePicksStay()
		{
			var f = Fragment(1, 10101);
			var sell = OpenSell();
			Tap(Listed(sell, 1));
			// Locking on the server after the pick makes the sale fail; once the error is
			// dismissed the pick, the price of 10 and the enabled sell button remain.
			f["lock"] = 1L;
			Click(Get<Button>(sell, "m_buttonSell"));
			Press("fragment(s)", "Yes");
			Press("Connection failed", "OK");
			Assert.Equal(1, Count("fragments.Sell"));
			Assert.Single(Player.Fragments);
			Assert.Equal("10", Price(sell));
			Assert.True(Get<Button>(sell, "m_buttonSell").interactable);
			Assert.True(Listed(sell, 1).selected);
		}
	}
}
