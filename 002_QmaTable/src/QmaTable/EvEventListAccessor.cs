/*
 * Looks up event list rows by event id from a table asset that is loaded once on demand into a
 * shared instance and released by Unload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_ev_event_list
    // EvEventListDB
    public class EvEventListAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.EvEventListDetail> detailList = new List<QmaTableTypes.EvEventListDetail>();

        //
        // シングルトン設定
        //
        public static EvEventListAccessor GetInstance()
        {
            // Creates the instance on first use and runs LoadExtension only after a successful
            // load; a null result is retried on the next call.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<EvEventListAccessor>("table", "Assets/Bundle/Table/ms_ev_event_list.asset");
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
        private EvEventListAccessor() { }
        private static EvEventListAccessor instance = null;

        /// <summary>
        /// After UnloadExtension the reference is cleared, so the next GetInstance loads the asset
        /// again.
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
        public QmaTableTypes.EvEventListDetail Find(
            uint _event_id
            )
        {
            // Returns the first row with a matching event id, or a newly constructed default
            // detail when none exists.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.event_id != _event_id) continue;
                return detail;
            }
            return new QmaTableTypes.EvEventListDetail();
        }





    }
    #endregion
}
