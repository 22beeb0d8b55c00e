/*
 * Gives keyed access to rows of the ms_album_level asset, matched on rarity and level together.
 * The single instance is created lazily by GetInstance from the "table" bundle and stays cached in
 * a static field until Unload clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class AlbumLevelAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.AlbumLevelDetail> detailList = new List<QmaTableTypes.AlbumLevelDetail>();

		private static AlbumLevelAccessor instance = null;
		private AlbumLevelAccessor() {}

		public static AlbumLevelAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<AlbumLevelAccessor>( "table", "Assets/Bundle/Table/ms_album_level.asset" );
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
		/// Both keys must match on the same row. With duplicate pairs the earliest row is returned;
		/// with no match the default value is.
		/// </summary>
		public QmaTableTypes.AlbumLevelDetail Find( uint _rarity, uint _level )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.rarity == _rarity && item.level == _level)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.AlbumLevelDetail);
		}
	}}
