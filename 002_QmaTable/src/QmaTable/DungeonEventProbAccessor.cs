/*
 * Looks up dungeon event probability rows, which are grouped by group id, from a table asset
 * loaded lazily into a shared instance. Find picks one row by group and event id. Get returns
 * every row of a group, so a caller can take a group's whole candidate set at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_event_prob
    // ダンジョンイベントプロブリストDB
    public class DungeonEventProbAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonEventProbDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonEventProbDetail>();

        //
        // シングルトン設定
        //
        public static DungeonEventProbAccessor GetInstance()
        {
            // Creates the instance on first use and runs LoadExtension only when creation
            // succeeded; a null result is retried on the next call.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonEventProbAccessor>("table", "Assets/Bundle/Table/ms_dungeon_event_prob.asset");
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
        private DungeonEventProbAccessor() { }
        private static DungeonEventProbAccessor instance = null;

        /// <summary>
        /// Clears the shared reference after UnloadExtension, so the next GetInstance reloads the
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
        public QmaTableTypes.DungeonEventProbDetail Find(
            uint _group_id,
            uint _event_id
            )
        {
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                // Both keys must match. The first such row in table order is returned, otherwise a
                // new default detail.
                if (detail.group_id != _group_id) continue;
                if (detail.event_id != _event_id) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonEventProbDetail();
        }


        // グループid検索リスト
        public List<QmaTableTypes.DungeonEventProbDetail> Get(uint group_id)
        {
            // FindAll builds a new list in table order, so callers may change it without touching
            // detailList. An unknown group gives an empty list.
            List<QmaTableTypes.DungeonEventProbDetail> result = detailList.FindAll((QmaTableTypes.DungeonEventProbDetail detail) =>
            {
                return detail.group_id == group_id;
            });
            return result;
        }




    }
    #endregion
}
