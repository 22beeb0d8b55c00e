/*
 * Keeps purchase rows in a shared instance that is loaded on first use, and looks them up by
 * purchase_id. GetInstance creates the instance through AssetBundleManager and runs LoadExtension
 * on it once. Unload runs UnloadExtension and clears the instance, so a later GetInstance reloads
 * the asset. Find returns the first row with the id, or a newly constructed empty row.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// Purchases.
    /// </summary>
    public class PurchasesAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<PurchasesDetail> detailList = new List<PurchasesDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static PurchasesAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private PurchasesAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static PurchasesAccessor GetInstance()
        {
            if( instance == null )
            {
                // A null result leaves instance null, so each later call retries creation.
                instance = AssetBundleManager.CreateResource<PurchasesAccessor>( "table", "Assets/Bundle/Table/ms_purchases.asset" );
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
            // The reference is dropped after UnloadExtension has run on it.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_purchase_id">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public PurchasesDetail Find( uint _purchase_id )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                PurchasesDetail wk_detail = detailList[ii];
                // The first row with the purchase_id wins; duplicates further down are never
                // returned.
                if( wk_detail.purchase_id == _purchase_id )
                {
                    return wk_detail;
                }
            }
            // A miss returns a fresh empty row rather than null.
            return new PurchasesDetail();
        }
    }
}
