/*
 * Looks up dungeon room rows from a lazily loaded shared table instance. Find picks a room by
 * quest, difficulty and room id. FindFirstRoom picks a room numbered 1 for a quest without regard
 * to difficulty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_room
    // ダンジョン部屋リストDB
    public class DungeonRoomAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonRoomDetail> detailList = new List<QmaTableTypes.DungeonRoomDetail>();

        //
        // シングルトン設定
        //
        public static DungeonRoomAccessor GetInstance()
        {
            // The asset is loaded on first use, and LoadExtension runs only when loading returned
            // an instance. A null result is retried on the next call.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonRoomAccessor>("table", "Assets/Bundle/Table/ms_dungeon_room.asset");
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
        private DungeonRoomAccessor() { }
        private static DungeonRoomAccessor instance = null;

        /// <summary>
        /// Clears the shared instance after UnloadExtension, so a later GetInstance reloads the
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
        public QmaTableTypes.DungeonRoomDetail Find(uint _quest_id, QmaEnums.DungeonDifficulty _difficulty, uint _room_id)
        {
            // All three keys must match. The first match is returned, otherwise a newly
            // constructed default detail.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.quest_id != _quest_id) continue;
                if (detail.difficulty != _difficulty) continue;
                if (detail.room_id != _room_id) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonRoomDetail();
        }

        public QmaTableTypes.DungeonRoomDetail FindFirstRoom(uint _quest_id)
        {
            // Keeps rows of this quest whose room id is 1, for any difficulty, in a new list.
            List<QmaTableTypes.DungeonRoomDetail> list = detailList.FindAll((QmaTableTypes.DungeonRoomDetail detail) => {
                return detail.quest_id == _quest_id && detail.room_id == 1;
            });
            list.Sort((QmaTableTypes.DungeonRoomDetail detailA, QmaTableTypes.DungeonRoomDetail detailB) =>
            {
                if (detailA.room_id == detailB.room_id)
                {
                    return 0;
                }
                else if (detailA.room_id < detailB.room_id)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            });
            // Returns the first remaining row, or a new default detail when the quest has no room
            // 1.
            if (0 < list.Count)
            {
                return list[0];
            }

            return new QmaTableTypes.DungeonRoomDetail();
        }

    }
    #endregion
}
