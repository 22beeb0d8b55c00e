/*
 * Serves skill table rows keyed by skill id from one shared instance that is loaded lazily.
 * GetInstance loads the table asset from the "table" bundle and runs LoadExtension, and Unload
 * runs UnloadExtension and clears the reference so the next GetInstance reloads it. The single-key
 * Find does the lookup, and the two-argument overload passes through to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// スキルテーブルアクセッサ.
    /// </summary>
    public class SkillAccessor : AccessorBase
    {

        /// <summary>
        /// Populated from the serialized table asset; lookups scan it front to back, so each lookup
        /// costs time in proportion to the row count.
        /// </summary>
        [SerializeField]
        protected List<QmaTableTypes.SkillDetail> detailList = new List<QmaTableTypes.SkillDetail>();


        private static SkillAccessor instance = null;

        private SkillAccessor()
        {
        }

        public static SkillAccessor GetInstance()
        {
            if (instance == null)
            {
                // Leaves instance null when creation fails, so LoadExtension runs only on a loaded
                // instance and the next call retries.
                instance = AssetBundleManager.CreateResource<SkillAccessor>("table", "Assets/Bundle/Table/ms_skill.asset");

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
        /// <param name="_skill_id">Skill identifier.</param>
        public QmaTableTypes.SkillDetail Find(uint _skill_id)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];
                // The first matching row in list order is returned, which decides the result when
                // ids repeat.
                if (detail.skill_id == _skill_id)
                {
                    return detail;
                }
            }
            // A miss returns a newly created default detail, not null.
            return new QmaTableTypes.SkillDetail();
        }

        public QmaTableTypes.SkillDetail Find( uint skillId , uint skillLevel )
        {
            // Returns exactly what Find(skillId) returns for the same id.
            var skillDetail = this.Find(skillId);
            return skillDetail;
        }
        public List<QmaTableTypes.SkillDetail> FindBySortId(uint sortId)
        {
            List<QmaTableTypes.SkillDetail> details = new List<QmaTableTypes.SkillDetail>();
           
            return details;
        }
    }
}
