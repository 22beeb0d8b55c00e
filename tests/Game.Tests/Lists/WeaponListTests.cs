/*
 * Adds weapons to the server player, puts one of them on character 0, and checks the weapon sell
 * list's contents and order.
 */
using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using Xunit;

namespace Game.Tests.Lists
{
	public class WeaponListTests : ListsTest
	{
		/// <summary>
		/// A level 0 weapon with 0 attack and no skills; its base id is the weapon id itself.
		/// </summary>
		ulong Weapon(long weaponId, string got)
		{
			var id = Server.State.NewId();
			Player.Weapons.Add(new Dictionary<string, object> { ["serial_id"] = id, ["weapon_id"] = weaponId, ["weapon_base_id"] = weaponId, ["level"] = 0L, ["atk"] = 0L, ["lock"] = 0L,
				["max_skill"] = 0L, ["skill"] = new List<object>(), ["get_date"] = got });
			return (ulong)id;
		}

		static List<ulong> Order(ThumbnailListBase list) => Shown<WeaponThumbnail>(list).Select(t => t.serialId).ToList();

		[Fact]
		public void SellList_LeavesOutEquippedWeapons_SortsByAttackDownward()
		{
			var a = Weapon(1001, "2026-01-01 00:00:00");
			var b = Weapon(1002, "2026-01-03 00:00:00");
			var worn = Weapon(1002, "2026-01-02 00:00:00");
			// Character 0 wears this serial, so the sell list should leave it out.
			Player.Characters[0]["weapon"] = new Dictionary<string, object> { ["serial_id"] = (long)worn };
			Refresh();
			var scene = Scene();
			scene.CreateWeaponSellTest();
			var list = List(scene);
			// The worn weapon is missing, and b (1002) comes before a (1001) under the list's
			// attack sort.
			Assert.Equal(new[] { b, a }, Order(list));
			Assert.Equal((int)WeaponThumbnailList.SortType.Atk, list.sortMode);
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}
	}
}
