/*
 * Looks up dungeon monster rows by monster id from a lazily loaded shared table instance, and also
 * exposes the whole row list through the List property.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_monster
    // ダンジョンモンスターリストDB
    public class DungeonMonsterAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonMonsterDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonMonsterDetail>();

        //
        // シングルトン設定
        //
        public static DungeonMonsterAccessor GetInstance()
        {
            // The asset is created on first use, with LoadExtension only on success. A null result
            // is handed back and retried on the next call.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonMonsterAccessor>("table", "Assets/Bundle/Table/ms_dungeon_monster.asset");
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
        private DungeonMonsterAccessor() { }
        private static DungeonMonsterAccessor instance = null;

        /// <summary>
        /// Clears the shared instance after UnloadExtension; the next GetInstance loads the asset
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
        public QmaTableTypes.DungeonMonsterDetail Find(
            uint _monster_id
            )
        {
            // Returns the first row with the given monster id, or a new default detail when the id
            // is absent.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.monster_id != _monster_id) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonMonsterDetail();
        }

        //外部参照リスト
        public List<QmaTableTypes.DungeonMonsterDetail> List
        {
            // Hands out the live row list itself, so changes through it alter what Find sees.
            get { return detailList; }
        }

    }
    #endregion
}
