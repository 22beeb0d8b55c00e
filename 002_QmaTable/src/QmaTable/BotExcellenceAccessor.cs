/*
 * Finds ms_bot_excellence rows by excellence_id. The static instance is loaded on first
 * GetInstance from the "table" bundle, LoadExtension runs only on a successful load, and Unload
 * clears the instance so that it can be loaded again later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class BotExcellenceAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.BotExcellenceDetail> detailList = new List<QmaTableTypes.BotExcellenceDetail>();

		private static BotExcellenceAccessor instance = null;
		private BotExcellenceAccessor() {}

		public static BotExcellenceAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<BotExcellenceAccessor>( "table", "Assets/Bundle/Table/ms_bot_excellence.asset" );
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
		/// A linear search in list order. A duplicate excellence_id resolves to its first row, and
		/// a missing one resolves to the default value.
		/// </summary>
		public QmaTableTypes.BotExcellenceDetail Find( uint _excellence_id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.excellence_id == _excellence_id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.BotExcellenceDetail);
		}
	}}
