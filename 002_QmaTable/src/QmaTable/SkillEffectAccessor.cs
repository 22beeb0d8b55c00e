/*
 * Looks up skill effect rows by the combination of condition type and effect type, from a lazily
 * loaded shared table instance. GetInstance loads the asset from the "table" bundle and runs
 * LoadExtension on it, Unload runs UnloadExtension and clears the reference, and Find scans the
 * serialized list for the first row matching both enums.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// スキル効果テーブルアクセッサ.
    /// </summary>
    public class SkillEffectAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.SkillEffectDetail> detailList = new List<QmaTableTypes.SkillEffectDetail>();

        private static SkillEffectAccessor instance = null;

        private SkillEffectAccessor()
        {
        }

        public static SkillEffectAccessor GetInstance()
        {
            if (instance == null)
            {
                // A failed load keeps instance null, skips LoadExtension, and lets the next call
                // try again.
                instance = AssetBundleManager.CreateResource<SkillEffectAccessor>("table", "Assets/Bundle/Table/ms_skill_effect.asset");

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

        public QmaTableTypes.SkillEffectDetail Find(QmaEnums.SkillConditionType _condition_type, QmaEnums.SkillEffectType _effect_type)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // Both enums must match on one row; a row matching only the condition type is
                // passed over.
                if (detail.condition_type == _condition_type &&
                    detail.effect_type == _effect_type)
                {
                    return detail;
                }
            }
            // With no match, a freshly constructed default detail is returned instead of null.
            return new QmaTableTypes.SkillEffectDetail();
        }
    }
}
