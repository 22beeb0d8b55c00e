/*
 * Looks up rows of the ms_buffIcon asset by skill_id. The instance is loaded lazily from the
 * "table" bundle and cached until Unload, and LoadExtension runs after each successful load.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class BuffIconAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.BuffIconDetail> detailList = new List<QmaTableTypes.BuffIconDetail>();

		private static BuffIconAccessor instance = null;
		private BuffIconAccessor() {}

		public static BuffIconAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<BuffIconAccessor>( "table", "Assets/Bundle/Table/ms_buffIcon.asset" );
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
		/// Keyed on skill_id only. The first matching row wins, and the default value is returned
		/// when none matches.
		/// </summary>
		public QmaTableTypes.BuffIconDetail Find( uint _skill_id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.skill_id == _skill_id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.BuffIconDetail);
		}
	}}
