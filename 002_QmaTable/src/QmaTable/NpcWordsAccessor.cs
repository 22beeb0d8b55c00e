/*
 * Keeps NPC lines, keyed by area and timing, in a shared instance that is loaded on first use;
 * several rows may share one key pair. The uint Find returns the first such row. The enum Find
 * checks its arguments and passes them to FindRaw, which gathers every matching row and returns
 * the str of one chosen at random, or an empty string when there is none. GetInstance creates the
 * instance and runs LoadExtension once, and Unload runs UnloadExtension and clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// NpcWords.
    /// </summary>
    public class NpcWordsAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<NpcWordsDetail> detailList = new List<NpcWordsDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static NpcWordsAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private NpcWordsAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static NpcWordsAccessor GetInstance()
        {
            if( instance == null )
            {
                // If this gives null, LoadExtension is skipped and the next call tries again.
                instance = AssetBundleManager.CreateResource<NpcWordsAccessor>( "table", "Assets/Bundle/Table/ms_npc_words.asset" );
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
        /// <param name="_area">カラムの値.</param>
        /// <param name="_timing">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public NpcWordsDetail Find( uint _area, uint _timing )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                NpcWordsDetail wk_detail = detailList[ii];
                // This overload always returns the first matching row in table order, unlike the
                // enum overload, which chooses among all matches.
                if( wk_detail.area == _area &&
                    wk_detail.timing == _timing )
                {
                    return wk_detail;
                }
            }
            return new NpcWordsDetail();
        }

        /// <summary>
        /// Find.
        /// </summary>
        /// <param name="_area">NPCの配置位置.</param>
        /// <param name="_timing">NPCのセリフの種類.</param>
        /// <returns>セリフ.</returns>
        public string Find( NpcArea _area, NpcTiming _timing )
        {
            // Undefined enum values cast from ints, and the None area, are rejected before
            // lookup and give an empty string.
            if( !System.Enum.IsDefined( typeof(NpcTiming), _timing ) || !System.Enum.IsDefined( typeof(NpcArea), _area ) || _area == NpcArea.None )
            {
                // This is the same empty string that FindRaw returns on no match, so callers see
                // one not-found value.
                return string.Empty;
            }
            // The enums are cast to uint so they can be compared with the uint area and timing
            // columns.
            return FindRaw( (uint)_area, (uint)_timing );
        }

        /// <summary>
        /// 取得.
        /// </summary>
        /// <param name="_area">配置.</param>
        /// <param name="_timing">セリフ.</param>
        /// <returns>指定カラムの一致する行のセリフのうちどれか.見つからない場合は空を返します.</returns>
        private string FindRaw( uint _area, uint _timing )
        {
            List<NpcWordsDetail> wk_list = new List<NpcWordsDetail>();
            // All rows for the pair are collected first, so each one has an equal chance of being
            // chosen.
            foreach( NpcWordsDetail wk_detail in detailList )
            {
                if( wk_detail.area == _area && wk_detail.timing == _timing )
                {
                    wk_list.Add( wk_detail );
                }
            }
            // Without this check, an empty list would make the random range below empty.
            if( wk_list.Count == 0 )
            {
                return string.Empty;
            }
            // Unity's integer Random.Range excludes its upper bound, so with 3 matches wk_idx is
            // 0, 1 or 2.
            int wk_idx = Random.Range( 0, wk_list.Count );
            return wk_list[wk_idx].str;
        }
    }
}
