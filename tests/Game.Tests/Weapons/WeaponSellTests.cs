/*
 * Tests the sell screen (WeaponSell2). Tapping a thumbnail toggles its pick and updates the summed
 * price. Selling goes through a confirmation dialog that, for enhanced or skilled weapons, waits
 * for a check box. The tests check the weapon.Sell effect on magica, the server's weapon list and
 * the caches, and how locked, equipped and server-refused weapons behave.
 */
using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Weapons
{
	public class WeaponSellTests : WeaponsTest
	{
		static void Tap(ThumbnailBase t) => Click(Get<LongTapButton>(t, "m_button"));
		static string Price(WeaponSell2 sell) => Get<TextMeshProUGUI>(sell, "m_priceText").text;

		[Fact]
		public void PickedWeapons_SellForTheirSummedPrice_AndLeaveTheList()
		{
			var a = Weapon(1001);
			var b = Weapon(1002);
			var sell = OpenSell();
			Assert.Equal(2, Listed(sell).Count);
			Tap(Listed(sell, a));
			Tap(Listed(sell, b));
			Assert.Equal("400", Price(sell));
			Tap(Listed(sell, a));
			Assert.Equal("300", Price(sell));
			// A third tap picks a again, so two weapons sell for 400.
			Tap(Listed(sell, a));
			Click(Get<Button>(sell, "m_buttonSell"));
			Assert.Contains("Sell 2 weapon(s) for 400 magica?", Press("Sell 2", "Yes"));
			// The request count and the emptied list are both awaited, since the list clears after
			// the response.
			Until(() => Count("weapon.Sell") == 1 && Get<ThumbnailListBase>(sell, "m_thumbList").GetNumActive() == 0);
			Assert.Equal(400, Player.Magica);
			Assert.Empty(Player.Weapons);
			Assert.Empty(WeaponCache.Instance.List);
			Assert.Equal(400u, ResponseCacheBase<UserDataCache>.Instance.Get().Magica);
			Assert.Equal("0", Price(sell));
			Assert.False(Get<Button>(sell, "m_buttonSell").interactable);
			Assert.True(Get<TextMeshProUGUI>(sell, "m_textNoItem").gameObject.activeSelf);
			// The result message appears after the list has emptied, so it is polled for.
			Until(() => Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == "Got 400 magica."));
		}

		[Fact]
		public void EnhancedOrSkilledOrRareWeapons_WarnAndWaitForTheCheckBox()
		{
			var levelled = Weapon(1001, level: 2);
			var skilled = Weapon(1001, skills: 3, maxSkill: 3);
			var sell = OpenSell();
			Tap(Listed(sell, levelled));
			Tap(Listed(sell, skilled));
			Click(Get<Button>(sell, "m_buttonSell"));
			var dialog = TopDialog();
			Assert.Contains("An enhanced weapon is included.\nA weapon with skills is included.\nSell 2 weapon(s) for 200 magica?", Texts(dialog));
			// Inactive children are searched too, and Single requires exactly one Yes button.
			var yes = dialog.GetComponentsInChildren<Button>(true).Single(x => x.GetComponentInChildren<TMP_Text>()?.text == "Yes");
			Assert.False(yes.interactable);
			Click(Get<Button>(dialog, "m_toggleCheck"));
			Assert.True(yes.interactable);
			Click(yes);
			Until(() => Count("weapon.Sell") == 1 && Player.Weapons.Count == 0);
		}

		[Fact]
		public void LockedWeapons_CannotBePicked_AndEquippedOnesAreNotListed()
		{
			Deck();
			var locked = Weapon(1001, locked: true);
			var worn = Weapon(1002);
			Player.Characters[0]["weapon"] = new Dictionary<string, object> { ["serial_id"] = worn["serial_id"], ["weapon_id"] = 1002L };
			var sell = OpenSell();
			// The equipped weapon is left out of the list entirely, while the locked one is
			// listed.
			Assert.Equal(new[] { Serial(locked) }, Listed(sell).Select(t => t.serialId));
			Assert.False(Get<LongTapButton>(Listed(sell, locked), "m_button").interactable);
			Assert.True(Listed(sell, locked).isLock);
		}

		[Fact]
		public void AWeaponLockedMeanwhile_IsRefusedByTheServer_AndStaysOwned()
		{
			var a = Weapon(1002);
			var sell = OpenSell();
			Tap(Listed(sell, a));
			// The lock is set on the server only after the pick, so the sale is sent and refused.
			a["lock"] = 1L;
			Click(Get<Button>(sell, "m_buttonSell"));
			Press("Sell 1", "Yes");
			Until(() => Count("weapon.Sell") == 1);
			Press("Connection failed", "OK");
			Assert.Equal(0, Player.Magica);
			Assert.Single(Player.Weapons);
			Assert.Single(WeaponCache.Instance.List);
			// The weapon stays picked, so the price still reads 300.
			Assert.Equal("300", Price(sell));
		}
	}
}
