/*
 * Keeps push message rows in a shared instance that is loaded on first use, and looks them up by
 * message_id. GetInstance creates the instance through AssetBundleManager and runs LoadExtension
 * once. Unload runs UnloadExtension and then clears the reference, so the next call reloads it.
 * Find returns the first row with the id, or a newly constructed empty row.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// PushMessage.
    /// </summary>
    public class PushMessageAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<PushMessageDetail> detailList = new List<PushMessageDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static PushMessageAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private PushMessageAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static PushMessageAccessor GetInstance()
        {
            if( instance == null )
            {
                // A null result is not cached, so creation is retried on the next call.
                instance = AssetBundleManager.CreateResource<PushMessageAccessor>( "table", "Assets/Bundle/Table/ms_push_message.asset" );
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
            // After this line, GetInstance builds a new instance on its next call.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_message_id">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public PushMessageDetail Find( uint _message_id )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                PushMessageDetail wk_detail = detailList[ii];
                // The first row with the message_id wins; a repeated id later in the list is
                // ignored.
                if( wk_detail.message_id == _message_id )
                {
                    return wk_detail;
                }
            }
            // A miss gives a new empty row, never null.
            return new PushMessageDetail();
        }
    }
}
