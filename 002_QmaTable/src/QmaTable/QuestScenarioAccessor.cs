/*
 * Serves rows of the quest scenario table from one shared instance that is loaded lazily from the
 * "table" asset bundle. GetInstance loads the asset and runs LoadExtension on it, Unload runs
 * UnloadExtension and drops the reference so the next GetInstance loads it again, and Find scans
 * the serialized rows for a scenario id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// クエストシナリオテーブルアクセッサ.
    /// </summary>
    public class QuestScenarioAccessor : AccessorBase
    {
        /// <summary>
        /// Filled when the table asset is deserialized; Find walks it in stored order.
        /// </summary>
        [SerializeField]
        protected List<QmaTableTypes.QuestScenarioDetail> detailList = new List<QmaTableTypes.QuestScenarioDetail>();

        private static QuestScenarioAccessor instance = null;

        private QuestScenarioAccessor()
        {
        }

        public static QuestScenarioAccessor GetInstance()
        {
            if (instance == null)
            {
                // If loading yields null, instance stays null, LoadExtension is skipped, and the
                // next call tries to load again.
                instance = AssetBundleManager.CreateResource<QuestScenarioAccessor>("table", "Assets/Bundle/Table/ms_quest_scenario.asset");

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

        public QmaTableTypes.QuestScenarioDetail Find(uint _scenario_id)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                if (detail.scenario_id == _scenario_id)
                {
                    return detail;
                }
            }
            // A miss returns a newly constructed default detail rather than null. With duplicate
            // ids, the first row in list order wins.
            return new QmaTableTypes.QuestScenarioDetail();
        }
    }
}
