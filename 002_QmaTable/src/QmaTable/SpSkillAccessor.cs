/*
 * Serves special skill rows from a shared table instance that is loaded on first use. GetInstance
 * creates it from the "table" bundle and runs LoadExtension, and Unload runs UnloadExtension and
 * clears the reference so the next call reloads. Rows can be found by special skill id or by
 * linked skill id; both lookups are linear scans that return the first match, and the List
 * property exposes all rows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// スペシャルスキルテーブルアクセッサ.
    /// </summary>
    public class SpSkillAccessor : AccessorBase
    {

        /// <summary>
        /// Filled from the serialized table asset; both Find and FindWithSkillId read it in stored
        /// order.
        /// </summary>
        [SerializeField]
        protected List<QmaTableTypes.SpSkillDetail> detailList = new List<QmaTableTypes.SpSkillDetail>();


        private static SpSkillAccessor instance = null;

        private SpSkillAccessor()
        {
        }

        public static SpSkillAccessor GetInstance()
        {
            if (instance == null)
            {
                // If the asset does not load, instance remains null and the next call retries the
                // load.
                instance = AssetBundleManager.CreateResource<SpSkillAccessor>("table", "Assets/Bundle/Table/ms_sp_skill.asset");

                if (instance != null)
                {
                    instance.LoadExtension();
                }
            }

            return instance;
        }

        public static void Unload()
        {
            if (instance != null)
            {
                instance.UnloadExtension();
            }

            instance = null;
        }

        /// <summary>
        /// 検索.
        /// </summary>
        /// <returns>The find.</returns>
        /// <param name="_sp_skill_id">Sp skill identifier.</param>
        public QmaTableTypes.SpSkillDetail Find(uint _sp_skill_id)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];
                // Returns the first row with this id; a miss falls through to a new default
                // detail.
                if (detail.sp_skill_id == _sp_skill_id)
                {
                    return detail;
                }
            }
            return new QmaTableTypes.SpSkillDetail();
        }

        public QmaTableTypes.SpSkillDetail FindWithSkillId(uint _skill_id)
        {
            // Built before the scan and returned only when no row has this skill_id, so a miss
            // gives a default detail rather than null.
            var returnValue = new QmaTableTypes.SpSkillDetail();
            for ( int i = 0; i < this.detailList.Count; ++i )
            {
                var detail = this.detailList[i];
                // Matches on skill_id instead of sp_skill_id; if several rows share a skill_id,
                // the earliest one is returned.
                if ( detail.skill_id == _skill_id )
                {
                    return detail;
                }
            }
            return returnValue;
        }

        public List<QmaTableTypes.SpSkillDetail> List
        {
            get
            {
                // Hands out the backing list itself, so any change a caller makes to it also
                // changes what Find and FindWithSkillId see.
                return this.detailList;
            }
        }
    }
}
