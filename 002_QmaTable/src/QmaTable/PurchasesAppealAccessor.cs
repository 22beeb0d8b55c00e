/*
 * Keeps purchase appeal rows in a shared instance that is loaded on first use, and offers two
 * lookups. Find by purchase_appeal_id returns the first matching row, or a newly constructed empty
 * row. Find by purchase_id and time returns every row for that purchase whose time window contains
 * the given moment. GetInstance creates the instance and runs LoadExtension once; Unload runs
 * UnloadExtension and clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// PurchasesAppeal.
    /// </summary>
    public class PurchasesAppealAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<PurchasesAppealDetail> detailList = new List<PurchasesAppealDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static PurchasesAppealAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private PurchasesAppealAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static PurchasesAppealAccessor GetInstance()
        {
            if( instance == null )
            {
                // When this returns null, nothing is cached and the next call tries again.
                instance = AssetBundleManager.CreateResource<PurchasesAppealAccessor>( "table", "Assets/Bundle/Table/ms_purchases_appeal.asset" );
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
        /// <param name="_purchase_appeal_id">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public PurchasesAppealDetail Find( uint _purchase_appeal_id )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                PurchasesAppealDetail wk_detail = detailList[ii];
                // This matches on the appeal's own id, not on purchase_id, and the first such row
                // wins.
                if( wk_detail.purchase_appeal_id == _purchase_appeal_id )
                {
                    return wk_detail;
                }
            }
            return new PurchasesAppealDetail();
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_purchase_id">カラムの値.</param>
        /// <param name="_time">時刻.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public List<PurchasesAppealDetail> Find( uint _purchase_id, System.DateTime _time )
        {
            // The list is new on each call; it can hold several appeals that are active at once
            // for the same purchase, or none.
            List<PurchasesAppealDetail> resultList = new List<PurchasesAppealDetail>();

            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                PurchasesAppealDetail wk_detail = detailList[ii];
                // Rows for other purchases are skipped before the time test.
                if( wk_detail.purchase_id != _purchase_id )
                {
                    continue;
                }

                // Both ends of the window are inclusive; for example, a row running from 10:00 to
                // 12:00 is kept for a _time of exactly 10:00 or exactly 12:00, and dropped for
                // 12:01.
                if( wk_detail.start_time > _time || wk_detail.end_time < _time )
                {
                    continue;
                }

                resultList.Add( wk_detail );
            }
            return resultList;
        }
    }
}
