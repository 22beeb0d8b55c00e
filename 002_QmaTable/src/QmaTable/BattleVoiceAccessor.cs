/*
 * Loads the ms_battle_voice rows and, in LoadExtension, groups their voice strings by situation
 * into a dictionary. GetInstance builds that grouping right after loading the asset, and Unload
 * clears it through UnloadExtension before dropping the instance. Find checks single rows, while
 * GetVoiceList serves the pre-grouped strings so that callers avoid a scan.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class BattleVoiceAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.BattleVoiceDetail> detailList = new List<QmaTableTypes.BattleVoiceDetail>();

		private static BattleVoiceAccessor instance = null;
		/// <summary>
		/// Cache keyed by situation. Each list holds the voice strings of that situation in table
		/// order, including duplicates, and the cache is valid only between LoadExtension and
		/// UnloadExtension.
		/// </summary>
		private Dictionary<QmaEnums.BattleVoiceSituationType, List<string>> voiceList = new Dictionary<QmaEnums.BattleVoiceSituationType, List<string>>();

		private BattleVoiceAccessor() {}

		public static BattleVoiceAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<BattleVoiceAccessor>( "table", "Assets/Bundle/Table/ms_battle_voice.asset" );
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
		/// Both situation and voice string must match. The first such row is returned, otherwise
		/// the default value.
		/// </summary>
		public QmaTableTypes.BattleVoiceDetail Find( QmaEnums.BattleVoiceSituationType _situation, string _voice )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.situation == _situation && item.voice == _voice)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.BattleVoiceDetail);
		}

		public override void LoadExtension()
		{
			// Clearing first lets a repeated LoadExtension rebuild the cache instead of appending
			// a second copy of every voice.
			voiceList.Clear();
			for (int i = 0; i < detailList.Count; ++i)
			{
				var item = detailList[i];

				List<string> targetlist;
				// The first row of a situation creates its list. Later rows fetch the same list
				// and append to it.
				if(!voiceList.ContainsKey(item.situation))
				{
					targetlist = new List<string>();
					voiceList.Add(item.situation, targetlist);
				}
				targetlist = voiceList[item.situation];
				targetlist.Add(item.voice);
			}
		}

		public override void UnloadExtension()
		{
			voiceList.Clear();
		}

		/// <summary>
		/// Returns the cached list object itself, so changes made by the caller alter the cache. An
		/// unknown situation, or a call after UnloadExtension, returns null.
		/// </summary>
		public List<string> GetVoiceList(QmaEnums.BattleVoiceSituationType type)
		{
			if (voiceList.ContainsKey(type))
			{
				return voiceList[type];
			}
			return null;
		}
	}}
