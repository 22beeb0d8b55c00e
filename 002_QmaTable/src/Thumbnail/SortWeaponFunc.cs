/*
 * Comparison functions for sorting weapon thumbnails. Each casts both arguments to
 * WeaponThumbnail, which throws for any other thumbnail type. It then compares one field ascending
 * with CompareTo, ties break on weaponId, and finally on acquisition time. The results follow the
 * CompareTo sign convention, so they can be handed directly to a list sort.
 */
using UnityEngine;

namespace Thumbnail
{
	public static class SortWeaponFunc
	{
		/// <summary>
		/// Earlier acquisition time first, then weaponId; the only comparer here with no third key.
		/// </summary>
		public static int GetTime( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (WeaponThumbnail)_baseThumb0;
			var thumb1 = (WeaponThumbnail)_baseThumb1;

			int ret = thumb0.getTime.CompareTo(thumb1.getTime);
			if (ret != 0) return ret;

			// IDで並び変え
			return thumb0.weaponId.CompareTo(thumb1.weaponId);
		}
		public static int Id( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (WeaponThumbnail)_baseThumb0;
			var thumb1 = (WeaponThumbnail)_baseThumb1;

			int ret = thumb0.weaponId.CompareTo(thumb1.weaponId);
			if (ret != 0) return ret;

			// 取得時間で並び変え
			return thumb0.getTime.CompareTo(thumb1.getTime);
		}

		/// <summary>
		/// Fewer skill slots first. Weapons with equal slot counts fall back to weaponId and then
		/// acquisition time.
		/// </summary>
		public static int SlotNum(ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (WeaponThumbnail)_baseThumb0;
			var thumb1 = (WeaponThumbnail)_baseThumb1;

			int ret = thumb0.SkillSlots.slotNum.CompareTo(thumb1.SkillSlots.slotNum);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.weaponId.CompareTo(thumb1.weaponId);
			if (ret != 0) return ret;

			// 取得時間で並び変え
			return thumb0.getTime.CompareTo(thumb1.getTime);
		}

		/// <summary>
		/// Ascending attack, so the lowest value comes first; equal values fall back to weaponId,
		/// then acquisition time.
		/// </summary>
		public static int Atk( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (WeaponThumbnail)_baseThumb0;
			var thumb1 = (WeaponThumbnail)_baseThumb1;

			int ret = thumb0.atk.CompareTo(thumb1.atk);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.weaponId.CompareTo(thumb1.weaponId);
			if (ret != 0) return ret;

			// 取得時間で並び変え
			return thumb0.getTime.CompareTo(thumb1.getTime);
		}
		public static int Def( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (WeaponThumbnail)_baseThumb0;
			var thumb1 = (WeaponThumbnail)_baseThumb1;

			int ret = thumb0.def.CompareTo(thumb1.def);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.weaponId.CompareTo(thumb1.weaponId);
			if (ret != 0) return ret;

			// 取得時間で並び変え
			return thumb0.getTime.CompareTo(thumb1.getTime);
		}
		public static int Tec( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (WeaponThumbnail)_baseThumb0;
			var thumb1 = (WeaponThumbnail)_baseThumb1;

			int ret = thumb0.tec.CompareTo(thumb1.tec);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.weaponId.CompareTo(thumb1.weaponId);
			if (ret != 0) return ret;

			// 取得時間で並び変え
			return thumb0.getTime.CompareTo(thumb1.getTime);
		}
		public static int Hp( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (WeaponThumbnail)_baseThumb0;
			var thumb1 = (WeaponThumbnail)_baseThumb1;

			int ret = thumb0.hp.CompareTo(thumb1.hp);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.weaponId.CompareTo(thumb1.weaponId);
			if (ret != 0) return ret;

			// 取得時間で並び変え
			return thumb0.getTime.CompareTo(thumb1.getTime);
		}
	}
}
