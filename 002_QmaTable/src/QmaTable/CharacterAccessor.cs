/*
 * Serves rows of the ms_character asset, one at a time by CharaId or as a list of all CharaIds
 * ordered by sort_id. The instance is loaded lazily by GetInstance and kept in a static field
 * until Unload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class CharacterAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.CharacterDetail> detailList = new List<QmaTableTypes.CharacterDetail>();

		private static CharacterAccessor instance = null;
		private CharacterAccessor() {}

		public static CharacterAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<CharacterAccessor>( "table", "Assets/Bundle/Table/ms_character.asset" );
				if (instance != null)
				{
					instance.LoadExtension();
				}
			}

			return instance;
		}
		
		public static void Unload()
		{
			if (instance != null)
			{
				instance.UnloadExtension();
			}
			instance = null;
		}

		/// <summary>
		/// Returns the first row for _chara_id, or the default value if the enum value has no row.
		/// </summary>
		public QmaTableTypes.CharacterDetail Find( QmaEnums.CharaId _chara_id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.chara_id == _chara_id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.CharacterDetail);
		}

		/// <summary>
		/// Returns one CharaId per row, including duplicates, ordered by ascending sort_id. The
		/// result is a new list that the caller may change freely.
		/// </summary>
		public List<QmaEnums.CharaId> GetSortCharaEnums()
		{
			List<QmaEnums.CharaId> resultList = new List<QmaEnums.CharaId>();

			// Sorts a copy so that detailList keeps its serialized order for Find and the other
			// scans.
			List<QmaTableTypes.CharacterDetail> sortedDetailList = new List<QmaTableTypes.CharacterDetail>(detailList);
			// The comparer returns -1 only when l.sort_id is smaller and 1 otherwise, so rows with
			// equal sort_id have no guaranteed relative order after List.Sort.
			sortedDetailList.Sort((l, r) => { 
				if (l.sort_id < r.sort_id)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			});

			for (int i = 0; i < sortedDetailList.Count; i++)
			{
				resultList.Add(sortedDetailList[i].chara_id);
			}

			return resultList;
		}
	}}
