/*
 * Keeps character talk rows, keyed by the pair chara_id and talk_id, in a shared instance that is
 * loaded on first use. GetInstance creates the instance through AssetBundleManager and runs
 * LoadExtension once. Unload runs UnloadExtension and clears it so the table can be reloaded. Find
 * returns the first row matching both keys, or a newly constructed empty row.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// QuestChatCharaTalk.
    /// </summary>
    public class QuestChatCharaTalkAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<QuestChatCharaTalkDetail> detailList = new List<QuestChatCharaTalkDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static QuestChatCharaTalkAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private QuestChatCharaTalkAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static QuestChatCharaTalkAccessor GetInstance()
        {
            if( instance == null )
            {
                // If this gives null, LoadExtension is skipped and later calls try again.
                instance = AssetBundleManager.CreateResource<QuestChatCharaTalkAccessor>( "table", "Assets/Bundle/Table/ms_quest_chat_chara_talk.asset" );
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
            // The reference is cleared only after UnloadExtension.
            instance = null;
        }

        /// <summary>
        /// 取得.
        /// </summary>
        /// <param name="_chara_id">カラムの値.</param>
        /// <param name="_talk_id">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public QuestChatCharaTalkDetail Find( CharaId _chara_id, uint _talk_id )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                QuestChatCharaTalkDetail wk_detail = detailList[ii];
                // chara_id is compared as a CharaId value and talk_id as a uint, so a row with the
                // right talk_id under a different chara_id is not returned.
                if( wk_detail.chara_id == _chara_id &&
                    wk_detail.talk_id == _talk_id )
                {
                    return wk_detail;
                }
            }

            // A miss returns a fresh empty row, not null.
            return new QuestChatCharaTalkDetail();
        }
    }
}
