/*
 * Looks up dungeon mission rows by quest, difficulty and mission number, from a table asset that
 * is loaded lazily into a shared instance and released by Unload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_mission
    // ダンジョンリストDB
    public class DungeonMissionAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonMissionDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonMissionDetail>();

        //
        // シングルトン設定
        //
        public static DungeonMissionAccessor GetInstance()
        {
            // First call loads the asset and, on success, runs LoadExtension. A failed load leaves
            // instance null, so the next call tries again.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonMissionAccessor>("table", "Assets/Bundle/Table/ms_dungeon_mission.asset");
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
        private DungeonMissionAccessor() { }
        private static DungeonMissionAccessor instance = null;

        /// <summary>
        /// After UnloadExtension the reference is cleared, so the next GetInstance builds a fresh
        /// instance.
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
        public QmaTableTypes.DungeonMissionDetail Find(
            uint _quest_id,
            QmaEnums.DungeonDifficulty _difficulty,
            uint _no
            )
        {
            // All three keys must match. The first match in table order is returned, otherwise a
            // newly constructed default detail.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.quest_id != _quest_id) continue;
                if (detail.difficulty != _difficulty) continue;
                if (detail.no != _no) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonMissionDetail();
        }


    }
    #endregion
}
