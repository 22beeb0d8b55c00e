/*
 * Keeps quest chat talk rows in a shared instance that is loaded on first use. It can look up one
 * row by talk_id or hand out the whole row list. GetInstance creates the instance through
 * AssetBundleManager and runs LoadExtension once. Unload runs UnloadExtension and clears the
 * instance, so the next call reloads it. Find returns the first row with the id, or a newly
 * constructed empty row.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// QuestChatTalk.
    /// </summary>
    public class QuestChatTalkAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<QuestChatTalkDetail> detailList = new List<QuestChatTalkDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static QuestChatTalkAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private QuestChatTalkAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static QuestChatTalkAccessor GetInstance()
        {
            if( instance == null )
            {
                // A null result leaves the cache empty, so the next call retries.
                instance = AssetBundleManager.CreateResource<QuestChatTalkAccessor>( "table", "Assets/Bundle/Table/ms_quest_chat_talk.asset" );
                if( instance != null )
                {
                    // 拡張初期化.
                    instance.LoadExtension();
                }
            }
            return instance;
        }

        /// <summary>
        /// 解放.
        /// </summary>
        public static void Unload()
        {
            if( instance != null )
            {
                // 拡張解放.
                instance.UnloadExtension();
            }
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_talk_id">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public QuestChatTalkDetail Find( uint _talk_id )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                QuestChatTalkDetail wk_detail = detailList[ii];
                // The first row with the talk_id wins; later rows with the same id are never
                // returned.
                if( wk_detail.talk_id == _talk_id )
                {
                    return wk_detail;
                }
            }
            // A miss yields a new empty row, never null.
            return new QuestChatTalkDetail();
        }

        /// <summary>
        /// 取得.
        /// </summary>
        /// <returns>リスト.</returns>
        public List<QuestChatTalkDetail> GetList()
        {
            // This hands out the table's own list, not a copy, so adding, removing or reordering
            // rows through it changes what Find sees on this instance.
            return detailList;
        }
    }
}
