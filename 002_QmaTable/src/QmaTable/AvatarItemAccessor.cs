/*
 * Finds ms_avatar_item rows by avatar_id. GetInstance creates the cached instance from the "table"
 * bundle and then calls LoadExtension; Unload calls UnloadExtension before dropping the reference.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class AvatarItemAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.AvatarItemDetail> detailList = new List<QmaTableTypes.AvatarItemDetail>();

		private static AvatarItemAccessor instance = null;
		private AvatarItemAccessor() {}

		public static AvatarItemAccessor GetInstance()
		{
			if (instance == null)
			{
				// If CreateResource returns null, instance stays null, so each later call tries
				// the load again.
				instance = AssetBundleManager.CreateResource<AvatarItemAccessor>( "table", "Assets/Bundle/Table/ms_avatar_item.asset" );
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
		/// A linear scan in list order. The first row with this avatar_id wins, and the default
		/// value is returned if there is none.
		/// </summary>
		public QmaTableTypes.AvatarItemDetail Find( uint _avatar_id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.avatar_id == _avatar_id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.AvatarItemDetail);
		}
	}}
