using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class AchievementAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.AchievementDetail> detailList = new List<QmaTableTypes.AchievementDetail>();

		private static AchievementAccessor instance = null;
		private AchievementAccessor() {}

		public static AchievementAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<AchievementAccessor>( "table", "Assets/Bundle/Table/ms_achievement.asset" );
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

		public QmaTableTypes.AchievementDetail Find( uint _achievement_id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.achievement_id == _achievement_id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.AchievementDetail);
		}

		/// <summary>
		/// プラットフォーム用IDからDetail取得
		/// </summary>
		public QmaTableTypes.AchievementDetail FindPlatformId( string _platformId )
		{
			var res = new QmaTableTypes.AchievementDetail();

			for (int i = 0, len = detailList.Count; i < len; i++)
			{
				var id = string.Empty;
#if UNITY_ANDROID
				id = detailList[i].android_id;
#elif UNITY_IPHONE || UNITY_IOS
				id = detailList[i].ios_id;
#endif
				if (id != _platformId) continue;

				res = detailList[i];
				break;
			}

			return res;
		}

	}}
