/*
 * Keeps limit-break rows in a shared instance that is loaded on first use, and looks them up by
 * the pair rarity and limit_break_num. GetInstance creates the instance through AssetBundleManager
 * and runs LoadExtension once. Unload runs UnloadExtension and clears the instance, so the next
 * call reloads it. Find scans the rows in table order for the first one matching both columns.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// FragmentsLimitBreak.
    /// </summary>
    public class FragmentsLimitBreakAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<FragmentsLimitBreakDetail> detailList = new List<FragmentsLimitBreakDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static FragmentsLimitBreakAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private FragmentsLimitBreakAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static FragmentsLimitBreakAccessor GetInstance()
        {
            if( instance == null )
            {
                // A null result leaves the cache empty, so the next call tries the load again.
                instance = AssetBundleManager.CreateResource<FragmentsLimitBreakAccessor>( "table", "Assets/Bundle/Table/ms_fragments_limit_break.asset" );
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
            // After this line the next GetInstance builds a new instance from the asset.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_rarity">カラムの値.</param>
        /// <param name="_limit_break_num">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public FragmentsLimitBreakDetail Find( uint _rarity, uint _limit_break_num )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsLimitBreakDetail wk_detail = detailList[ii];
                // Both columns must match; for example, asking for rarity 3 with limit_break_num 2
                // skips a row with rarity 3 and limit_break_num 1.
                if( wk_detail.rarity == _rarity &&
                    wk_detail.limit_break_num == _limit_break_num )
                {
                    return wk_detail;
                }
            }
            // A miss gives a newly constructed row, never null, so a null check cannot tell a miss
            // from a real row.
            return new FragmentsLimitBreakDetail();
        }
    }
}
