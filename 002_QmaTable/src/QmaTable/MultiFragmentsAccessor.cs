/*
 * Keeps multi fragment rows in a shared instance that is loaded on first use, and looks them up by
 * the pair rarity and fragments_id. GetInstance creates the instance through AssetBundleManager
 * and runs LoadExtension once. Unload runs UnloadExtension and clears the instance so it can be
 * reloaded. Find returns the first row matching both keys, or a newly constructed empty row.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// MultiFragments.
    /// </summary>
    public class MultiFragmentsAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<MultiFragmentsDetail> detailList = new List<MultiFragmentsDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static MultiFragmentsAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private MultiFragmentsAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static MultiFragmentsAccessor GetInstance()
        {
            if( instance == null )
            {
                // A null result leaves instance null, so creation is retried on the next call.
                instance = AssetBundleManager.CreateResource<MultiFragmentsAccessor>( "table", "Assets/Bundle/Table/ms_multi_fragments.asset" );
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
            // The next GetInstance after this builds a new instance.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_rarity">カラムの値.</param>
        /// <param name="_fragments_id">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public MultiFragmentsDetail Find( Rarity _rarity, uint _fragments_id )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                MultiFragmentsDetail wk_detail = detailList[ii];
                // rarity is compared as a Rarity enum value and fragments_id as a uint, and both
                // must be equal for a row to match.
                if( wk_detail.rarity == _rarity &&
                    wk_detail.fragments_id == _fragments_id )
                {
                    return wk_detail;
                }
            }
            // A miss returns a new empty row, not null.
            return new MultiFragmentsDetail();
        }
    }
}
