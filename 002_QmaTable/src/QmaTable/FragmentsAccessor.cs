/*
 * Keeps one table's rows in a shared instance that is created on first use, and answers lookups by
 * scanning the rows in order. GetInstance creates the instance through AssetBundleManager and runs
 * LoadExtension on it once. Unload runs UnloadExtension and then drops the reference, so the next
 * GetInstance builds it again. Rows can be looked up by fragments_id, by scenario_id or by
 * position, and a miss returns a newly constructed FragmentsDetail instead of null. GetSkillList
 * is built on Find, so it follows the same first-match rule.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// Fragments.
    /// </summary>
    public class FragmentsAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<FragmentsDetail> detailList = new List<FragmentsDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static FragmentsAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private FragmentsAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static FragmentsAccessor GetInstance()
        {
            // When CreateResource returns null, instance stays null and each later call tries to
            // create it again.
            if( instance == null )
            {
                instance = AssetBundleManager.CreateResource<FragmentsAccessor>( "table", "Assets/Bundle/Table/ms_fragments.asset" );
                // LoadExtension runs only on an instance that was just created, never on later
                // calls that reuse the cached one.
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
            // The reference is cleared even when it was already null, so a second Unload in a row
            // only skips UnloadExtension.
            instance = null;
        }

        /// <summary>
        /// 取得.
        /// </summary>
        /// <param name="_fragments_id">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public FragmentsDetail Find( uint _fragments_id )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsDetail wk_detail = detailList[ii];
                // The first match wins; if two rows share a fragments_id, the later one is never
                // returned.
                if( wk_detail.fragments_id == _fragments_id )
                {
                    return wk_detail;
                }
            }
            return new FragmentsDetail();
        }

        /// <summary>
        /// 取得.
        /// </summary>
        /// <param name="_scenarioId">シナリオID.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public FragmentsDetail FindFromScenarioId( uint _scenarioId )
        {
            // This is the same first-match scan as Find, keyed on scenario_id instead.
            // resultDetail starts as the empty row, so it is what a miss returns.
            FragmentsDetail resultDetail = new FragmentsDetail();
            
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsDetail wk_detail = detailList[ii];
                if ( wk_detail.scenario_id == _scenarioId )
                {
                    resultDetail = wk_detail;
                    return resultDetail;
                }
            }
            
            return resultDetail;
        }

        /// <summary>
        /// 先頭のフラグメンツを取得.
        /// </summary>
        /// <returns>フラグメンツ.見つからなければ空を返す.</returns>
        public FragmentsDetail GetFragmentsStartOnMaster()
        {
            // The row at position 0 counts as the start, whatever its id. An empty table gives the
            // empty row instead.
            if( 0 < detailList.Count )
            {
                return detailList[0];
            }
            else
            {
                return new FragmentsDetail();
            }
        }
        
        /// <summary>
        /// フラグメンツが持つスキルのリストを取得.
        /// </summary>
        /// <param name="_fragments_id">フラグメンツID.</param>
        /// <returns>指定フラグメンツが持つスキルのリスト.</returns>
        public List<uint> GetSkillList( uint _fragments_id )
        {
            List<uint> skillList = new List<uint>();
            FragmentsDetail wk_detail = Find( _fragments_id );
            // Find yields at most one row, so the list holds zero or one id; for example, a row
            // with skill_id 7 gives [7], and a row with skill_id 0 gives an empty list.
            if( wk_detail.skill_id != 0 ){
                skillList.Add( wk_detail.skill_id );
            }
            return skillList;
        }
    }
}
