/*
 * Comparison functions for fragments, in two groups. The first group compares QmaFragmentsData
 * records using live equip state from CharacterCache and copy counts from FragmentsCache. The
 * second group compares FragmentsThumbnail objects field by field, each ascending, breaking ties
 * on fragmentsId and then on rarity or level. All of them return negative, zero or positive like
 * CompareTo, so they can be passed straight to a sort. Each thumbnail comparer casts its arguments
 * and throws if given a different thumbnail type.
 */
using UnityEngine;

namespace Thumbnail
{
	public static class SortFragmentsFunc
	{
		/// <summary>
		/// Equipped fragments first, then higher rarity, then SerialId. Example: unequipped rarity
		/// 5 against unequipped rarity 3 gives 3 - 5 = -2, so the rarity 5 entry comes first.
		/// </summary>
		public static int CompositionBaseDefault( QmaFragmentsData lData, QmaFragmentsData rData )
		{
			int compare = ComparisonEquip( lData, rData );
			if( compare != 0 ) { return compare; }

			compare = (int)( rData.Detail.rarity ) - (int)( lData.Detail.rarity );
			if( compare != 0 ) { return compare; }

			return UtilsMath.ComparisonUlongToInt( lData.SerialId, rData.SerialId );
		}
		/// <summary>
		/// Mirror of the base ordering for the material list: unequipped fragments first, then
		/// lower rarity. With the same rarity 5 and 3 pair, 5 - 3 = 2, so rarity 3 comes first;
		/// SerialId still breaks ties the same way.
		/// </summary>
		public static int CompositionSozaiDefault( QmaFragmentsData lData, QmaFragmentsData rData )
		{
			int compare = -1 * ComparisonEquip( lData, rData );
			if( compare != 0 ) { return compare; }

			compare = (int)( lData.Detail.rarity ) - (int)( rData.Detail.rarity );
			if( compare != 0 ) { return compare; }

			return UtilsMath.ComparisonUlongToInt( lData.SerialId, rData.SerialId );
		}

		/// <summary>
		/// Fragments whose FragmentsId the player holds two or more copies of come before those
		/// held once. Example: left has 3 copies and right has 1, so the result is -1 before rarity
		/// is looked at.
		/// </summary>
		public static int LimitBrakeBaseDefault( QmaFragmentsData lData, QmaFragmentsData rData ) {
			var lDatas = FragmentsCache.Instance.FindFromFragmentsId( lData.FragmentsId );
			var rDatas = FragmentsCache.Instance.FindFromFragmentsId( rData.FragmentsId );

			if ( 2 <= lDatas.Count && rDatas.Count < 2 ) return -1;
			if ( lDatas.Count	< 2 && 2 <= rDatas.Count) return 1;

			// Equip state is weighed only when both sides have at least two copies; when both have
			// fewer, the comparison goes straight to rarity.
			if ( 2 <= lDatas.Count && 2 <= rDatas.Count ) {
				int compare = ComparisonEquip( lData, rData );
				if( compare != 0 ) { return compare; }
			}

			int rarityDiff = (int)( rData.Detail.rarity ) - (int)( lData.Detail.rarity );
			if( rarityDiff != 0 ) {
				return rarityDiff;
			}

			return UtilsMath.ComparisonUlongToInt( lData.SerialId, rData.SerialId );
		}


		/// <summary>
		/// IsFragmentsEquippedAnyOne returns the equipping character or CharaId.Invalid. Equipped
		/// sorts before unequipped, and two equipped or two unequipped fragments compare equal
		/// here, whoever equips them.
		/// </summary>
		public static int ComparisonEquip( QmaFragmentsData lData, QmaFragmentsData rData )
		{
			QmaEnums.CharaId l_equipID = CharacterCache.Instance.IsFragmentsEquippedAnyOne( lData.SerialId );
			QmaEnums.CharaId r_equipID = CharacterCache.Instance.IsFragmentsEquippedAnyOne( rData.SerialId );

			if( l_equipID != QmaEnums.CharaId.Invalid && r_equipID == QmaEnums.CharaId.Invalid ) { return -1; }
			if( l_equipID == QmaEnums.CharaId.Invalid && r_equipID != QmaEnums.CharaId.Invalid ) { return 1; }

			return 0;
		}

		/// <summary>
		/// Earlier acquisition time first, then fragmentsId for equal times.
		/// </summary>
		public static int GetTime( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.getTime.CompareTo(thumb1.getTime);
			if (ret != 0) return ret;

			// IDで並び変え
			return thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
		}
		public static int Id( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			// 取得時間で並び変え
			return thumb0.getTime.CompareTo(thumb1.getTime);
		}
		/// <summary>
		/// Level, then fragmentsId, then rarity, all ascending.
		/// </summary>
		public static int Lv( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.lv.CompareTo(thumb1.lv);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			return thumb0.rarity.CompareTo( thumb1.rarity );
		}
		public static int Rarity( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.rarity.CompareTo( thumb1.rarity );
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			return thumb0.lv.CompareTo( thumb1.lv );
		}
		/// <summary>
		/// After attack and fragmentsId, Rarity is called; since the ids are already equal, this
		/// compares rarity and then level.
		/// </summary>
		public static int Atk( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.atk.CompareTo(thumb1.atk);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			return Rarity(_baseThumb0, _baseThumb1);
		}
		public static int Def( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.def.CompareTo(thumb1.def);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			return Rarity(_baseThumb0, _baseThumb1);
		}
		public static int Tec( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.tec.CompareTo(thumb1.tec);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			return Rarity(_baseThumb0, _baseThumb1);
		}
		public static int Hp( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.hp.CompareTo(thumb1.hp);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			return Rarity(_baseThumb0, _baseThumb1);
		}
		public static int Mnd( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.mnd.CompareTo(thumb1.mnd);
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			return Rarity(_baseThumb0, _baseThumb1);
		}
		/// <summary>
		/// Compares the raw CharaId enum values ascending, so where unequipped fragments land
		/// depends on the enum value of CharaId.Invalid.
		/// </summary>
		public static int EquippedCharaId(ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (FragmentsThumbnail)_baseThumb0;
			var thumb1 = (FragmentsThumbnail)_baseThumb1;

			int ret = thumb0.equipCharaId.CompareTo( thumb1.equipCharaId );
			if (ret != 0) return ret;

			// IDで並び変え
			ret = thumb0.fragmentsId.CompareTo(thumb1.fragmentsId);
			if (ret != 0) return ret;

			return Rarity(_baseThumb0, _baseThumb1);
		}
	}
}
