/*
 * Turns lists of skill ids from the skill master into deathblow data: a bit set of the special
 * effect kinds present plus a level, display names with a Roman numeral, combined effect
 * descriptions, and the ordered special-effect detail records for a flag. Only skills whose
 * condition type is SpSkill count. The effect types OutDmg, AtkCounter and Heal map to the Atk,
 * Delay and Heal bits. Display text comes from the string master by key, and the lookup tables are
 * rebuilt on every call.
 */
using System;
using System.Text;
using System.Collections.Generic;

public class SkillDetailUtil
{
	// 効果の対象
	[Flags]
	public enum DeathblowFlag
	{
		/// <summary>
		/// The Sp members reuse the same three bits as Atk, Delay and Heal, so a combination equals
		/// the union of single flags; for example Atk|Heal is 5, which is SpAtkHeal.
		/// </summary>
		None			= 0,
		// Oneになるもの
		Atk				= 1 << 0,
		Delay			= 1 << 1,
		Heal			= 1 << 2,
		SpAtk			= 1 << 0,
		SpDelay			= 1 << 1,
		SpHeal			= 1 << 2,
		// 複数あるもの
		SpAtkDelay		= SpAtk | SpDelay,
		SpAtkHeal		= SpAtk | SpHeal,
		SpDelayHeal		= SpDelay | SpHeal,
		SpAtkDelayHeal	= SpAtk | SpDelay | SpHeal,
	}

	/// <summary>
	/// 必殺技スキルの解析.
	/// </summary>
	/// <param name="skillList"></param>
	/// <param name="deathblowFlag"></param>
	/// <param name="skillLevel"></param>
	public static void MakeDeathblowFlag(
		List<uint> skillList,
		out DeathblowFlag deathblowFlag,
		out int skillLevel
	) {
		// Starts with no flags and level 1. Each further skill whose kind is already set raises
		// the level by one instead of adding a bit.
		deathblowFlag = DeathblowFlag.None;
		skillLevel = 1;
		Dictionary<QmaEnums.SkillEffectType, DeathblowFlag> skillToFlagTable = DeathblowFlagTable();
		for (int i=0; i<skillList.Count; ++i) {
			QmaTableTypes.SkillDetail detail = Master.SkillAccessor.Find( skillList[i] );
			if (false == CheckDeathblowSkill( detail )) {
				continue;
			}

			// The dictionary indexer requires every SpSkill entry to have one of the three mapped
			// effect types; any other type throws. Example: skills Atk, Atk, Heal give Atk|Heal
			// with level 2.
			DeathblowFlag newFlag = skillToFlagTable[ detail.effect_type1 ];
			if ((deathblowFlag & newFlag) != newFlag) {
				// 重複しない必殺技は論理和
				deathblowFlag = deathblowFlag | newFlag;
			} else {
				// 重複する場合は、レベルアップ
				++skillLevel;
			}
		}
	}

	private static Dictionary<QmaEnums.SkillEffectType, DeathblowFlag> DeathblowFlagTable()
	{
		Dictionary<QmaEnums.SkillEffectType, DeathblowFlag> flagTable = new Dictionary<QmaEnums.SkillEffectType, DeathblowFlag>();
		flagTable.Add( QmaEnums.SkillEffectType.OutDmg, DeathblowFlag.Atk );
		flagTable.Add( QmaEnums.SkillEffectType.AtkCounter, DeathblowFlag.Delay );
		flagTable.Add( QmaEnums.SkillEffectType.Heal, DeathblowFlag.Heal );
		return flagTable;
	}

	/// <summary>
	/// 必殺技かどうか.
	/// </summary>
	/// <returns>The deathblow skill.</returns>
	/// <param name="detail">Detail.</param>
	private static bool CheckDeathblowSkill( QmaTableTypes.SkillDetail detail )
	{
		// Deathblow skills are recognised solely by their condition type, not by their effect
		// type.
		return detail.condition_type == QmaEnums.SkillConditionType.SpSkill;
	}

	/// <summary>
	/// 処理名の取得.
	/// </summary>
	/// <returns>The deathblow flag to name.</returns>
	/// <param name="flag">Flag.</param>
	public static string DeathblowFlagToName( DeathblowFlag flag )
	{
		// 処理名 : テキストマスタ参照
		Dictionary<DeathblowFlag, string> flagTable =
		new Dictionary<DeathblowFlag, string>()
		{
			{ DeathblowFlag.Atk, Master.StringAccessor.Get("SKILL_DEATHBLOWNAME_DAMAGE") },
			{ DeathblowFlag.Delay, Master.StringAccessor.Get("SKILL_DEATHBLOWNAME_DELAY") },
			{ DeathblowFlag.Heal, Master.StringAccessor.Get("SKILL_DEATHBLOWNAME_HEAL") },

			{ DeathblowFlag.SpAtkDelay, Master.StringAccessor.Get("SKILL_DEATHBLOWNAME_DAMAGE_DELAY") },
			{ DeathblowFlag.SpAtkHeal, Master.StringAccessor.Get("SKILL_DEATHBLOWNAME_DAMAGE_HEAL") },
			{ DeathblowFlag.SpDelayHeal, Master.StringAccessor.Get("SKILL_DEATHBLOWNAME_DELAY_HEAL") },
			{ DeathblowFlag.SpAtkDelayHeal, Master.StringAccessor.Get("SKILL_DEATHBLOWNAME_DAMAGE_DELAY_HEAL") },
		};

		// None, or any value with bits outside the three, gives an empty string.
		if (!flagTable.ContainsKey( flag )) {
			return string.Empty;
		}

		return flagTable[ flag ];
	}

	/// <summary>
	/// 処理名の取得(レベル付き).
	/// </summary>
	/// <returns>The deathblow flag to name with level.</returns>
	/// <param name="flag">Flag.</param>
	/// <param name="level">Level.</param>
	public static string DeathblowFlagToNameWithLevel( DeathblowFlag flag, int level )
	{
		string deathblowName = DeathblowFlagToName( flag );
		// An unnamed flag yields an empty result rather than a bare numeral.
		if (deathblowName.CompareTo(string.Empty) == 0) {
			return string.Empty;
		}

		return deathblowName + ConvertRomanNumerals( level );
	}

	private static string ConvertRomanNumerals( int num )
	{
		// Level 0 adds no numeral. Level n picks the n-th entry, so level 3 appends Ⅲ; the table
		// covers 1 to 10.
		if (num == 0) {
			return string.Empty;
		}

		string[] romanNumerals = new string[]{"Ⅰ", "Ⅱ", "Ⅲ", "Ⅳ", "Ⅴ", "Ⅵ", "Ⅶ", "Ⅷ", "Ⅸ", "Ⅹ",};
		return romanNumerals[ num-1 ];
	}

	/// <summary>
	/// スキルの効果説明文を取得する
	/// </summary>
	/// <returns></returns>
	/// <param name="skillId"></param>
	public static string GetSkillDescription( uint skillId )
	{
		QmaTableTypes.SkillDetail detail = Master.SkillAccessor.Find( skillId );
		return GetSkillDescription( detail );
	}
	public static string GetSkillDescription( QmaTableTypes.SkillDetail detail )
	{
		Dictionary<QmaEnums.SkillEffectType, string> skillDescriptionTable = SkillDescriptionFormat();
		// An unmapped effect type returns a diagnostic string naming the type instead of throwing.
		if (!skillDescriptionTable.ContainsKey( detail.effect_type1 )) {
			return string.Format( "Invalid effect_type1 -> {0}", detail.effect_type1 );
		}
		// The master format string receives effect1 as its only argument, {0}.
		return string.Format(  skillDescriptionTable[ detail.effect_type1 ], detail.effect1 );
	}

	public static Dictionary<QmaEnums.SkillEffectType, string> SkillDescriptionFormat()
	{
		Dictionary<QmaEnums.SkillEffectType, string> skillDescriptionTable = new Dictionary<QmaEnums.SkillEffectType, string>()
		{
			{ QmaEnums.SkillEffectType.OutDmg, Master.StringAccessor.Get("SKILL_COMBINE_DESCRIPTION_DAMAGE") },
			{ QmaEnums.SkillEffectType.AtkCounter, Master.StringAccessor.Get("SKILL_COMBINE_DESCRIPTION_DELAY") },
			{ QmaEnums.SkillEffectType.Heal, Master.StringAccessor.Get("SKILL_COMBINE_DESCRIPTION_HEAL") },
		};
		return skillDescriptionTable;
	}

	public static string MakeDeathblowDescription(List<uint> infoList)
	{
		// The sums always hold all three effect keys, so the indexer below finds every key of the
		// description table.
		Dictionary<QmaEnums.SkillEffectType, float> impactValue = GetSkillEffectSize( infoList );
		StringBuilder deathblowDscription = new StringBuilder();
		Dictionary<QmaEnums.SkillEffectType, string> skillDescriptionTable = SkillDescriptionFormat();
		foreach (var entry in skillDescriptionTable) {
			float value = impactValue[ entry.Key ];
			if (value == 0.0f) {
				continue;
			}

			// Nonzero entries are joined with '+', so damage and heal with no delay give two
			// formatted texts separated by one '+'.
			if (deathblowDscription.ToString().CompareTo(string.Empty) != 0 ) {
				deathblowDscription.Append("+");
			}
			deathblowDscription = deathblowDscription.AppendFormat( entry.Value, value );
		}

		string result = deathblowDscription.ToString();
		// When every sum is zero, the NONE text from the string master is returned instead of an
		// empty string.
		return result.CompareTo(string.Empty)!=0 ? result : Master.StringAccessor.Get("SKILL_COMBINE_DESCRIPTION_NONE");
	}

	public static Dictionary<QmaEnums.SkillEffectType, float> GetSkillEffectSize(List<uint> infoList)
	{
		// Seeding all three keys at zero keeps the result shape fixed. Effect types outside these
		// keys are dropped by the ContainsKey check below.
		Dictionary<QmaEnums.SkillEffectType, float> sum = new Dictionary<QmaEnums.SkillEffectType, float>()
		{
			{ QmaEnums.SkillEffectType.OutDmg, 0.0f },
			{ QmaEnums.SkillEffectType.AtkCounter, 0.0f },
			{ QmaEnums.SkillEffectType.Heal, 0.0f },
		};

		for (int i=0; i<infoList.Count; ++i) {
			QmaTableTypes.SkillDetail detail = Master.SkillAccessor.Find(infoList[i]);
			if (!CheckDeathblowSkill(detail)) {
				continue;
			}

			if (sum.ContainsKey( detail.effect_type1 )) {
				sum[ detail.effect_type1 ] += detail.effect1;
			}
		}

		return sum;
	}

	public static QmaTableTypes.SpSkillEffectDetail[] GetSpSkillEffectDetails( DeathblowFlag flag, QmaEnums.Emblem weaponAttribute )
	{
		// Maps a flag to a detail id. Only Atk has one row per weapon emblem; every other flag
		// uses a single row with Emblem.None.
		var detailIdTable = new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>[] {
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.Atk, QmaEnums.Emblem.Red, 1 ),
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.Atk, QmaEnums.Emblem.Green, 2 ),
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.Atk, QmaEnums.Emblem.Blue, 3 ),
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.Delay, QmaEnums.Emblem.None, 4 ),
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.Heal, QmaEnums.Emblem.None, 5 ),
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.SpAtkDelay, QmaEnums.Emblem.None, 6 ),
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.SpAtkHeal, QmaEnums.Emblem.None, 7 ),
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.SpDelayHeal, QmaEnums.Emblem.None, 8 ),
			new TupleEx<DeathblowFlag, QmaEnums.Emblem, int>( DeathblowFlag.SpAtkDelayHeal, QmaEnums.Emblem.None, 9 ),
		};

		// Stays 0 when no row matches, for example Atk with an emblem other than Red, Green or
		// Blue.
		uint id = 0;
		foreach (TupleEx<DeathblowFlag, QmaEnums.Emblem, int> e in detailIdTable) {
			if (e.flag == flag) {
				// For non-Atk flags the emblem is ignored. Example: SpDelayHeal selects id 8, and
				// Atk with Blue selects id 3.
				if (flag != DeathblowFlag.Atk) {
					// 攻撃以外
					id = (uint)e.detailId;
				} else {
					// 攻撃
					if (e.attribute == weaponAttribute) {
						id = (uint)e.detailId;
					}
				}
			}
		}

		List<QmaTableTypes.SpSkillEffectDetail> details = new List<QmaTableTypes.SpSkillEffectDetail>();
		QmaTableTypes.SpSkillEffectDetail spDetail = new QmaTableTypes.SpSkillEffectDetail();
		// Reads records for sp ids 1, 2, 3 and so on until the master returns one whose
		// sp_effect_id is 0. That terminating record is not added, so the array holds the
		// consecutive run starting at 1.
		uint spId = 1;
		do {
			spDetail = Master.SpSkillEffectAccessor.Find( id, spId );
			if (spDetail.sp_effect_id != 0) {
				details.Add( spDetail );
			}
			++spId;
		} while (spDetail.sp_effect_id != 0);

		return details.ToArray();
	}
}
