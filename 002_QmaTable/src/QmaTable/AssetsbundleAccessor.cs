/*
 * Finds rows of the ms_assetsbundle asset by their tag string. GetInstance loads and caches one
 * instance per process until Unload releases it, and LoadExtension runs once after each successful
 * load.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class AssetsbundleAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.AssetsbundleDetail> detailList = new List<QmaTableTypes.AssetsbundleDetail>();

		private static AssetsbundleAccessor instance = null;
		private AssetsbundleAccessor() {}

		public static AssetsbundleAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<AssetsbundleAccessor>( "table", "Assets/Bundle/Table/ms_assetsbundle.asset" );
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
		/// Uses C# string equality, so the match is ordinal and case-sensitive, and a null _tag
		/// matches only a row whose tag is null. Returns the default value when nothing matches.
		/// </summary>
		public QmaTableTypes.AssetsbundleDetail Find( string _tag )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.tag == _tag)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.AssetsbundleDetail);
		}
	}}
