/*
 * Finds ms_bot_personality rows by personality_id. One cached instance is created by GetInstance
 * and kept in a static field; Unload calls UnloadExtension on it and then sets the field back to
 * null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class BotPersonalityAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.BotPersonalityDetail> detailList = new List<QmaTableTypes.BotPersonalityDetail>();

		private static BotPersonalityAccessor instance = null;
		private BotPersonalityAccessor() {}

		public static BotPersonalityAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<BotPersonalityAccessor>( "table", "Assets/Bundle/Table/ms_bot_personality.asset" );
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
		/// Returns the first row whose personality_id equals the argument. If no row matches,
		/// including when the list is empty, the default value is returned.
		/// </summary>
		public QmaTableTypes.BotPersonalityDetail Find( uint _personality_id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.personality_id == _personality_id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.BotPersonalityDetail);
		}
	}}
