/*
 * Keeps the item table in a shared instance that is loaded on first use, with a single lookup by
 * item_id. GetInstance creates the instance through AssetBundleManager and runs LoadExtension
 * once. Unload runs UnloadExtension and drops the reference so the table can be loaded again. Find
 * returns the first row with the given id, or a newly constructed empty row.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// Item.
    /// </summary>
    public class ItemAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<ItemDetail> detailList = new List<ItemDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static ItemAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private ItemAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static ItemAccessor GetInstance()
        {
            if( instance == null )
            {
                // The returned value is cached only through this assignment, so a null result
                // means the next call tries again.
                instance = AssetBundleManager.CreateResource<ItemAccessor>( "table", "Assets/Bundle/Table/ms_item.asset" );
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
            // The next GetInstance loads a new instance from the asset.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_item_id">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public ItemDetail Find( uint _item_id )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                ItemDetail wk_detail = detailList[ii];
                // The scan is linear and the first row with the id wins; later rows with the same
                // id are never returned.
                if( wk_detail.item_id == _item_id )
                {
                    return wk_detail;
                }
            }
            // A miss yields a new empty row, not null.
            return new ItemDetail();
        }
    }
}
