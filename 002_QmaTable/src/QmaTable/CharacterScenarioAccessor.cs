/*
 * Looks up rows of the ms_character_scenario asset by scenario_id or by script name, and exposes
 * the rows by count and index for iteration. GetInstance loads and caches the asset, and Unload
 * releases it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class CharacterScenarioAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.CharacterScenarioDetail> detailList = new List<QmaTableTypes.CharacterScenarioDetail>();

		private static CharacterScenarioAccessor instance = null;
		private CharacterScenarioAccessor() {}

		public static CharacterScenarioAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<CharacterScenarioAccessor>( "table", "Assets/Bundle/Table/ms_character_scenario.asset" );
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
		/// Returns the first row with this scenario_id, or the default value.
		/// </summary>
		public QmaTableTypes.CharacterScenarioDetail Find( uint _scenario_id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.scenario_id == _scenario_id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.CharacterScenarioDetail);
		}

		/// <summary>
		/// Scans every row without stopping, so the last row whose script matches decides the
		/// result. The result is 0 when no row matches.
		/// </summary>
		public uint FindScenerioIdFromScriptName(string _scriptName)
		{
			uint result = 0;

			for (int i = 0; i < detailList.Count; i++)
			{
				var item = detailList[i];
				if (item.script == _scriptName)
				{
					result = item.scenario_id;
				}
			}

			return result;
		}
		
		/// <summary>
		/// Pairs with GetDetailByIndex, which expects indices from 0 to GetDataNum() - 1.
		/// </summary>
		public int GetDataNum()
		{
			return detailList.Count;
		}

		public QmaTableTypes.CharacterScenarioDetail GetDetailByIndex(int index)
		{
			// List indexer: an index outside that range throws ArgumentOutOfRangeException.
			return detailList[index];
		}
	}}
