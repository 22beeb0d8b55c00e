/*
 * Keeps the on-screen buff icons for a battle, with one icon per pair of skill condition and
 * effect type stored in _iconInfos. The two start methods gather skills for a fixed set of
 * condition types, filter them through MaskStartActivationSkillList and build icons in
 * CreateStartBuffIcon. UpdateBuffIcon adds icons and refreshes counts from later skill lists. The
 * Remove methods destroy icons and drop their entries. Every frame, Update shows the icon parent
 * only while at least one entry exists.
 */
using System.Collections.Generic;
using QmaEnums;
using Qma;
using UnityEngine;

namespace BuffIcon
{
    public class GameBuffIconManager : MonoBehaviour
    {
        [SerializeField]
        private Transform _parent;

        [SerializeField]
        private TooltipDisplayArea _dispArea;

        [SerializeField]
        private Canvas _canvas;

        /// <summary>
        /// Keyed by condition and effect type, so different skills that share the same pair share
        /// one icon and one count.
        /// </summary>
        private Dictionary<Tuple<SkillConditionType, SkillEffectType>, Info>
            _iconInfos;

        /// <summary>
        /// Bundles an icon with the skill info that created it and the charge entry whose count it
        /// shows.
        /// </summary>
        public class Info
        {
            public Info(GameBuffIcon gbi, BattleSkillInfo bsi)
            {
                icon = gbi;
                skillInfo = bsi;
                // Stays null until a charge entry is found. The type-based removals skip entries
                // whose charge entry is null.
                chargeInfo = null;
            }

            public GameBuffIcon icon { get; set; }

            public BattleSkillInfo skillInfo { get; set; }

            public ChargeSkillList.Info chargeInfo { get; set; }
        }

        void Awake()
        {
            _iconInfos = new Dictionary
                <Tuple<SkillConditionType, SkillEffectType>, Info>();

            // GetComponentsInChildren also returns _parent itself, so it is skipped; only the
            // objects already under it are destroyed, which leaves the container empty for icons
            // created at run time.
            foreach (Transform child in _parent.GetComponentsInChildren<Transform>())
            {
                if (child == _parent) continue;
                Destroy(child.gameObject);
            }
        }

        void Update()
        {
            // The container is hidden whenever no icons are tracked, and it reappears on the first
            // frame after an icon is added.
            _parent.gameObject.SetActive(_iconInfos.Count != 0);
        }

        /// <summary>
        /// スキルが含むスキル効果からバフアイコンを作成(Single用)
        /// </summary>
        public void CreateStartBuffIconSingle
        (BattleMemberStatus[] status, ChargeSkillList chargeSkillList, bool isResume)
        {
            // Collects party-condition skills for each of the five condition types into one list
            // before masking. isResume is passed on to CreateStartBuffIcon.
            var activeSkillTypes = GetActiveSkillConditionTypes();
            var skills = new ActivationSkillList();
            for (int i = 0; i < activeSkillTypes.Length; ++i)
            {
                BattleSkill.MakeActiveSkillListPartyConditionOnly(
                    skills, status, activeSkillTypes[i]);
            }
            var activatedList =
                MaskStartActivationSkillList(skills, chargeSkillList);
            CreateStartBuffIcon(activatedList, chargeSkillList, isResume);
        }
        /// <summary>
        /// スキルが含むスキル効果からバフアイコンを作成(Multi用)
        /// </summary>
        public void CreateStartBuffIconMulti
        (int myIdx, BattleMemberStatus status, ChargeSkillList chargeSkillList)
        {
            // This is the multiplayer version: only the member at myIdx is checked, and isResume
            // is always passed as false.
            var activeSkillTypes = GetActiveSkillConditionTypes();
            var skills = new ActivationSkillList();
            for(int i=0;i< activeSkillTypes.Length; ++i)
            {
                BattleSkill.MakeActiveSkillListMemberConditionOnly(
                    skills, myIdx, status, activeSkillTypes[i]);
            }
            var activatedList =
                MaskStartActivationSkillList(skills, chargeSkillList);
            CreateStartBuffIcon(activatedList, chargeSkillList, false);
        }

        /// <summary>
        /// バフアイコンを生成する前に、アクティベートするスキルをマスキング
        /// </summary>
        /// <returns></returns>
        private ActivationSkillList MaskStartActivationSkillList(
            ActivationSkillList activeSkillList,
            ChargeSkillList chargeSkillList)
        {
            // Both BattleSkill calls run first, so the loop below filters the list as they leave
            // it.
            BattleSkill.SetUnuseDuplicationSkill(activeSkillList);
            BattleSkill.SetNoActivateSkill(activeSkillList, chargeSkillList);

            var activatedList = new ActivationSkillList();
            for (int i = 0; i < activeSkillList.allList.Count; ++i)
            {
                var info = activeSkillList.allList[i];
                var bi = Master.BuffIconAccessor.Find(info.skill_id);
                // Stack-type icons are kept only when the charge list has an entry for the skill's
                // pair with a non-zero count. For example, a stack skill whose charge_cnt is 0 is
                // dropped and gets no icon; other icon types pass through unchanged.
                if (bi.buff_type == BuffIconType.Stack)
                {
                    var key =
                        new Tuple<SkillConditionType, SkillEffectType>(
                            info.condition, info.effect_type);
                    var cInfo = FindChargeSkillInfo(key, chargeSkillList);
                    if (cInfo == null || cInfo.charge_cnt == 0) continue;
                }
                activatedList.Add(info);
            }

            return activatedList;
        }

        /// <summary>
        /// スキル情報からバフアイコンの生成
        /// </summary>
        /// <param name="activeSkillList">生成対象のスキルリスト</param>
        /// <param name="chargeSkillList"></param>
        private void CreateStartBuffIcon(ActivationSkillList activeSkillList,
            ChargeSkillList chargeSkillList, bool isResume)
        {
            for (int i = 0; i < activeSkillList.allList.Count; ++i)
            {
                var info = activeSkillList.allList[i];
                // Only entries whose activation type is Activation produce icons. A buff-icon
                // master entry with skill_id 0 means the skill has no icon and is skipped.
                if (info.activationType != SkillActivationType.Activation)
                    continue;
                if (Master.BuffIconAccessor.Find(info.skill_id).skill_id == 0)
                    continue;

                var skillKey =
                    new Tuple<SkillConditionType, SkillEffectType>(info.condition, info.effect_type);
                var chargeInfo = FindChargeSkillInfo(skillKey, chargeSkillList);

                Info iconInfo = null;
                if (_iconInfos.ContainsKey(skillKey))
                {
                    // If the pair already has an icon, the artwork switches to this skill when its
                    // effect is greater than effect1 of the stored skill info. This loop never
                    // replaces the stored info, so each comparison is against the skill that
                    // created the entry. For example, stored effect1 = 3 and info.effect = 5 gives
                    // the image of the effect-5 skill.
                    iconInfo = _iconInfos[skillKey];

                    //「○回攻撃受けた後」系は最大値のイラストを利用する
                    if (iconInfo.skillInfo.detail.effect1 < info.effect)
                    {
                        iconInfo.icon.SetParameterFromSkillId(info.skill_id);
                    }
                }
                else
                {
                    // New icons start with a count of 0, which hides the number until a charge
                    // entry supplies one.
                    var icon = GameBuffIcon.Create(_parent, info.skill_id, 0, _dispArea, _canvas);
                    _iconInfos.Add(skillKey, new Info(icon, info));
                    iconInfo = _iconInfos[skillKey];
                }

                // The charge entry is stored as well as shown, because RemoveWrongClear and
                // RemoveDecrement later filter icons by its type and count.
                if (chargeInfo != null)
                {
                    iconInfo.chargeInfo = chargeInfo;
                    iconInfo.icon.number = chargeInfo.charge_cnt;
                }
            }
        }

        /// <summary>
        /// アクティブになったスキルに含まれていると表示するバフアイコンのスキル効果
        /// </summary>
        /// <returns></returns>
        private SkillConditionType[] GetActiveSkillConditionTypes()
        {
            return new SkillConditionType[]{
                SkillConditionType.PreAttack,
                SkillConditionType.Correct,
                SkillConditionType.Wrong,
                SkillConditionType.CorrectWrong,
                SkillConditionType.Guard
            };
        }

        /// <summary>
        /// バフアイコンを更新処理
        /// </summary>
        /// <param name="skillList"></param>
        /// <param name="chargeSkillList"></param>
        public void UpdateBuffIcon(ActivationSkillList skillList,
            ChargeSkillList chargeSkillList)
        {
            // This follows the same filtering and creation steps as CreateStartBuffIcon, but it
            // never swaps artwork on an existing icon and it accepts a null chargeSkillList, in
            // which case counts are left unchanged.
            for (int i = 0; i < skillList.allList.Count; ++i)
            {
                var info = skillList.allList[i];
                if (info.activationType != SkillActivationType.Activation)
                    continue;
                if (Master.BuffIconAccessor.Find(info.skill_id).skill_id == 0)
                    continue;

                var skillKey =
                    new Tuple<SkillConditionType, SkillEffectType>(info.condition, info.effect_type);
     
                Info iconInfo = null;
                if (_iconInfos.ContainsKey(skillKey))
                {
                    iconInfo = _iconInfos[skillKey];
                }
                else
                {
                    var icon = GameBuffIcon.Create(_parent, info.skill_id, 0, _dispArea, _canvas);
                    _iconInfos.Add(skillKey, new Info(icon, info));
                    iconInfo = _iconInfos[skillKey];
                }
  
                if (chargeSkillList != null)
                {
                    var chargeInfo = FindChargeSkillInfo(skillKey, chargeSkillList);
                    if (chargeInfo != null)
                    {
                        iconInfo.chargeInfo = chargeInfo;
                        iconInfo.icon.number = chargeInfo.charge_cnt;
                    }
                }
            }

            // Once the charge list reports guts as activated, the guts icon is destroyed and
            // untracked, even if this call just created it.
            if (chargeSkillList != null &&
                chargeSkillList.activateGuts &&
                _iconInfos.ContainsKey(SkillKeys.KEY_GUTS))
            {
                Destroy(_iconInfos[SkillKeys.KEY_GUTS].icon.gameObject);
                _iconInfos.Remove(SkillKeys.KEY_GUTS);
            }
        }

        private ChargeSkillList.Info
            FindChargeSkillInfo(
            Tuple<SkillConditionType, SkillEffectType>
                key,
            ChargeSkillList chargeSkillList)
        {
            // chargeSkillList must not be null here. The method returns null when no charge entry
            // exists for the pair.
            if (chargeSkillList.skills.ContainsKey(key))
            {
                return chargeSkillList.skills[key];
            }
            return null;
        }

        public void RemoveWrongClear()
        {
            // The keys are gathered into a separate list first, because removing entries from
            // _iconInfos while enumerating it would throw. Every WrongClear icon is removed,
            // whatever its count.
            var keys = FindListKeysFromChargeSkillType
                (ChargeSkillList.Type.WrongClear);
            foreach (var key in keys)
            {
                var info = _iconInfos[key];
                Destroy(info.icon.gameObject);
                _iconInfos.Remove(key);
            }
        }

        public void RemoveDecrement()
        {
            // Only Decrement icons whose count has reached 0 are removed; the rest stay visible.
            var keys = FindListKeysFromChargeSkillType
                (ChargeSkillList.Type.Decrement);
            foreach (var key in keys)
            {
                var info = _iconInfos[key];
                // 規定回数以上ならアイコンを消さない
                if (info.chargeInfo.charge_cnt > 0) continue;

                Destroy(info.icon.gameObject);
                _iconInfos.Remove(key);
            }
        }

        private List<Tuple<SkillConditionType, SkillEffectType>>
            FindListKeysFromChargeSkillType(ChargeSkillList.Type type)
        {
            var keys = new List<Tuple<SkillConditionType, SkillEffectType>>();
            foreach (var info in _iconInfos)
            {
                // Entries without a charge entry never match any type.
                if (info.Value.chargeInfo == null ||
                    info.Value.chargeInfo.type != type) continue;

                keys.Add(info.Key);
            }

            return keys;
        }

        /// <summary>
        /// 根性アイコンの削除
        /// </summary>
        public void RemoveGuts()
        {
            RemoveBuffIcon(SkillKeys.KEY_GUTS);
        }

        /// <summary>
        /// チャージセイバーアイコンの削除
        /// </summary>
        public void RemoveChargeSaver()
        {
            RemoveBuffIcon(SkillKeys.KEY_CHARGE_SAVER);
        }

        /// <summary>
        /// バフアイコンの削除
        /// </summary>
        private void RemoveBuffIcon(Tuple<SkillConditionType, SkillEffectType> key)
        {
            // Does nothing when the pair has no icon, so RemoveGuts and RemoveChargeSaver can be
            // called at any time.
            if (_iconInfos.ContainsKey(key))
            {
                var info = _iconInfos[key];
                Destroy(info.icon.gameObject);
                _iconInfos.Remove(key);
            }
        }
    }
}
