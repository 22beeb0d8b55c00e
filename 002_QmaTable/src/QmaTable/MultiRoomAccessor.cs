/*
 * Keeps multi room rows, each with rarity, level and emblem, in a shared instance that is loaded
 * on first use. GetInstance creates the instance and runs LoadExtension once; Unload runs
 * UnloadExtension and clears it. Find matches all three keys and returns the first such row, or a
 * newly constructed empty row. FindRecommendPower matches only rarity and level, and returns the
 * recommend_power of the first such row, or 0.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// MultiRoom.
    /// </summary>
    public class MultiRoomAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<MultiRoomDetail> detailList = new List<MultiRoomDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static MultiRoomAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private MultiRoomAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static MultiRoomAccessor GetInstance()
        {
            if( instance == null )
            {
                // A null result is not cached, so the next call retries.
                instance = AssetBundleManager.CreateResource<MultiRoomAccessor>( "table", "Assets/Bundle/Table/ms_multi_room.asset" );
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
        /// <param name="_rarity">カラムの値.</param>
        /// <param name="_level">カラムの値.</param>
        /// <param name="_emblem">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public MultiRoomDetail Find( Rarity _rarity, uint _level, Emblem _emblem )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                MultiRoomDetail wk_detail = detailList[ii];
                // All three keys must match, and the first row in table order wins.
                if( wk_detail.rarity == _rarity &&
                    wk_detail.level == _level &&
                    wk_detail.emblem == _emblem )
                {
                    return wk_detail;
                }
            }
            return new MultiRoomDetail();
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_rarity">カラムの値.</param>
        /// <param name="_level">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public uint FindRecommendPower( Rarity _rarity, uint _level )
        {
            // 0 is the not-found result, so a row whose recommend_power is itself 0 looks the same
            // as a miss.
            uint recomendPower = 0;
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                MultiRoomDetail wk_detail = detailList[ii];
                // Emblem is not checked, so the first row for the rarity and level supplies the
                // value, whatever its emblem.
                if( wk_detail.rarity != _rarity )
                {
                    continue;
                }
                if( wk_detail.level != _level )
                {
                    continue;
                }

                recomendPower = wk_detail.recommend_power;
                // The scan stops at the first match, so later rows with the same rarity and level
                // are ignored.
                break;
            }
            return recomendPower;
        }
    }
}
