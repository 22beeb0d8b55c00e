/*
 * Finds ms_battle_bg rows by id, through a lazily created static instance. GetInstance loads the
 * asset and calls LoadExtension, and Unload undoes both so that a fresh load can follow.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class BattleBgAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.BattleBgDetail> detailList = new List<QmaTableTypes.BattleBgDetail>();

		private static BattleBgAccessor instance = null;
		private BattleBgAccessor() {}

		public static BattleBgAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<BattleBgAccessor>( "table", "Assets/Bundle/Table/ms_battle_bg.asset" );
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
		/// Returns the first row whose id equals _id. An empty or non-matching list gives the
		/// type's default value.
		/// </summary>
		public QmaTableTypes.BattleBgDetail Find( uint _id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.id == _id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.BattleBgDetail);
		}
	}}
