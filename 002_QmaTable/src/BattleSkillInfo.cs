/*
 * Holds one skill activation record: who triggered it, where the skill sits and its effect.
 * GetSkillFrom and GetSillIndex decode idxSkillFrom into a source band and an offset within it.
 */
using UnityEngine;

[System.Serializable]
public class BattleSkillInfo
{
	public enum SkillFrom
	{
		Fragments	= 0,
		Character	= 100,
		Weapon		= 200,
	}


	// 発動元のインデックス
	public ushort idxOriginMember;
	// スキル発動場所
	public ushort idxSkillFrom;

	// id
	public uint					skill_id;
	// 発動条件
	public QmaEnums.SkillConditionType	condition;
	// マスタ
	public QmaTableTypes.SkillDetail	detail;
	// 発動対象範囲
	public QmaEnums.SkillRange	range;
	// 効果対象
	public QmaEnums.SkillEffectType		effect_type;
	// 効果率
	public int						effect;
	// 発動状態
	public SkillActivationType		activationType;

	public BattleSkillInfo.SkillFrom GetSkillFrom()
	{
		if( idxSkillFrom < (int)SkillFrom.Character )
			return SkillFrom.Fragments;
		
        if( idxSkillFrom < (int)SkillFrom.Weapon )
			return SkillFrom.Character;
		
		return SkillFrom.Weapon;
	}

	/// <summary>
	/// For example, idxSkillFrom 203 falls in the Weapon band (200 and up), giving 203 - 200 = 3.
	/// </summary>
	public int GetSillIndex()
	{
		return (int)idxSkillFrom - (int)GetSkillFrom();
	}

}
