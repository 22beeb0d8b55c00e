/*
 * Looks up rows of the ms_achievement_reward asset by reward id and number. GetInstance loads the
 * asset from the "table" bundle on first use, runs LoadExtension only if loading returned an
 * object, and caches it in a static field. Unload calls UnloadExtension and clears that field, so
 * the next GetInstance loads the asset again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class AchievementRewardAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.AchievementRewardDetail> detailList = new List<QmaTableTypes.AchievementRewardDetail>();

		private static AchievementRewardAccessor instance = null;
		private AchievementRewardAccessor() {}

		public static AchievementRewardAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<AchievementRewardAccessor>( "table", "Assets/Bundle/Table/ms_achievement_reward.asset" );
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
		/// The reward_id and no must both match. The scan is linear, the first match in list order
		/// wins, and the type's default value is returned when no row matches.
		/// </summary>
		public QmaTableTypes.AchievementRewardDetail Find( uint _reward_id, uint _no )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.reward_id == _reward_id && item.no == _no)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.AchievementRewardDetail);
		}
	}}
