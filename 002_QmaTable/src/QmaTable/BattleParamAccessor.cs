/*
 * Maps each BattleParam enum value to its row in the ms_battle_param asset. GetInstance loads and
 * caches that asset from the "table" bundle, and Unload releases the cache after calling
 * UnloadExtension.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class BattleParamAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.BattleParamDetail> detailList = new List<QmaTableTypes.BattleParamDetail>();

		private static BattleParamAccessor instance = null;
		private BattleParamAccessor() {}

		public static BattleParamAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<BattleParamAccessor>( "table", "Assets/Bundle/Table/ms_battle_param.asset" );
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
		/// The enum values are compared directly. The first row carrying _param is returned, and an
		/// enum value with no row yields the default value.
		/// </summary>
		public QmaTableTypes.BattleParamDetail Find( QmaEnums.BattleParam _param )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.param == _param)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.BattleParamDetail);
		}
	}}
