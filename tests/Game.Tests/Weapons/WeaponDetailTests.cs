/*
 * Tests the weapon detail screen. It is opened either by a long tap in the sell list or directly
 * with a hashtable of ids. The tests check the lock toggle, the rarity icons and the
 * weapon.ChangeLock requests that reach the server state and WeaponCache. The constructor fills in
 * the status table's template rows and adds ToggleEventEx to the lock toggle before any scene
 * opens. Each test waits for _weaponData before reading the screen.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Weapons
{
	public class WeaponDetailTests : WeaponsTest
	{
		public WeaponDetailTests() => SceneContent("WeaponDetail", root =>
		{
			var d = root.GetComponent<WeaponDetails>();
			StatusTableLayout(Get<StatusTable>(d, "m_statusTable"));
			Get<Toggle>(d, "_lockToggle").gameObject.AddComponent<ToggleEventEx>();
		});

		static Toggle LockToggle(WeaponDetails d) => Get<Toggle>(d, "_lockToggle");

		[Fact]
		public void LongTapInTheSellList_OpensTheDetail_WhoseToggleLocksTheWeapon()
		{
			var staff = Weapon(1002);
			var sell = OpenSell();
			var thumb = Listed(sell, staff);
			Get<LongTapButton>(thumb, "m_button").onLongTap.Invoke();
			var detail = Find<WeaponDetails>();
			// _weaponData is set only once the screen has loaded its weapon.
			Until(() => Get<object>(detail, "_weaponData") != null);
			Assert.Contains("Oak Staff", Texts(Get<StatusTable>(detail, "m_statusTable")));
			Assert.True(LockToggle(detail).gameObject.activeSelf);
			Assert.False(LockToggle(detail).isOn);
			Assert.Equal(2, Get<Transform>(detail, "_rarityAttachBase").childCount);
			LockToggle(detail).isOn = true;
			// Both the request count and the cache must have caught up before the server state is
			// read.
			Until(() => Count("weapon.ChangeLock") == 1 && WeaponCache.Instance.Find(Serial(staff)).Locked);
			Assert.Equal(1L, staff["lock"]);
			Click(detail.m_backButton);
			Until(() => detail == null);
			// After going back, the sell list shows the weapon as locked and its thumbnail button
			// is disabled.
			Assert.True(thumb.isLock);
			Assert.False(Get<LongTapButton>(thumb, "m_button").interactable);
		}

		[Fact]
		public void ALockedWeapon_OpensLocked_AndTheToggleUnlocksIt()
		{
			var staff = Weapon(1002, locked: true);
			Refresh();
			// The ids are given as a ulong serial and a uint weapon id. No list is involved.
			var detail = Open<WeaponDetails>("WeaponDetail", new Hashtable { ["weaponSerialId"] = Serial(staff), ["weaponId"] = 1002u });
			Until(() => Get<object>(detail, "_weaponData") != null);
			Assert.True(LockToggle(detail).isOn);
			// A few frames pass so that a change sent merely by opening with the toggle already on
			// would be counted.
			Frames(3);
			Assert.Equal(0, Count("weapon.ChangeLock"));
			LockToggle(detail).isOn = false;
			Until(() => Count("weapon.ChangeLock") == 1 && !WeaponCache.Instance.Find(Serial(staff)).Locked);
			Assert.Equal(0L, staff["lock"]);
		}

		[Fact]
		public void AMasterOnlyWeapon_ShowsNoLockToggle()
		{
			// A weaponId with no serial shows a weapon only from the tables, which is not owned
			// and so has nothing to lock.
			var detail = Open<WeaponDetails>("WeaponDetail", new Hashtable { ["weaponId"] = 1001u });
			Until(() => Texts(Get<StatusTable>(detail, "m_statusTable")).Contains("Practice Sword"));
			Frames(3);
			Assert.False(LockToggle(detail).gameObject.activeSelf);
			// Exactly one rarity child is active here, against two children for the owned staff.
			Assert.Single(Get<Transform>(detail, "_rarityAttachBase").Cast<Transform>().Where(t => t.gameObject.activeSelf));
		}
	}
}
