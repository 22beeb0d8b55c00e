/*
 * Looks up monster emblem rows from a table asset loaded lazily into a shared instance. Find picks
 * the row for an exact emblem id and hp value. Get gathers every row of one emblem and orders them
 * by hp from highest to lowest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_monster_emblem
    // ダンジョンモンスター装備リストDB
    public class DungeonMonsterEmblemAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonMonsterEmblemDetail> detailList = new List<QmaTableTypes.DungeonMonsterEmblemDetail>();

        //
        // シングルトン設定
        //
        public static DungeonMonsterEmblemAccessor GetInstance()
        {
            // Loads the table on first use and runs LoadExtension only if loading succeeded;
            // otherwise null is returned and the next call retries.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonMonsterEmblemAccessor>("table", "Assets/Bundle/Table/ms_dungeon_monster_emblem.asset");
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
        private DungeonMonsterEmblemAccessor() { }
        private static DungeonMonsterEmblemAccessor instance = null;

        /// <summary>
        /// UnloadExtension runs before the reference is dropped, and the next GetInstance reloads
        /// the asset.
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
        public QmaTableTypes.DungeonMonsterEmblemDetail Find(
            uint _emblem_id,
            uint _hp
            )
        {
            // Both emblem_id and hp must match exactly. The first such row wins, otherwise a new
            // default detail is returned.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.emblem_id != _emblem_id) continue;
                if (detail.hp != _hp) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonMonsterEmblemDetail();
        }

        public List<QmaTableTypes.DungeonMonsterEmblemDetail> Get(uint emblem_id)
        {
            // A new list, so sorting it below leaves detailList in table order.
            List<QmaTableTypes.DungeonMonsterEmblemDetail> findList = new List<QmaTableTypes.DungeonMonsterEmblemDetail>();

            for (int i = 0; i < detailList.Count; i++)
            {
                if (detailList[i].emblem_id == emblem_id)
                {
                    findList.Add(detailList[i]);
                }
            }

            // Orders rows by hp in descending order: a smaller hp makes the comparator return 1,
            // which puts that row later. For example, hp values 30, 100 and 50 come out as 100,
            // 50, 30. List.Sort is not stable, so rows with equal hp may change places.
            findList.Sort((QmaTableTypes.DungeonMonsterEmblemDetail a, QmaTableTypes.DungeonMonsterEmblemDetail b) =>
            {
                if (a.hp == b.hp)
                {
                    return 0;
                }
                else if (a.hp < b.hp)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            });

            return findList;
        }
    }
    #endregion
}
