/*
 * Looks up monster probability rows, which are grouped by group id, from a lazily loaded shared
 * table instance. Find picks the single row for a group and monster. Get collects every row of a
 * group in table order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_monster_prob
    // ダンジョンモンスタープロブリストDB
    public class DungeonMonsterProbAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonMonsterProbDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonMonsterProbDetail>();

        //
        // シングルトン設定
        //
        public static DungeonMonsterProbAccessor GetInstance()
        {
            // Loads the asset on first use. LoadExtension runs only when the load returned an
            // instance, and a failed load is retried on the next call.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonMonsterProbAccessor>("table", "Assets/Bundle/Table/ms_dungeon_monster_prob.asset");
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
        private DungeonMonsterProbAccessor() { }
        private static DungeonMonsterProbAccessor instance = null;

        /// <summary>
        /// Releases extension state, then drops the reference so that the next GetInstance reloads
        /// the table.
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
        public QmaTableTypes.DungeonMonsterProbDetail Find(
            uint _group_id,
            uint _monster_id
            )
        {
            // Both group and monster id must match. The first hit in table order is returned, else
            // a new default detail.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.group_id != _group_id) continue;
                if (detail.monster_id != _monster_id) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonMonsterProbDetail();
        }

        public List<QmaTableTypes.DungeonMonsterProbDetail> Get(uint group_id)
        {
            // A fresh list filled in table order with every row of the group. It is empty, not
            // null, when the group has no rows.
            List<QmaTableTypes.DungeonMonsterProbDetail> findList = new List<QmaTableTypes.DungeonMonsterProbDetail>();

            for (int i = 0; i < detailList.Count; i++)
            {
                if (detailList[i].group_id == group_id)
                {
                    findList.Add(detailList[i]);
                }
            }

            return findList;
        }

    }
    #endregion
}
