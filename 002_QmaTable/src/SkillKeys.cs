/*
 * Shared dictionary keys that pair a skill condition with an effect type, used to look up matching
 * entries in the skill lists; ChargeSkillList reads the two SpSkill keys when it counts SP charges
 * down.
 */
using UnityEngine;

public class SkillKeys {

	public static Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType> KEY_GUTS = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>(QmaEnums.SkillConditionType.Guard, QmaEnums.SkillEffectType.Guts);
	public static Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType> KEY_CHARGE_SAVER = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>(QmaEnums.SkillConditionType.Wrong, QmaEnums.SkillEffectType.ChargeSaver);
	/// <summary>
	/// Both SP keys share the SpSkill condition and differ only in effect type.
	/// </summary>
	public static Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType> KEY_SP_DAMAGE_BLOCK = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>(QmaEnums.SkillConditionType.SpSkill, QmaEnums.SkillEffectType.DamageBlock);
	public static Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType> KEY_SP_DAMAGE_REFLECTION = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>(QmaEnums.SkillConditionType.SpSkill, QmaEnums.SkillEffectType.ReflectionDamage);

}
