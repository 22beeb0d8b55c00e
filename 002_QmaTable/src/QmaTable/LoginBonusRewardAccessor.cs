/*
 * Keeps login bonus reward rows, keyed by reward_id, step and no, in a shared instance that is
 * loaded on first use. GetInstance creates the instance and runs LoadExtension once; Unload runs
 * UnloadExtension and clears it. The three-key Find returns one row or a newly constructed empty
 * row. FindLoginBonusToRewardId returns all rows for a reward_id in a new list.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// LoginBonusReward.
    /// </summary>
    public class LoginBonusRewardAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<LoginBonusRewardDetail> detailList = new List<LoginBonusRewardDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static LoginBonusRewardAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private LoginBonusRewardAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static LoginBonusRewardAccessor GetInstance()
        {
            if( instance == null )
            {
                // If this gives null, LoadExtension is skipped and the next call tries again.
                instance = AssetBundleManager.CreateResource<LoginBonusRewardAccessor>( "table", "Assets/Bundle/Table/ms_login_bonus_reward.asset" );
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
            // After this line, the next GetInstance reloads the table.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_reward_id">カラムの値.</param>
        /// <param name="_step">カラムの値.</param>
        /// <param name="_no">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public LoginBonusRewardDetail Find( uint _reward_id, uint _step, uint _no )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                LoginBonusRewardDetail wk_detail = detailList[ii];
                // reward_id, step and no must all match; the first such row in table order is
                // returned.
                if( wk_detail.reward_id == _reward_id &&
                    wk_detail.step == _step &&
                    wk_detail.no == _no )
                {
                    return wk_detail;
                }
            }
            return new LoginBonusRewardDetail();
        }

        /// <summary>
        /// 指定のログインボーナスの報酬一覧を取得.
        /// </summary>
        /// <param name="_reward_id">報酬ID.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public List<LoginBonusRewardDetail> FindLoginBonusToRewardId( uint _reward_id )
        {
            // The list is new on each call and keeps table order; rows are not sorted by step or
            // no, so callers get them in the order the table stores them.
            List<LoginBonusRewardDetail> resultList = new List<LoginBonusRewardDetail>();
            
            for ( int ii = 0; ii < detailList.Count; ii++ )
            {
                LoginBonusRewardDetail wk_detail = detailList[ii];
                // Every step and every no under the id is kept; an unknown id gives an empty list.
                if ( wk_detail.reward_id == _reward_id )
                {
                    resultList.Add( wk_detail );
                }
            }
            
            return resultList;
        }
    }
}
