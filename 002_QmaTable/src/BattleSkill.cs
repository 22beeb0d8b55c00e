/*
 * Builds and resolves the battle skill lists. It looks up each member's fragment, character and
 * weapon skill ids in the master table and filters them by battle type, condition type and, in
 * most builders, a random draw. Each hit becomes a BattleSkillInfo carrying its first effect slot.
 * SetUnuseDuplicationSkill then marks lower-ranked duplicates Unuse according to the effect's
 * duplication group, and SetNoActivateSkill marks Guts entries NoActivation once the charge list
 * reports guts. UpdateChaegeSkillList and MakeMemberParamUpData skip every entry not marked
 * Activation, so the pruning must run before them for duplicates and guts to be left out. TurnData
 * holds one such list, and BattleStdSerializeData is a small serializable record of enemy state.
 */
using Qma;
using System;
using UnityEngine.Assertions;

/// <summary>
/// バトルスキル
/// </summary>
public class BattleSkill
{
    /// <summary>
    /// チャージタイプのスキルか
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    static private bool IsChargeSkillEffect(QmaEnums.SkillEffectType type)
    {
        // Picks out the effect types whose strength comes from a completed charge.
        // SetUnuseDuplicationSkill ranks only these four by skill level instead of by effect
        // value. HealCharge falls in the false group here, so its duplicates are ranked by effect.
        switch (type)
        {
        // チャージ
        case QmaEnums.SkillEffectType.AtkCharge:
        case QmaEnums.SkillEffectType.OutDmgCharge:
        case QmaEnums.SkillEffectType.CriticalProbCharge:
        case QmaEnums.SkillEffectType.SpGaugeCharge:
            return true;

        // その他
        case QmaEnums.SkillEffectType.Exp:
        case QmaEnums.SkillEffectType.DamageToSpGageFixed:
        case QmaEnums.SkillEffectType.None:
        case QmaEnums.SkillEffectType.Hp:
        case QmaEnums.SkillEffectType.Atk:
        case QmaEnums.SkillEffectType.Def:
        case QmaEnums.SkillEffectType.Tec:
        case QmaEnums.SkillEffectType.OutDmg:
        case QmaEnums.SkillEffectType.AtkCounter:
        case QmaEnums.SkillEffectType.Heal:
        case QmaEnums.SkillEffectType.BoxRank:
        case QmaEnums.SkillEffectType.BoxDrop:
        case QmaEnums.SkillEffectType.SpGauge:
        case QmaEnums.SkillEffectType.CancelCounter:
        case QmaEnums.SkillEffectType.MoreAttack:
        case QmaEnums.SkillEffectType.DamageBlock:
        case QmaEnums.SkillEffectType.CriticalProb:
        case QmaEnums.SkillEffectType.DefIgnore:
        case QmaEnums.SkillEffectType.Guts:
        case QmaEnums.SkillEffectType.ReflectionDamage:
        case QmaEnums.SkillEffectType.HealCharge:
        case QmaEnums.SkillEffectType.ChargeSaver:
        case QmaEnums.SkillEffectType.DamageToSpGagePercent:
            return false;
        }
        // Any enum value not listed above reaches here. The Unity assertion reports the failure in
        // builds where assertions are compiled in, and the exception stops the caller either way.
        // A new SkillEffectType therefore has to be added to one of the two case groups.
        Assert.False(true);
        throw new ArgumentException();
    }


    /// <summary>
    /// 同一タイプスキルの効果の無効化
    /// </summary>
    /// <param name="skillList"></param>
    static public void SetUnuseDuplicationSkill(ActivationSkillList skillList)
    {
        // 同じ条件、同じ効果を持つスキルのリスト
        foreach (var list in skillList.typeList)
        {
            // 同類の効果が重複しない
            var effect = Master.SkillEffectAccessor.Find(list.Key.Item1, list.Key.Item2);
            // The master effect row is looked up by the key's pair of condition type and effect
            // type. If the returned row has a different condition type, the group is left
            // untouched and all its entries keep their current activation type.
            if (effect.condition_type != list.Key.Item1)
            {
                continue;
            }

            // All collapses duplicates across every member in the list to one survivor. Member
            // collapses only duplicates that come from the same originating member. Any other
            // duplication value disables nothing, and all entries stack.
            if (effect.enable_duplication == QmaEnums.SkillGroupType.All)
            {
                var effectList = list.Value;

                // The group must hold at least one entry, because index 0 is read without a check.
                // That entry is the first candidate survivor.
                BattleSkillInfo activeInfo = effectList[0];
                if (IsChargeSkillEffect(list.Key.Item2) == true)
                {
                    // 最上位のスキルレベル（スキルによる効果ではない。チャージ完了が効果量）のみ有効化し、他は無効化
                    for (int i = 1; i < effectList.Count; ++i)
                    {
                        // Strict less-than means a tie keeps the earlier entry. Example with
                        // levels 2, 5, 5: entry 0 is marked Unuse when the first 5 appears, the
                        // second 5 is marked Unuse, and entry 1 survives.
                        if (activeInfo.detail.level < effectList[i].detail.level)
                        {
                            activeInfo.activationType = SkillActivationType.Unuse;
                            activeInfo = effectList[i];
                        }
                        else
                        {
                            effectList[i].activationType = SkillActivationType.Unuse;
                        }
                    }
                }
                else
                {
                    // 最上位の効果以外無効化
                    for (int i = 1; i < effectList.Count; ++i)
                    {
                        // Runs the same running-maximum scan on effect value. Example with effects
                        // 10, 30, 20: 10 is replaced by 30 and marked Unuse, then 20 loses and is
                        // marked Unuse, so only 30 stays active. Exactly one entry per group keeps
                        // its previous activation type.
                        if (activeInfo.effect < effectList[i].effect)
                        {
                            activeInfo.activationType = SkillActivationType.Unuse;
                            activeInfo = effectList[i];
                        }
                        else
                        {
                            effectList[i].activationType = SkillActivationType.Unuse;
                        }
                    }
                }
            }
            else if (effect.enable_duplication == QmaEnums.SkillGroupType.Member)
            {
                // 同じメンバーのもののみ効果が重複しない
                var effectList = list.Value;

                // idxOriginMember indexes this array directly, so member indices must be 0 to 3. A
                // larger index throws IndexOutOfRangeException.
                const int MEMBER_NUM_MAX = 4;   // MAX：4人部屋
                var activeInfo = new BattleSkillInfo[MEMBER_NUM_MAX];
                for (int i = 0; i < effectList.Count; ++i)
                {
                    int idx_member = effectList[i].idxOriginMember;

                    // The first entry seen for a member becomes that member's survivor candidate.
                    // Later entries of that member go through the same strict less-than comparison
                    // as in the All branch. Each member ends with one unmarked entry, and
                    // different members never knock each other out.
                    if (activeInfo[idx_member] == null)
                    {
                        // 最初のスキルはチャージ無しのため必ず有効化する
                        activeInfo[idx_member] = effectList[i];
                    }
                    else if (IsChargeSkillEffect(list.Key.Item2) == true)
                    {
                        // 最上位のスキルレベル（スキルによる効果ではない。チャージ完了が効果量）のみ有効化し、他は無効化
                        if (activeInfo[idx_member].detail.level < effectList[i].detail.level)
                        {
                            activeInfo[idx_member].activationType = SkillActivationType.Unuse;
                            activeInfo[idx_member] = effectList[i];
                        }
                        else
                        {
                            effectList[i].activationType = SkillActivationType.Unuse;
                        }
                    }
                    else
                    {
                        // 最上位の効果以外無効化
                        if (activeInfo[idx_member].effect < effectList[i].effect)
                        {
                            activeInfo[idx_member].activationType = SkillActivationType.Unuse;
                            activeInfo[idx_member] = effectList[i];
                        }
                        else
                        {
                            effectList[i].activationType = SkillActivationType.Unuse;
                        }
                    }
                }
            }
        }
    }

    //--------------------------------------------------

    /// <summary>
    /// 無効化スキルの対象を無効化する
    /// </summary>
    /// <param name="skillList"></param>
    static public void SetNoActivateSkill(ActivationSkillList skillList, ChargeSkillList chargeSkillList)
    {
        // Guts entries are suppressed only once the charge list reports activateGuts. Otherwise
        // they keep whatever activation type they had.
        if (chargeSkillList.activateGuts != false)
        {
            SetNoActivateGuts(skillList);
        }
    }

    //--------------------------------------------------

    /// <summary>
    /// 無効化スキルの対象を無効化する（根性）
    /// </summary>
    /// <param name="skillList"></param>
    static public void SetNoActivateGuts(ActivationSkillList skillList)
    {
        // 根性を持つスキルをすべて無効化する
        for (int i = 0; i < skillList.allList.Count; ++i)
        {
            if (skillList.allList[i].effect_type == QmaEnums.SkillEffectType.Guts)
            {
                // Any Guts entry is overwritten, even one already marked Unuse. NoActivation
                // differs from the Unuse set by duplication pruning, but both fail the Activation
                // check in UpdateChaegeSkillList and MakeMemberParamUpData, so the entry
                // contributes nothing there.
                skillList.allList[i].activationType = SkillActivationType.NoActivation;
            }
        }
    }

    //--------------------------------------------------

    /// <summary>
    /// チャージタイプスキルをリストに取り込む
    /// </summary>
    /// <param name="chargeSkillList"></param>
    static public bool UpdateChaegeSkillList(ChargeSkillList chargeSkillList, ActivationSkillList skillList)
    {
        bool chargeUpdate = false;

        for (int i = 0; i < skillList.allList.Count; ++i)
        {
            // Entries marked Unuse or NoActivation by the pruning methods are skipped, so only
            // survivors reach the charge list.
            if (skillList.allList[i].activationType != SkillActivationType.Activation)
            {
                // 無効化
                continue;
            }

            // 効果タイプごと
            switch (skillList.allList[i].effect_type)
            {
            // Each of the five charge types passes the same four values to AddWrongClear:
            // condition, effect type, skill level and effect. Every other effect type is ignored
            // in this method.
            case QmaEnums.SkillEffectType.SpGaugeCharge:
                chargeSkillList.AddWrongClear(skillList.allList[i].condition, skillList.allList[i].effect_type, skillList.allList[i].detail.level, skillList.allList[i].effect);
                break;
            case QmaEnums.SkillEffectType.AtkCharge:
                chargeSkillList.AddWrongClear(skillList.allList[i].condition, skillList.allList[i].effect_type, skillList.allList[i].detail.level, skillList.allList[i].effect);
                break;
            case QmaEnums.SkillEffectType.OutDmgCharge:
                chargeSkillList.AddWrongClear(skillList.allList[i].condition, skillList.allList[i].effect_type, skillList.allList[i].detail.level, skillList.allList[i].effect);
                break;
            case QmaEnums.SkillEffectType.CriticalProbCharge:
                chargeSkillList.AddWrongClear(skillList.allList[i].condition, skillList.allList[i].effect_type, skillList.allList[i].detail.level, skillList.allList[i].effect);
                break;
            case QmaEnums.SkillEffectType.HealCharge:
                chargeSkillList.AddWrongClear(skillList.allList[i].condition, skillList.allList[i].effect_type, skillList.allList[i].detail.level, skillList.allList[i].effect);
                break;
            }
        }
        return chargeUpdate;
    }

    //--------------------------------------------------

    /// <summary>
    /// メンバーパラメータアップデータの作成
    /// </summary>
    /// <param name="paramUpData"></param>
    /// <param name="spParamUpData"></param>
    /// <param name="skillList"></param>
    /// <param name="chargeSkillList"></param>
    /// <param name="earlyAnswerBonus"></param>
    static public void MakeMemberParamUpData(
        MemberParamUpData paramUpData,
        MemberSpParamUpData spParamUpData,
        ActivationSkillList skillList,
        ChargeSkillList chargeSkillList,
        float earlyAnswerBonus
        )
    {
        // クリア
        paramUpData.Clear();
        // spParamUpData is optional. When it is null, its clear is skipped and the DamageBlock and
        // ReflectionDamage charge results below are dropped.
        if (spParamUpData != null)
        {
            spParamUpData.Clear();
        }

        // The first pass sums the direct effects of each entry still marked Activation.
        for (int i = 0; i < skillList.allList.Count; ++i)
        {
            if (skillList.allList[i].activationType != SkillActivationType.Activation)
            {
                continue;
            }

            switch (skillList.allList[i].effect_type)
            {
            // For OutDmg, Atk and Heal the detail's range picks the bucket: Fixed adds to the fix
            // field and any other range adds to the per field. Example: active Atk entries of 5
            // (Fixed) and 10 (another range) give atk_fix 5 and atk_per 10.
            case QmaEnums.SkillEffectType.OutDmg: //出力変更
                if (skillList.allList[i].detail.range == QmaEnums.SkillRange.Fixed)
                {
                    paramUpData.dmg_fix += skillList.allList[i].effect;
                }
                else
                {
                    paramUpData.dmg_per += skillList.allList[i].effect;
                }
                break;
            case QmaEnums.SkillEffectType.Atk: // 攻撃力変化
                if (skillList.allList[i].detail.range == QmaEnums.SkillRange.Fixed)
                {
                    paramUpData.atk_fix += skillList.allList[i].effect;
                }
                else
                {
                    paramUpData.atk_per += skillList.allList[i].effect;
                }
                break;
            case QmaEnums.SkillEffectType.SpGauge:
                paramUpData.sp_gauge_fix += skillList.allList[i].effect;
                break;
            case QmaEnums.SkillEffectType.CriticalProb: // 会心率変化
                paramUpData.critical_prob += skillList.allList[i].effect;
                break;
            case QmaEnums.SkillEffectType.DefIgnore:
                paramUpData.def_ignore = true;
                break;
            case QmaEnums.SkillEffectType.MoreAttack:   // Over回答
                paramUpData.more_attack = true;
                break;
            case QmaEnums.SkillEffectType.Heal:
                if (skillList.allList[i].detail.range == QmaEnums.SkillRange.Fixed)
                {
                    paramUpData.heal_fix += skillList.allList[i].effect;
                }
                else
                {
                    paramUpData.heal_per += skillList.allList[i].effect;
                }
                break;
            case QmaEnums.SkillEffectType.DamageBlock:
                paramUpData.damage_block_per += skillList.allList[i].effect;
                break;
            case QmaEnums.SkillEffectType.DamageToSpGagePercent:    // SP増加
                // These two arrays are indexed by the entry's originating member, so they need a
                // slot for every member index in the list. The percent variant only records a
                // flag, while the fixed variant sums effects.
                paramUpData.damage_to_sp_gauge_per[(int)skillList.allList[i].idxOriginMember] = true;
                break;
            case QmaEnums.SkillEffectType.DamageToSpGageFixed:
                paramUpData.damage_to_sp_gauge_fix[(int)skillList.allList[i].idxOriginMember] += skillList.allList[i].effect;
                break;
            case QmaEnums.SkillEffectType.ReflectionDamage: // カウンター
                // This is an assignment, not an addition. With several active ReflectionDamage
                // entries, the value from the last one in allList wins.
                paramUpData.damage_reflect_per = skillList.allList[i].effect;
                break;
            case QmaEnums.SkillEffectType.CancelCounter:    // カウンター無効化
                paramUpData.cancel_counter = true;
                break;
            // Charge-type, ChargeSaver and Guts entries add nothing in this pass. Charge effects
            // arrive through chargeSkillList below, and guts arrives through the guts charge
            // count.
            case QmaEnums.SkillEffectType.HealCharge:
                break;
            case QmaEnums.SkillEffectType.ChargeSaver:  // チャージキープ
                break;
            case QmaEnums.SkillEffectType.AtkCharge:
                break;
            case QmaEnums.SkillEffectType.OutDmgCharge:
                break;
            case QmaEnums.SkillEffectType.CriticalProbCharge:
                break;
            case QmaEnums.SkillEffectType.SpGaugeCharge:
                break;
            case QmaEnums.SkillEffectType.Guts:
                break;
            }
        }

        // SKILLによるチャージ処理結果
        foreach (var it in chargeSkillList.skills)
        {
            // The second pass adds each charged result on top of the first pass, so the two
            // sources stack. Example: atk_per of 10 from the first pass plus an AtkCharge result
            // of 15 gives 25.
            var skill = it.Value;

            switch (skill.effect_type)
            {
            case QmaEnums.SkillEffectType.SpGaugeCharge:
                paramUpData.sp_gauge_fix += skill.effect;
                break;
            case QmaEnums.SkillEffectType.AtkCharge:
                paramUpData.atk_per += skill.effect;
                break;
            // OutDmgCharge always lands in dmg_fix, whereas a direct OutDmg entry follows its
            // range. AtkCharge and HealCharge always go to the percent fields.
            case QmaEnums.SkillEffectType.OutDmgCharge:
                paramUpData.dmg_fix += skill.effect;
                break;
            case QmaEnums.SkillEffectType.CriticalProbCharge:
                paramUpData.critical_prob += skill.effect;
                break;
            case QmaEnums.SkillEffectType.HealCharge:
                paramUpData.heal_per += skill.effect;
                break;
            // DamageBlock and ReflectionDamage charge results overwrite the spParamUpData fields
            // rather than summing. The last matching skill in chargeSkillList.skills wins.
            case QmaEnums.SkillEffectType.DamageBlock:
                if (spParamUpData != null)
                {
                    spParamUpData.damage_block = skill.effect;
                }
                break;
            case QmaEnums.SkillEffectType.ReflectionDamage:
                if (spParamUpData != null)
                {
                    spParamUpData.damage_reflection = skill.effect;
                }
                break;
            }
        }

        // guts is raised from the charge count under KEY_GUTS, not from active Guts entries in
        // allList.
        if (chargeSkillList.GetChargeCount(SkillKeys.KEY_GUTS) > 0)
        {
            paramUpData.guts = true;
        }

        paramUpData.ealry_answer_bonus = earlyAnswerBonus;
    }

    //--------------------------------------------------

    /// <summary>
    /// バトルスキル情報作成（合体）
    /// </summary>
    /// <param name="idxOriginMember"></param>
    /// <param name="idxFragmentsSkill"></param>
    /// <param name="idxEffect"></param>
    /// <returns></returns>
    static public BattleSkillInfo MakeActivationSkillInfoFragments(int idxMember, int idxFragmentsSkill, QmaTableTypes.SkillDetail detail, int idxEffect)
    {
        // The three source-specific wrappers differ only in the SkillFrom value they pass on.
        return MakeActivationSkillInfo(idxMember, idxFragmentsSkill, BattleSkillInfo.SkillFrom.Fragments, detail, idxEffect);
    }

    /// <summary>
    /// バトルスキル情報作成（キャラクター）
    /// </summary>
    /// <param name="idxOriginMember"></param>
    /// <param name="idxCharaSkill"></param>
    /// <param name="idxEffect"></param>
    /// <returns></returns>
    static public BattleSkillInfo MakeActivationSkillInfoCharacter(int idxMember, int idxCharaSkill, QmaTableTypes.SkillDetail detail, int idxEffect)
    {
        return MakeActivationSkillInfo(idxMember, idxCharaSkill, BattleSkillInfo.SkillFrom.Character, detail, idxEffect);
    }

    /// <summary>
    /// バトルスキル情報作成（武器）
    /// </summary>
    /// <param name="idxOriginMember"></param>
    /// <param name="idxWeaponSkill"></param>
    /// <param name="idxEffect"></param>
    /// <returns></returns>
    static public BattleSkillInfo MakeActivationSkillInfoWeapon(int idxMember, int idxWeaponSkill, QmaTableTypes.SkillDetail detail, int idxEffect)
    {
        return MakeActivationSkillInfo(idxMember, idxWeaponSkill, BattleSkillInfo.SkillFrom.Weapon, detail, idxEffect);
    }

    /// <summary>
    /// バトルスキル情報作成
    /// </summary>
    /// <param name="idxOriginMember"></param>
    /// <param name="skillFrom"></param>
    /// <param name="idxSkill"></param>
    /// <param name="idxEffect"></param>
    /// <returns></returns>
    static public BattleSkillInfo MakeActivationSkillInfo(int idxMember, int idxSkill, BattleSkillInfo.SkillFrom skillFrom, QmaTableTypes.SkillDetail detail, int idxEffect)
    {
        // Each call creates a new info, so entries built from the same detail share only the
        // detail reference.
        BattleSkillInfo info = new BattleSkillInfo();

        info.idxOriginMember = (UInt16)idxMember;
        // Source and index are packed into one value by adding the SkillFrom enum value to the
        // per-source index, then narrowing it to UInt16. Indices stay distinct across sources only
        // if those enum values are spaced wider than any source's skill count.
        info.idxSkillFrom = (UInt16)(idxSkill + (int)skillFrom);
        info.skill_id = detail.skill_id;
        info.detail = detail;
        info.condition = detail.condition_type;

        // idxEffect picks which of the detail's three effect slots this info represents. Every
        // builder in this class passes 1, and any value outside 1 to 3 throws.
        switch (idxEffect)
        {
        case 1:
            info.range = detail.range;
            info.effect = detail.effect1;
            info.effect_type = detail.effect_type1;
            break;
        case 2:
            info.range = detail.range;
            info.effect = detail.effect2;
            info.effect_type = detail.effect_type2;
            break;
        case 3:
            info.range = detail.range;
            info.effect = detail.effect3;
            info.effect_type = detail.effect_type3;
            break;
        default:
            throw new Exception();
        }

        // Every new info starts as Activation; only the pruning methods demote it.
        info.activationType = SkillActivationType.Activation;

        return info;
    }

    //--------------------------------------------------

    /// <summary>
    /// アクティブスキル一覧作成（ルールを選択できるタイプ）
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="status"></param>
    /// <param name="type"></param>
    /// <param name="rule"></param>
    /// <returns></returns>
    static private ActivationSkillList MakeActiveSkillListMemberMain(ActivationSkillList list, int idxMemberOrigin, BattleMemberStatus status, ACTIVATION_CHECK check)
    {
        // 合体
        for (int i = 0; i < status.fragments.Count; ++i)
        {
            // Skills are appended in the order fragments, character, weapon, and in list order
            // within each source. This order matters because duplication pruning keeps the earlier
            // entry on ties.
            for (int j = 0; j < status.fragments[i].skillList.Count; ++j)
            {
                var detail = Master.SkillAccessor.Find(status.fragments[i].skillList[j]);
                if (check(detail) == true)
                {
                    // For fragments, the source index is the fragment's position i, not the
                    // skill's position j. All skills of one fragment therefore share the same
                    // packed source index.
                    list.Add(MakeActivationSkillInfoFragments(idxMemberOrigin, i, detail, 1));
                }
            }
        }
        // キャラクター
        for (int i = 0; i < status.charaSkills.Count; ++i)
        {
            var detail = Master.SkillAccessor.Find(status.charaSkills[i]);
            if (check(detail) == true)
            {
                list.Add(MakeActivationSkillInfoCharacter(idxMemberOrigin, i, detail, 1));
            }
        }
        // 装備
        for (int i = 0; i < status.weaponSkills.Count; ++i)
        {
            var detail = Master.SkillAccessor.Find(status.weaponSkills[i]);
            if (check(detail) == true)
            {
                list.Add(MakeActivationSkillInfoWeapon(idxMemberOrigin, i, detail, 1));
            }
        }

        // The list passed in is appended to and returned, so callers can collect several members
        // or conditions into one list.
        return list;
    }

    /// <summary>
    /// アクティブスキル一覧作成（1人分を作成。メンバー固有のスキル抽選をする）
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="status"></param>
    /// <param name="type"></param>
    static public ActivationSkillList MakeActiveSkillListMember(int idx, BattleMemberStatus status, QmaEnums.SkillConditionType type)
    {
        var list = new ActivationSkillList();

        // This overload starts from an empty list and delegates.
        return MakeActiveSkillListMember(list, idx, status, type);
    }

    /// <summary>
    /// アクティブスキル一覧作成（1人分を作成。メンバー固有のスキル抽選をする）
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="status"></param>
    /// <param name="type"></param>
    static public ActivationSkillList MakeActiveSkillListMember(ActivationSkillList list, int idxMemberOrigin, BattleMemberStatus status, QmaEnums.SkillConditionType type)
    {
        var check = new ACTIVATION_CHECK((detail) =>
        {
            if (detail.type != QmaEnums.SkillType.Battle)
            {
                return false;   // 戦闘用スキルではない
            }
            if (detail.condition_type != type)
            {
                return false;   // 指定のスキルタイプではない
            }
            // The draw comes last, so Utils.Lot is called only for skills that already passed the
            // type and condition filters. Each build makes a fresh draw for each such skill.
            if (Utils.Lot(detail.prob, 1000u) == false)
            {
                return false;   // 抽選に外れた
            }

            return true;
        });

        return MakeActiveSkillListMemberMain(list, idxMemberOrigin, status, check);
    }

    /// <summary>
    /// アクティブスキル一覧作成（1人分を作成。済み（抽選はしない））
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="status"></param>
    /// <param name="type"></param>
    static public ActivationSkillList MakeActiveSkillListMemberConditionOnly(ActivationSkillList list, int idxMemberOrigin, BattleMemberStatus status, QmaEnums.SkillConditionType type)
    {
        // Uses the same filters without the draw, so every matching skill is included.
        var check = new ACTIVATION_CHECK((detail) =>
        {
            if (detail.type != QmaEnums.SkillType.Battle)
            {
                return false;   // 戦闘用スキルではない
            }
            if (detail.condition_type != type)
            {
                return false;   // 指定のスキルタイプではない
            }

            return true;
        });

        return MakeActiveSkillListMemberMain(list, idxMemberOrigin, status, check);
    }

    /// <summary>
    /// アクティブスキル一覧作成（パーティ全員分を作成。メンバー固有のスキル抽選をする）
    /// </summary>
    /// <param name="status"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    static public ActivationSkillList MakeActiveSkillListParty(BattleMemberStatus[] status, QmaEnums.SkillConditionType type)
    {
        // This overload starts from an empty list and delegates.
        var list = new ActivationSkillList();

        return MakeActiveSkillListParty(list, status, type);
    }

    /// <summary>
    /// アクティブスキル一覧作成（パーティ全員分を作成。メンバー固有のスキル抽選をする）
    /// </summary>
    /// <param name="status"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    static public ActivationSkillList MakeActiveSkillListParty(ActivationSkillList list, BattleMemberStatus[] status, QmaEnums.SkillConditionType type)
    {
        // One predicate is shared by all members, but each skill of each member still gets its own
        // draw.
        var check = new ACTIVATION_CHECK((detail) =>
        {
            if (detail.type != QmaEnums.SkillType.Battle)
            {
                return false;   // 戦闘用スキルではない
            }
            if (detail.condition_type != type)
            {
                return false;   // 指定のスキルタイプではない
            }
            if (Utils.Lot(detail.prob, 1000u) == false)
            {
                return false;   // 抽選に外れた
            }

            return true;
        });

        // The array position becomes the member index stored in each info. Member-group pruning
        // and the per-member damage-to-SP arrays index by it, so it should stay below 4 there.
        for (int i = 0; i < status.Length; ++i)
        {
            MakeActiveSkillListMemberMain(list, i, status[i], check);
        }

        return list;
    }

    /// <summary>
    /// アクティブスキル一覧作成（1人分を作成。一致したスキルのみ。メンバー固有のスキル抽選をする）
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="status"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    static public ActivationSkillList MakeActiveSkillListMemberConditionEqual(int idx, BattleMemberStatus status, QmaEnums.SkillConditionType type, int condition)
    {
        // This overload starts from an empty list and delegates.
        var list = new ActivationSkillList();

        return MakeActiveSkillListMemberConditionEqual(list, idx, status, type, condition);
    }

    /// <summary>
    /// アクティブスキル一覧作成（1人分を作成。一致したスキルのみ。メンバー固有のスキル抽選をする）
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="status"></param>
    /// <param name="type"></param>
    /// <param name="condition"></param>
    /// <returns></returns>
    static public ActivationSkillList MakeActiveSkillListMemberConditionEqual(ActivationSkillList list, int idxMemberOrigin, BattleMemberStatus status, QmaEnums.SkillConditionType type, int condition)
    {
        var check = new ACTIVATION_CHECK((detail) =>
        {
            if (detail.type != QmaEnums.SkillType.Battle)
            {
                return false;   // 戦闘用スキルではない
            }
            if (detail.condition_type != type)
            {
                return false;   // 指定のスキルタイプではない
            }
            // Adds an exact match on the detail's condition value before the draw.
            if (detail.condition != condition)
            {
                return false;   // 指定のスキルタイプではない
            }
            if (Utils.Lot(detail.prob, 1000u) == false)
            {
                return false;   // 抽選に外れた
            }

            return true;
        });

        return MakeActiveSkillListMemberMain(list, idxMemberOrigin, status, check);
    }

    /// <summary>
    /// アクティブスキル一覧作成（1人分を作成。一致したスキルのみ。メンバー固有のスキル抽選をする）
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="status"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    static public ActivationSkillList MakeActiveSkillListMemberConditionLessEqual(ActivationSkillList list, int idxMemberOrigin, BattleMemberStatus status, QmaEnums.SkillConditionType type, int condition)
    {
        var check = new ACTIVATION_CHECK((detail) =>
        {
            if (detail.type != QmaEnums.SkillType.Battle)
            {
                return false;   // 戦闘用スキルではない
            }
            if (detail.condition_type != type)
            {
                return false;   // 指定のスキルタイプではない
            }
            // Rejects skills whose condition is below the argument, so it keeps detail.condition
            // >= condition. Example with condition 3: a skill with condition 2 is dropped, while
            // skills with 3 and 5 go on to the draw.
            if (detail.condition < condition)
            {
                return false;   // 指定のスキルタイプではない
            }
            if (Utils.Lot(detail.prob, 1000u) == false)
            {
                return false;   // 抽選に外れた
            }

            return true;
        });

        return MakeActiveSkillListMemberMain(list, idxMemberOrigin, status, check);
    }

    /// <summary>
    /// アクティブスキル一覧作成（パーティ全員分を作成。済み（抽選はしない））
    /// </summary>
    /// <param name="status"></param>
    /// <param name="type"></param>
    /// <param name="rule"></param>
    static public ActivationSkillList MakeActiveSkillListPartyConditionOnly(ActivationSkillList list, BattleMemberStatus[] status, QmaEnums.SkillConditionType type)
    {
        var check = new ACTIVATION_CHECK((detail) =>
        {
            if (detail.type != QmaEnums.SkillType.Battle)
            {
                return false;   // 戦闘用スキルではない
            }
            if (detail.condition_type != type)
            {
                return false;   // 指定のスキルタイプではない
            }

            return true;
        });

        // Works like the drawn party builder, but every matching skill is included, appended to
        // the caller's list.
        for (int i = 0; i < status.Length; ++i)
        {
            MakeActiveSkillListMemberMain(list, i, status[i], check);
        }

        return list;
    }

    //--------------------------------------------------
    // メンバー固有のスキル抽選関連
    //--------------------------------------------------
    private delegate bool ACTIVATION_CHECK(QmaTableTypes.SkillDetail skillDetail);
}

/// <summary>
/// スキル情報
/// </summary>
public class TurnData
{
    /// <summary>
    /// Created once in the constructor and kept. Clear empties this same object instead of
    /// replacing it, so outside references to the list keep pointing at it.
    /// </summary>
    public ActivationSkillList skill;

    //--------------------------------------------------
    /// <summary>
    /// 初期化
    /// </summary>
    public TurnData()
    {
        skill = new ActivationSkillList();
    }

    /// <summary>
    /// クリア
    /// </summary>
    public void Clear()
    {
        skill.Clear();
    }
}

/// <summary>
/// Marked Serializable so Unity or .NET serializers can write its public fields.
/// </summary>
[System.Serializable]
internal class BattleStdSerializeData
{
    public int enemy_no;
    public UInt32 enemy_hp;
    public UInt32 enemy_turn;
}
