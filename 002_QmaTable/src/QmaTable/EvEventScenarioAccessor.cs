/*
 * Looks up event scenario rows from a lazily loaded shared table instance. Find picks a row by
 * scenario id. GetListSortedByNeedOpen returns every row ordered by need_open on a copy of the
 * list, so the table's own order never changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_ev_event_scenario
    // EvEventScenarioDB
    public class EvEventScenarioAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.EvEventScenarioDetail> detailList = new List<QmaTableTypes.EvEventScenarioDetail>();

        //
        // シングルトン設定
        //
        public static EvEventScenarioAccessor GetInstance()
        {
            // Loads the table on first use and runs LoadExtension only when loading succeeded; if
            // it fails, null is returned and the next call retries.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<EvEventScenarioAccessor>("table", "Assets/Bundle/Table/ms_ev_event_scenario.asset");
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
        private EvEventScenarioAccessor() { }
        private static EvEventScenarioAccessor instance = null;

        /// <summary>
        /// Runs UnloadExtension, then drops the reference so that the next GetInstance reloads the
        /// asset.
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
        public QmaTableTypes.EvEventScenarioDetail Find(
            uint _scenario_id
            )
        {
            // The first row whose scenario id matches is returned, else a new default detail.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.scenario_id != _scenario_id) continue;
                return detail;
            }
            return new QmaTableTypes.EvEventScenarioDetail();
        }



        // "必要度"でソートされたリストを返却
        public List<QmaTableTypes.EvEventScenarioDetail> GetListSortedByNeedOpen()
        {
            // Sorting this copy instead of detailList keeps Find scanning rows in table order.
            List<QmaTableTypes.EvEventScenarioDetail> copyDetail = new List<QmaTableTypes.EvEventScenarioDetail>(detailList);
            // Sorts by need_open in ascending order: values 5, 1 and 3 come out as 1, 3, 5.
            // List.Sort is not stable, so rows with equal need_open may swap places.
            copyDetail.Sort((QmaTableTypes.EvEventScenarioDetail dataA, QmaTableTypes.EvEventScenarioDetail dataB) => {
                return dataA.need_open.CompareTo(dataB.need_open);
            });
            return copyDetail;
        }



    }
    #endregion
}
