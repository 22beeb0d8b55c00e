/*
 * Keeps album reward rows in a shared instance that is loaded on first use; each row carries
 * fragments_id, level and no. GetInstance creates the instance through AssetBundleManager and runs
 * LoadExtension once, and Unload runs UnloadExtension and clears it. The three-key Find returns
 * the first row matching every key, or a newly constructed empty row. The one-key Find returns
 * every row for a fragment, in table order.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// FragmentsAlbumReward.
    /// </summary>
    public class FragmentsAlbumRewardAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<FragmentsAlbumRewardDetail> detailList = new List<FragmentsAlbumRewardDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static FragmentsAlbumRewardAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private FragmentsAlbumRewardAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static FragmentsAlbumRewardAccessor GetInstance()
        {
            if( instance == null )
            {
                // A null result is not cached and LoadExtension is skipped, so the next call
                // retries the load.
                instance = AssetBundleManager.CreateResource<FragmentsAlbumRewardAccessor>( "table", "Assets/Bundle/Table/ms_fragments_album_reward.asset" );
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
            // Dropping the reference makes the next GetInstance load the asset again.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_fragments_id">カラムの値.</param>
        /// <param name="_level">カラムの値.</param>
        /// <param name="_no">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public FragmentsAlbumRewardDetail Find( uint _fragments_id, uint _level, uint _no )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsAlbumRewardDetail wk_detail = detailList[ii];
                // All three columns must match, so a row that only shares the fragments_id is
                // passed over.
                if( wk_detail.fragments_id == _fragments_id &&
                    wk_detail.level == _level &&
                    wk_detail.no == _no )
                {
                    return wk_detail;
                }
            }
            return new FragmentsAlbumRewardDetail();
        }

        /// <summary>
        /// フラグメンツIDから報酬一覧を取得.
        /// </summary>
        /// <param name="_fragmentsId">フラグメンツID.</param>
        /// <returns>リスト.</returns>
        public List<FragmentsAlbumRewardDetail> Find( uint _fragmentsId )
        {
            // The list itself is new on each call and comes back empty, not null, when nothing
            // matches.
            List<FragmentsAlbumRewardDetail> resultList = new List<FragmentsAlbumRewardDetail>();

            for ( int ii = 0; ii < detailList.Count; ii++ )
            {
                FragmentsAlbumRewardDetail wk_detail = detailList[ii];
                // Matching rows keep their table order; for example, rows with fragments_id 5, 2,
                // 5 and an argument of 5 yield the first and the third.
                if ( wk_detail.fragments_id != _fragmentsId )
                {
                    continue;
                }

                resultList.Add( wk_detail );
            }

            return resultList;
        }
    }
}
