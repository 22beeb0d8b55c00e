/*
 * Keeps multi quiz level rows in a shared instance that is loaded on first use, and looks them up
 * by rarity alone. GetInstance creates the instance through AssetBundleManager and runs
 * LoadExtension once. Unload runs UnloadExtension and clears the instance, so the next call
 * reloads it. Find returns the first row with the given Rarity, or a newly constructed empty row.
 */
using System.Collections.Generic;
using QmaEnums;
using QmaTableTypes;
using UnityEngine;

namespace QmaTable
{
    /// <summary>
    /// MultiQuizLevel.
    /// </summary>
    public class MultiQuizLevelAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<MultiQuizLevelDetail> detailList = new List<MultiQuizLevelDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static MultiQuizLevelAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private MultiQuizLevelAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static MultiQuizLevelAccessor GetInstance()
        {
            if( instance == null )
            {
                // When creation fails with null, nothing is cached and the next call tries again.
                instance = AssetBundleManager.CreateResource<MultiQuizLevelAccessor>( "table", "Assets/Bundle/Table/ms_multi_quiz_level.asset" );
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
            // The reference is cleared after the extension teardown.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_rarity">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public MultiQuizLevelDetail Find( Rarity _rarity )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                MultiQuizLevelDetail wk_detail = detailList[ii];
                // The first row with the rarity wins, so a second row with the same rarity is
                // never returned.
                if( wk_detail.rarity == _rarity )
                {
                    return wk_detail;
                }
            }
            // The not-found result is a fresh empty row, never null.
            return new MultiQuizLevelDetail();
        }
    }
}
