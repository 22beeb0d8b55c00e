/*
 * Keeps weapon slot rows, keyed by fragments_id and no, in a shared instance that is loaded on
 * first use. GetInstance creates the instance and runs LoadExtension once; Unload runs
 * UnloadExtension and clears it. Find returns the first row matching both keys, or a newly
 * constructed empty row. GetSkillList returns every slot row for one fragment as a new list in
 * table order.
 */
using System.Collections.Generic;
using UnityEngine;
using QmaEnums;
using QmaTableTypes;

namespace QmaTable
{
    /// <summary>
    /// FragmentsWeaponSlot.
    /// </summary>
    public class FragmentsWeaponSlotAccessor : AccessorBase
    {
        /// <summary>
        /// アセット情報.
        /// </summary>
        [SerializeField]
        protected List<FragmentsWeaponSlotDetail> detailList = new List<FragmentsWeaponSlotDetail>();

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static FragmentsWeaponSlotAccessor instance = null;

        /// <summary>
        /// constructor.
        /// </summary>
        private FragmentsWeaponSlotAccessor()
        {
        }

        /// <summary>
        /// インスタンス取得.
        /// </summary>
        /// <returns>インスタンス</returns>
        public static FragmentsWeaponSlotAccessor GetInstance()
        {
            if( instance == null )
            {
                // When this returns null, nothing is cached and LoadExtension is skipped.
                instance = AssetBundleManager.CreateResource<FragmentsWeaponSlotAccessor>( "table", "Assets/Bundle/Table/ms_fragments_weapon_slot.asset" );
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
        /// <param name="_fragments_id">カラムの値.</param>
        /// <param name="_no">カラムの値.</param>
        /// <returns>指定カラムの一致する行.見つからない場合は空を返します.</returns>
        public FragmentsWeaponSlotDetail Find( uint _fragments_id, uint _no )
        {
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsWeaponSlotDetail wk_detail = detailList[ii];
                // The first match on the pair wins, and a repeated pair further down is never
                // reached.
                if( wk_detail.fragments_id == _fragments_id &&
                    wk_detail.no == _no )
                {
                    return wk_detail;
                }
            }
            return new FragmentsWeaponSlotDetail();
        }

        /// <summary>
        /// フラグメンツが持つスキルのリストを取得.
        /// </summary>
        /// <param name="_fragments_id">フラグメンツID.</param>
        /// <returns>指定フラグメンツが持つスキルのリスト.</returns>
        public List<FragmentsWeaponSlotDetail> GetSkillList( uint _fragments_id )
        {
            // Whole slot rows are returned rather than skill ids, one per matching row; for
            // example, a fragment with slots no 1 and no 2 gives a list of two.
            List<FragmentsWeaponSlotDetail> skillList = new List<FragmentsWeaponSlotDetail>();
            for( int ii = 0; ii < detailList.Count; ++ii )
            {
                FragmentsWeaponSlotDetail wk_detail = detailList[ii];
                // Rows of other fragments are skipped, so an unknown id gives an empty list rather
                // than null.
                if( wk_detail.fragments_id != _fragments_id )
                {
                    continue;
                }
                skillList.Add( wk_detail );
            }
            return skillList;
        }
    }
}
