/*
 * Looks up dungeon monster enhancement rows by enhancement id from a table asset that is loaded
 * once on demand into a shared instance and kept until Unload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_monster_enhancement
    // ダンジョンモンスター強化リストDB
    public class DungeonMonsterEnhancementAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonMonsterEnhancementDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonMonsterEnhancementDetail>();

        //
        // シングルトン設定
        //
        public static DungeonMonsterEnhancementAccessor GetInstance()
        {
            // The instance is created only when none exists. LoadExtension follows a successful
            // load, and a null result is retried next time.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonMonsterEnhancementAccessor>("table", "Assets/Bundle/Table/ms_dungeon_monster_enhancement.asset");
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
        private DungeonMonsterEnhancementAccessor() { }
        private static DungeonMonsterEnhancementAccessor instance = null;

        /// <summary>
        /// Runs UnloadExtension and then clears the reference, so GetInstance will load the asset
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
        public QmaTableTypes.DungeonMonsterEnhancementDetail Find(
            uint _enhancement_id
            )
        {
            // Returns the first row whose enhancement id matches. An unknown id gives a newly
            // constructed default detail instead of null.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.enhancement_id != _enhancement_id) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonMonsterEnhancementDetail();
        }


    }
    #endregion
}
