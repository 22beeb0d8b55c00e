/*
 * Models one owned fragment. Parse copies the per-instance values from a dictionary, then looks up
 * the master detail by fragment id and derives the sell price, maximum level, mix exp, mix cost
 * and per-level growth. All of these derived values depend on rarity and rank and come from the
 * Master accessors, so the getters return defaults until Parse has run. The level-related getters
 * query the master level table again on each access.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#region フラグメンツデータ
/// <summary>
/// フラグメンツインスタンスデータ
/// </summary>
public class QmaFragmentsData
{
	ulong m_SerialId;
	uint m_FragmentsId;
	/// <summary>
	/// Level starts at 1, so a fragment parsed without a level key still reads as level 1.
	/// </summary>
	int m_Level = 1;
	int m_Rank;
	uint m_hp;
	uint m_atk;
	uint m_def;
	uint m_tec;
	uint m_mnd;
	uint m_bonusHp;
	uint m_bonusAtk;
	uint m_bonusDef;
	uint m_bonusTec;
	uint m_bonusMnd;
	uint m_Exp;
	uint m_nextExp;
	uint m_nextMax;
	bool m_SenarioOpen;
	bool m_SenarioRead;
	System.DateTime m_getDate = System.DateTime.Now;
	/// <summary>
	/// Stays CharaId.Invalid unless equip_chara_id is present.
	/// </summary>
	QmaEnums.CharaId m_equipCharaid = QmaEnums.CharaId.Invalid;
	bool m_Locked = false;
	List<uint> skill = new List<uint>();
	int m_maxLevel = 0;
	uint m_mixExp = 0;
	uint m_mixCost = 0;
	uint m_sellPrice = 0;

	QmaTableTypes.FragmentsDetail m_detail = new QmaTableTypes.FragmentsDetail();

	//レベルアップ時の上昇ステータス（float値を保持する用）
	FragmentsLevelupStatusInfoFloat m_lvUpStatusInfo = new FragmentsLevelupStatusInfoFloat ();

	//経験値倍率
	float m_limitBreakExpRate = 0.0f;


	//ゲッター
	public ulong SerialId { get { return m_SerialId; } }
	public uint FragmentsId { get { return m_FragmentsId; } }
	public QmaTableTypes.FragmentsDetail Detail { get { return m_detail; } }

	public List<uint> SkillDetails { get { return GetAllSkillList(); } }
	public uint Exp { get { return m_Exp; } }
	public uint NextExp { get { return m_nextExp; } }
	public uint NextMax { get { return m_nextMax; } }
	public uint NeedTotalExpCurrentLevel { 
			get{
			// Looks up the common level table by the stored level, whereas NeedTotalExpNextLevel
			// looks it up by current exp.
			QmaTableTypes.CommonLevelDetail cDetail = Master.CommonLevelAccessor.Find((uint)m_Level);
			return cDetail.need_exp;
		} 
	}
	public uint NeedTotalExpNextLevel { 
		get{ 
			QmaTableTypes.CommonLevelDetail cDetail = Master.CommonLevelAccessor.GetNextDetail(m_Exp);
			return cDetail.need_exp;
		} 
	}
	public int Level { get { return m_Level; } }

	/// <summary>
	/// Skill level comes from the master entry of the first skill only, and is 0 when there are no
	/// skills.
	/// </summary>
	public int SkillLevel { get { return (skill.Count > 0) ? (int)Master.SkillAccessor.Find(skill[0]).level : 0; } }
	public int LevelMax { get { return m_maxLevel; } }
	public int SkillLevelMax {
		get {
			int[] SKILL_LEVEL_MAX = new int[]{ 3, 4, 5, 6, 8 };
			// Indexed by the rarity's integer value: value 0 gives 3 and value 4 gives 8, so only
			// five rarity values are covered.
			return SKILL_LEVEL_MAX[(int)m_detail.rarity];
		}
	}
	public int Rank { get { return m_Rank; } }

	public bool SenarioOpen { get { return m_SenarioOpen; } }
	public bool SenarioRead { get { return m_SenarioRead; } }

	public uint Hp { get { return m_hp; } }
	public uint Atk { get { return m_atk; } }
	public uint Def { get { return m_def; } }
	public uint Tec { get { return m_tec; } }
	public uint Mnd { get { return m_mnd; } }

	public uint BonusHp { get { return m_bonusHp; } }
	public uint BonusAtk { get { return m_bonusAtk; } }
	public uint BonusDef { get { return m_bonusDef; } }
	public uint BonusTec { get { return m_bonusTec; } }
	public uint BonusMnd { get { return m_bonusMnd; } }

	/// <summary>
	/// Rank 2 gives the name followed by "+2", and rank 0 still appends "+0".
	/// </summary>
	public string NameWithRank { get { return m_detail.name + "+" + m_Rank; } }

	public bool Locked { get { return m_Locked; } }

	public List<uint> GetAllSkillList()
	{
		return skill;
	}

	public uint CalcLv(uint _exp)
	{
		var detail = Master.CommonLevelAccessor.FindFromExp(_exp);		//レベル情報
		// The level taken from the exp table is clamped to LevelMax: exp that reaches table level
		// 50 with a LevelMax of 40 returns 40.
		return System.Math.Min(detail.level, (uint)LevelMax);
	}

	public uint NeedMagica
	{
		get{
			return m_mixCost;
		}
	}

	public uint MixExp
	{
		get{
			return m_mixExp;
		}
	}
	public uint SellPrice
	{
		get{
			return m_sellPrice;
		}
	}

	public System.DateTime GetTime {
		get{
			return m_getDate;
		}
	}

	public FragmentsLevelupStatusInfoFloat LvUpStatusInfo {
		get
		{
			return this.m_lvUpStatusInfo;
		}
	}

	public float LimitBreakExpRate{get{return m_limitBreakExpRate;}}

	//装備者ゲッター
	public QmaEnums.CharaId EquipCharaId
	{
		get
		{
			return m_equipCharaid;
		}
	}

	//解析
	public void Parse(object _obj)
	{
		Dictionary<string, object> block = _obj as Dictionary<string, object>;

		// Each key is optional, and an absent key leaves its field at the previous or default
		// value, so a second Parse can update only part of the fragment.
		if (block.ContainsKey("serial_id"))
		{
			m_SerialId = ulong.Parse(block["serial_id"] + "");
		}

		if (block.ContainsKey("fragments_id"))
		{
			m_FragmentsId = uint.Parse(block["fragments_id"] + "");
		}

		if (block.ContainsKey("level"))
		{
			m_Level = int.Parse(block["level"] + "");
		}

		if (block.ContainsKey("rank"))
		{
			m_Rank = int.Parse(block["rank"] + "");
		}

		if (block.ContainsKey("hp"))
		{
			m_hp = uint.Parse(block["hp"] + "");
		}

		if (block.ContainsKey("atk"))
		{
			m_atk = uint.Parse(block["atk"] + "");
		}

		if (block.ContainsKey("def"))
		{
			m_def = uint.Parse(block["def"] + "");
		}

		if (block.ContainsKey("tec"))
		{
			m_tec = uint.Parse(block["tec"] + "");
		}

		if (block.ContainsKey("mnd"))
		{
			m_mnd = uint.Parse(block["mnd"] + "");
		}

		if (block.ContainsKey("bonus_hp"))
		{
			m_bonusHp = uint.Parse(block["bonus_hp"] + "");
		}

		if (block.ContainsKey("bonus_atk"))
		{
			m_bonusAtk = uint.Parse(block["bonus_atk"] + "");
		}

		if (block.ContainsKey("bonus_def"))
		{
			m_bonusDef = uint.Parse(block["bonus_def"] + "");
		}

		if (block.ContainsKey("bonus_tec"))
		{
			m_bonusTec = uint.Parse(block["bonus_tec"] + "");
		}

		if (block.ContainsKey("bonus_mnd"))
		{
			m_bonusMnd = uint.Parse(block["bonus_mnd"] + "");
		}

		if (block.ContainsKey("exp"))
		{
			m_Exp = uint.Parse(block["exp"] + "");
		}

		if (block.ContainsKey("next_exp"))
		{
			m_nextExp = uint.Parse(block["next_exp"] + "");
		}

		if (block.ContainsKey("next_max"))
		{
			m_nextMax = uint.Parse(block["next_max"] + "");
		}

		if (block.ContainsKey("scenario_open"))
		{
			m_SenarioOpen = (int.Parse(block["scenario_open"] + "") != 0);
		}

		if (block.ContainsKey("scenario_read"))
		{
			m_SenarioRead = (int.Parse(block["scenario_read"] + "") != 0);
		}

		if (block.ContainsKey("get_date"))
		{
			m_getDate = System.DateTime.ParseExact(block["get_date"] + "", "yyyy-MM-dd HH:mm:ss", null);
		}

		if (block.ContainsKey("lock")) {
			// Only exactly 1 locks and any other number unlocks, while the scenario flags treat
			// any nonzero value as true.
			m_Locked = (uint.Parse(block ["lock"] + "") == 1) ? true : false;
		}

		if (block.ContainsKey("equip_chara_id")) {
			m_equipCharaid = (QmaEnums.CharaId)System.Enum.Parse (typeof(QmaEnums.CharaId), block ["equip_chara_id"] + "");
		}

		if (block.ContainsKey("skill"))
		{
			// The skill list is replaced only when the skill key is present, and the ids keep
			// their incoming order.
			skill.Clear();
			var skills = block["skill"] as IList;
			for (int i = 0; i < skills.Count; ++i)
			{
				Dictionary<string, object> skillblock = skills[i] as Dictionary<string, object>;
				var skillId = uint.Parse(skillblock["skill_id"] + "");
				var mskill = Master.SkillAccessor.Find(skillId);
				skill.Add(skillId);
			}
		}
		// The detail must be fetched before the sell-price, limit-break and exp steps below,
		// because each of them reads m_detail.rarity.
		m_detail = Master.FragmentsAccessor.Find( m_FragmentsId);
		m_sellPrice = (uint)getSellPriceRarity();
		//最大はいくつか？
		var limitBreakDetail = Master.FragmentsLimitBreakAccessor.Find ((uint)m_detail.rarity, (uint)Rank);
		// The maximum level comes from the limit-break row for this rarity and the current rank.
		m_maxLevel = (int)limitBreakDetail.max_level;

		//基本経験値
		float rarityExp = getExpRarity();
		//経験値割合
		float rate = 0.19999999f;
		//限界突破レート
		m_limitBreakExpRate = getLimitBreakLevelRate();
		//魔法陣で使う
		float mixlate = rarityExp + (float)m_Exp * rate;
		// Mix exp is the rarity base plus just under a fifth of the current exp; a Rare with 0 exp
		// gets 240 and a Normal with 0 exp gets 80.
		m_mixExp = (UtilsMath.FloorToUintParam(mixlate));

		//魔法陣で使う
		float bonus = 5.0f;
		float currentLevel =(float)m_Level;
		// Cost is (level / max level + 5) times mix exp: level 10 of 40 with a mix exp of 240
		// gives (0.25 + 5) × 240 = 1260.
		m_mixCost = (UtilsMath.FloorToUintParam((currentLevel/m_maxLevel + bonus) * (float)m_mixExp));

		//全ての限界を突破してる体で割る
		uint absLevelMax = Master.FragmentsLimitBreakAccessor.Find ((uint)m_detail.rarity,4).max_level;
		// Growth per level is spread over the max level of the rank-4 row, so it does not change
		// with the current rank: min 100, max 500 and a max level of 81 give 5 per level.
		m_lvUpStatusInfo.Atk = (m_detail.max_atk - m_detail.min_atk) / (float)(absLevelMax - 1);
		m_lvUpStatusInfo.Def = (m_detail.max_def - m_detail.min_def) / (float)(absLevelMax - 1);
	}

	public float getExpRarity(){
		//レアリティ値
		float exchangeExp = 0.0f;
		// The base values are multiples of 80 (1, 3, 12, 50 and 100 times, rising with rarity),
		// and any other rarity gives 0.
		switch (m_detail.rarity) {
		case QmaEnums.Rarity.Normal:
			exchangeExp = 80;
			break;
		case QmaEnums.Rarity.Rare:
			exchangeExp = 80 * 3;
			break;
		case QmaEnums.Rarity.SuperRare:
			exchangeExp = 80 * 12;
			break;
		case QmaEnums.Rarity.SuperSuperRare:
			exchangeExp = 80 * 50;
			break;
		case QmaEnums.Rarity.UltimateRare:
			exchangeExp = 80 * 100;	//タネを基準とした場合のNormalに相当する倍率からシミュレートしています。
			break;
		default:
			break;	
		}
		return exchangeExp;
	}

	public float getLimitBreakLevelRate(){
		float exchangeExp = 0.0f;
		// Ranks 0 to 4 map to 100, 105, 110, 120 and 140, and any other rank gives 0.
		if (Rank == 0)
			exchangeExp = 100.0f;
		else if (Rank == 1)
			exchangeExp = 105.0f;
		else if (Rank == 2)
			exchangeExp = 110.0f;
		else if (Rank == 3)
			exchangeExp = 120.0f;
		else if (Rank == 4)
			exchangeExp = 140.0f;
		return exchangeExp;
	}

	public float getSellPriceRarity(){
		//レアリティ値
		float exchangeCoin = 0.0f;
		switch (m_detail.rarity) {
		case QmaEnums.Rarity.Normal:
			exchangeCoin = 10f;
			break;
		case QmaEnums.Rarity.Rare:
			exchangeCoin = 30f;
			break;
		case QmaEnums.Rarity.SuperRare:
			exchangeCoin = 60f;
			break;
		case QmaEnums.Rarity.SuperSuperRare:
			exchangeCoin = 120f;
			break;
		case QmaEnums.Rarity.UltimateRare:
			exchangeCoin = 500f;	
			break;
		default:
			break;
		}
		//魔法陣めんどくさいから限界突破段数に合わせて直接するよ
		if (Rank != 0)
			exchangeCoin = exchangeCoin * (Rank + 1);	//限界突破
		// A Rare at rank 2 sells for 30 × 3 = 90, while rank 0 keeps the base price.
		return exchangeCoin;
	}




	//--------------------------------------------------
	// 裏側
	//--------------------------------------------------

	/// <summary>
	/// レベル割合取得
	/// </summary>
	/// <returns></returns>
	private float getLevelRate()
	{
		if (Level <= 1)
			return 0.0f;
		if (Level >= LevelMax)
			return 1.0f;
		return (float)(Level - 1) / (float)(LevelMax - 1);
	}

	/// <summary>
	/// 値算出
	/// </summary>
	/// <returns></returns>
	private uint calcValue(float _rate, uint _min, uint _max)
	{
		if (_rate <= 0.0f)
			return _min;
		if (_rate >= 1.0f)
			return _max;
		return UtilsMath.FloorToUintParam(_min + (_max - _min) * _rate);
	}
}
#endregion フラグメンツデータ
