/*
 * Serves special skill effect rows, which are keyed by effect id plus a sequence number, from a
 * shared lazily loaded table instance. GetInstance loads the asset from the "table" bundle and
 * runs LoadExtension, and Unload runs UnloadExtension and clears the reference. Find fetches one
 * row by both keys, and GetFromSpEffectIdOrderBySeq collects every row of one effect id and sorts
 * them by seq.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// スペシャルスキル効果テーブルアクセッサ.
    /// </summary>
    public class SpSkillEffectAccessor : AccessorBase
    {

        [SerializeField]
        protected List<QmaTableTypes.SpSkillEffectDetail> detailList = new List<QmaTableTypes.SpSkillEffectDetail>();


        private static SpSkillEffectAccessor instance = null;

        private SpSkillEffectAccessor()
        {
        }

        public static SpSkillEffectAccessor GetInstance()
        {
            if (instance == null)
            {
                // On a null result the instance stays null and is retried on the next call.
                instance = AssetBundleManager.CreateResource<SpSkillEffectAccessor>("table", "Assets/Bundle/Table/ms_sp_skill_effect.asset");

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
        /// <param name="_sp_effect_id">Sp effect identifier.</param>
        public QmaTableTypes.SpSkillEffectDetail Find(uint _sp_effect_id, uint _seq)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];
                // Both the effect id and seq must match on one row; a miss returns a new default
                // detail.
                if (detail.sp_effect_id == _sp_effect_id && detail.seq == _seq)
                {
                    return detail;
                }
            }
            return new QmaTableTypes.SpSkillEffectDetail();
        }

        public List<QmaTableTypes.SpSkillEffectDetail> GetFromSpEffectIdOrderBySeq(uint sp_effect_id)
        {
            // A new list on each call, so sorting it leaves detailList in its stored order; no
            // matching rows gives an empty list.
            var details = new List<QmaTableTypes.SpSkillEffectDetail>();
            for (int i = 0; i < detailList.Count; ++i)
            {
                if (detailList[i].sp_effect_id == sp_effect_id)
                {
                    details.Add(detailList[i]);
                }
            }
            // Sorts ascending by seq: rows stored with seq 3, 1, 2 come back as 1, 2, 3. List.Sort
            // is not stable, so rows with equal seq may come back in any order.
            details.Sort((QmaTableTypes.SpSkillEffectDetail a, QmaTableTypes.SpSkillEffectDetail b) =>
            {
                // Compares with > and < instead of subtracting, so no difference can wrap or
                // overflow.
                if (a.seq > b.seq)
                {
                    return 1;
                }
                else if (a.seq < b.seq)
                {
                    return -1;
                }
                return 0;
            }
            );
            return details;
        }
    }
}
