/*
 * Looks up the scenario to play for a dungeon floor by quest id and play timing, from a table
 * asset that is loaded once on demand into a shared instance and released by Unload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_floor_scenario
    // ダンジョンシナリオリストDB
    public class DungeonFloorScenarioAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonFloorScenarioDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonFloorScenarioDetail>();

        //
        // シングルトン設定
        //
        public static DungeonFloorScenarioAccessor GetInstance()
        {
            // The asset is loaded only when no instance exists yet. LoadExtension is skipped if
            // the load returns null, and the next call retries.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonFloorScenarioAccessor>("table", "Assets/Bundle/Table/ms_dungeon_floor_scenario.asset");
                if (instance != null)
                {
                    //拡張初期化
                    instance.LoadExtension();
                }
                else
                {
                }
            }
            return instance;
        }
        private DungeonFloorScenarioAccessor() { }
        private static DungeonFloorScenarioAccessor instance = null;

        /// <summary>
        /// Runs UnloadExtension and clears the reference; a later GetInstance call reloads the
        /// table.
        /// </summary>
        public static void Unload()
        {
            if (instance != null)
            {
                instance.UnloadExtension();
            }
            instance = null;
        }

        /// <summary>
        /// 見つける
        /// </summary>
        public QmaTableTypes.DungeonFloorScenarioDetail Find(
            uint _quest_id,
            QmaEnums.ScenarioPlayTiming _type
            )
        {
            // Returns the first row whose quest id and timing type both match. When none does, a
            // new default detail is returned rather than null.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.quest_id != _quest_id) continue;
                if (detail.type != _type) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonFloorScenarioDetail();
        }


    }
    #endregion
}
