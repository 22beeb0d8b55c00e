/*
 * Looks up scenario reward rows by the pair of scenario id and reward number, using one lazily
 * loaded shared instance of the table asset. GetInstance loads it from the "table" bundle and runs
 * LoadExtension, Unload runs UnloadExtension and clears the reference, and Find does a linear scan
 * of the serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// シナリオ報酬テーブルアクセッサ.
    /// </summary>
    public class ScenarioRewardAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.ScenarioRewardDetail> detailList = new List<QmaTableTypes.ScenarioRewardDetail>();

        private static ScenarioRewardAccessor instance = null;

        private ScenarioRewardAccessor()
        {
        }

        public static ScenarioRewardAccessor GetInstance()
        {
            if (instance == null)
            {
                // A null result leaves instance null, so every later call retries the load until
                // it succeeds.
                instance = AssetBundleManager.CreateResource<ScenarioRewardAccessor>("table", "Assets/Bundle/Table/ms_scenario_reward.asset");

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

        public QmaTableTypes.ScenarioRewardDetail Find(uint _scenario_id, uint _no)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // Both keys must match on the same row: with scenario_id 10 and no 2, a row with
                // id 10 and no 1 is skipped.
                if (detail.scenario_id == _scenario_id &&
                    detail.no == _no)
                {
                    return detail;
                }
            }
            // A miss yields a fresh default detail, so callers cannot tell a miss by checking for
            // null.
            return new QmaTableTypes.ScenarioRewardDetail();
        }
    }
}
