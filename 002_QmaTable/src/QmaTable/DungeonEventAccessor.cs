/*
 * Looks up dungeon event rows by event id from a table asset that is loaded once on demand and
 * kept as a shared instance until Unload clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_event
    // ダンジョンイベントリストDB
    public class DungeonEventAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonEventDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonEventDetail>();

        //
        // シングルトン設定
        //
        public static DungeonEventAccessor GetInstance()
        {
            // LoadExtension runs only after a successful load. If loading fails, null is returned
            // and later calls retry.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonEventAccessor>("table", "Assets/Bundle/Table/ms_dungeon_event.asset");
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

        private DungeonEventAccessor() { }
        private static DungeonEventAccessor instance = null;

        /// <summary>
        /// Calls UnloadExtension on the current instance first, and after this the next GetInstance
        /// call loads the asset again.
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
        public QmaTableTypes.DungeonEventDetail Find(
            uint _event_id
            )
        {
            // The first row whose event_id matches wins. With no match, a newly constructed
            // default detail comes back instead of null.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.event_id != _event_id) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonEventDetail();
        }

    }
    #endregion
}
