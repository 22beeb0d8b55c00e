/*
 * Keeps level bonus rows, each with lv_bonus_id, level, category and bonus, in a shared instance
 * that is loaded on first use, and offers several scans that filter on different sets of keys. The
 * four-key and three-key Find and the two-key GetLevelBonus return the first matching row, or a
 * newly constructed empty row. GetLevelBonusList and FindLvBonusList gather every match into a new
 * list, and GetLevelBonusList also sorts it by level. GetInstance loads the asset and runs
 * LoadExtension once; Unload runs UnloadExtension and clears the instance so that the next call
 * reloads it.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// FragmentsBonus.
    /// </summary>
    public class FragmentsBonusAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<FragmentsBonusDetail> detailList = new List<FragmentsBonusDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static FragmentsBonusAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private FragmentsBonusAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static FragmentsBonusAccessor GetInstance()
        {
            if( instance == null )
            {
                // If CreateResource gives null, instance stays null and each later GetInstance
                // tries again.
                instance = AssetBundleManager.CreateResource<FragmentsBonusAccessor>( "table", "Assets/Bundle/Table/ms_fragments_bonus.asset" );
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
            // The reference is cleared after UnloadExtension, so the teardown still runs against
            // the live instance.
            instance = null;
        }

        /// <summary>
        /// 取得;.
        /// </summary>
        /// <param name="_lv_bonus_id">LvBonusID.</param>
        /// <param name="_level">Level.</param>
        /// <param name="_category">カテゴリ.</param>
        /// <param name="_bonus">ボーナス.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public FragmentsBonusDetail Find( uint _lv_bonus_id, uint _level, LevelBonusType _category, uint _bonus )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsBonusDetail wk_detail = detailList[ii];
                // All four columns, including the bonus value, must match exactly, and the first
                // such row in table order is returned.
                if( wk_detail.lv_bonus_id == _lv_bonus_id &&
                    wk_detail.level == _level &&
                    wk_detail.category == _category &&
                    wk_detail.bonus == _bonus )
                {
                    return wk_detail;
                }
            }
            return new FragmentsBonusDetail();
        }

        /// <summary>
        /// 指定のレベルのボーナスを取得.
        /// lvBonusIdとレベルボーナス対象種別は必ず一致することを前提とする.
        /// </summary>
        /// <param name="_lv_bonus_id">LvBonusID.</param>
        /// <param name="_level">Level.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public FragmentsBonusDetail GetLevelBonus( uint _lv_bonus_id, uint _level )
        {
            FragmentsBonusDetail resultDetail = new FragmentsBonusDetail();
            
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsBonusDetail wk_detail = detailList[ii];
                // Category is not checked here, so when one level has rows for several categories,
                // the first row in table order is the one returned.
                if (wk_detail.lv_bonus_id == _lv_bonus_id && wk_detail.level == _level )
                {
                    resultDetail = wk_detail;
                    return resultDetail;
                }
            }
            
            return resultDetail;
        }
        
        /// <summary>
        /// 指定のボーナスIDの全てのレベルボーナスを取得.
        /// 各レベルにおいてlvBonusIdとレベルボーナス対象種別の組み合わせは一意であることを前提とする.
        /// </summary>
        /// <param name="_lv_bonus_id">LvBonusID.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public List<FragmentsBonusDetail> GetLevelBonusList( uint _lv_bonus_id )
        {
            List<FragmentsBonusDetail> wkFragmentsBonusList = new List<FragmentsBonusDetail>();
            
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsBonusDetail wk_detail = detailList[ii];
                // Every level and category for the id is collected before sorting.
                if ( wk_detail.lv_bonus_id == _lv_bonus_id )
                {
                    wkFragmentsBonusList.Add(wk_detail);
                }
            }
            
            // レベル順にソートして返す.
            wkFragmentsBonusList.Sort((FragmentsBonusDetail a, FragmentsBonusDetail b) => {
                // The order is ascending by level, so levels 3, 1, 2 come out as 1, 2, 3.
                // List.Sort is not stable, so rows that share a level may come out in any relative
                // order.
                if (a.level == b.level) {
                    return 0;
                } else if (a.level > b.level) {
                    return 1;
                } else {
                    return -1;
                }
            });

            return wkFragmentsBonusList;
        }
        
        
        
        /// <summary>
        /// 指定のボーナス種別にあったボーナスを取得.
        /// </summary>
        /// <param name="_lv_bonus_id">LvBonusID.</param>
        /// <param name="_level">Level.</param>
        /// <param name="_category">カテゴリ.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public FragmentsBonusDetail Find( uint _lv_bonus_id, uint _level, LevelBonusType _category )
        {
            FragmentsBonusDetail resultDetail = new FragmentsBonusDetail();
            
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsBonusDetail wk_detail = detailList[ii];
                // This is like GetLevelBonus but also fixes the category, while the bonus column
                // can be anything. The first row in table order wins.
                if( wk_detail.lv_bonus_id == _lv_bonus_id &&
                    wk_detail.level == _level &&
                    wk_detail.category == _category )
                {
                    resultDetail = wk_detail;
                    return resultDetail;
                }
            }
            
            return resultDetail;
        }



        /// <summary>
        /// 指定のボーナスIDのレベルボーナスを取得.
        /// </summary>
        /// <param name="_lv_bonus_id">LvBonusID.</param>
        /// <param name="_level">Level.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public List<FragmentsBonusDetail> FindLvBonusList( uint _lv_bonus_id, uint _level )
        {
            List<FragmentsBonusDetail> wkFragmentsBonusList = new List<FragmentsBonusDetail>();
            
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsBonusDetail wk_detail = detailList[ii];
                // Unlike GetLevelBonus, this keeps the row for every category at the level, in
                // table order and unsorted; the list is empty when nothing matches.
                if (wk_detail.lv_bonus_id == _lv_bonus_id && wk_detail.level == _level )
                {
                    wkFragmentsBonusList.Add(wk_detail);
                }
            }
            
            return wkFragmentsBonusList;
        }
        
         
    }
}
