/*
 * Holds one owned weapon as delivered by the server and derives a few values from it. Parse copies
 * only the keys present in the payload onto the fields, so calling it again on the same instance
 * merges into the earlier values. It then always looks up the master weapon record by weapon ID
 * and the status record through that record's base ID, and sets sell price, mix cost and
 * fragment-merge cost. Properties are read-only views; Skill and SkillLock expose the live lists,
 * while GetAllSkillList returns a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weapon インスタンスデータ.
/// </summary>
public class QmaWeaponInstanceData
{
	/// <summary>コンストラクタ.</summary>
	public QmaWeaponInstanceData() : base() { }

	//
	// 【MEMBER】
	//

	/// <summary>シリアルID.</summary>
	private ulong m_SerialId = 0;
	/// <summary>武器ID.</summary>
	private uint m_WeaponId = 0;
	/// <summary>基本武器ID.</summary>
	private uint m_WeaponBaseId = 0;

	/// <summary>レベル.</summary>
	private uint m_Level = 0;
	/// <summary>HP.</summary>
	private uint m_Hp = 0;
	/// <summary>攻撃力.</summary>
	private uint m_Atk = 0;
	/// <summary>防御力.</summary>
	private uint m_Def = 0;
	/// <summary>反応. </summary>
	private uint m_Tec = 0;
	/// <summary>心眼. </summary>
	private uint m_Mnd = 0;

	/// <summary>HP(継承分). </summary>
	private uint m_BonusHp = 0;
	/// <summary>攻撃力(継承分). </summary>
	private uint m_BonusAtk = 0;
	/// <summary>防御力(継承分). </summary>
	private uint m_BonusDef = 0;
	/// <summary>反応(継承分). </summary>
	private uint m_BonusTec = 0;
	/// <summary>心眼(継承分). </summary>
	private uint m_BonusMnd = 0;

	/// <summary>HP(サブステ分). </summary>
	private uint m_SubHp = 0;
	/// <summary>攻撃力(サブステ分). </summary>
	private uint m_SubAtk = 0;
	/// <summary>防御力(サブステ分). </summary>
	private uint m_SubDef = 0;
	/// <summary>反応(サブステ分). </summary>
	private uint m_SubTec = 0;
	/// <summary>心眼(サブステ分). </summary>
	private uint m_SubMnd = 0;

	/// <summary>
	/// Slot capacity as sent in max_skill; EmptySkillSlotNum compares it with the number of skill
	/// entries.
	/// </summary>
	private uint m_maxSkill = 0;

	/// <summary>取得日時. </summary>
	private DateTime m_getDate = DateTime.Now;
	/// <summary>ロック状態. </summary>
	private bool m_Locked = false;
	/// <summary>装備武器アバターに装着されているか。</summary>
	private global::QmaEnums.CharaId m_equipCharaid = global::QmaEnums.CharaId.Invalid;

	/// <summary>スキルID配列.</summary>
	private List<uint> m_skill = new List<uint>();

	/// <summary>
	/// Per-entry lock flags parsed from skill_lock; nothing ties their count to the skill list.
	/// </summary>
	private List< bool > skillLock  = new List<bool>();

	/// <summary>詳細情報 . </summary>
	private QmaTableTypes.WeaponDetail m_detail = default( QmaTableTypes.WeaponDetail );
	/// <summary>詳細情報 . </summary>
	private QmaTableTypes.WeaponStatusDetail m_detailStatus = default( QmaTableTypes.WeaponStatusDetail );

	/// <summary>売値. </summary>
	private uint m_SellPrice = 0;

	/// <summary>ミックス費用 </summary>
	private uint m_mixCost = 0;

	///<summary> 断片合成費用 </summary>
	private uint m_fragmentsMargeCost = 0;

	//
	// 【METHOD】
	//

	/// <summary>
	/// インスタンス解析.
	/// </summary>
	/// <param name="_obj">オブジェクト.</param>
	public void Parse( object _obj )
	{
		Dictionary<string, object> obj = _obj as Dictionary<string, object>;
		// Each value is turned into text by concatenating string.Empty, which yields an empty
		// string for null, so a key present with a null value makes Parse throw a FormatException;
		// a non-dictionary argument leaves obj null and throws at the first ContainsKey.
		if(obj.ContainsKey("serial_id")) m_SerialId = ulong.Parse( obj["serial_id"] + string.Empty );
		if(obj.ContainsKey("weapon_id")) m_WeaponId = uint.Parse( obj["weapon_id"] + string.Empty );
		if(obj.ContainsKey("weapon_base_id")) m_WeaponBaseId = uint.Parse( obj["weapon_base_id"] + string.Empty );
		if(obj.ContainsKey("level")) m_Level = uint.Parse( obj["level"] + string.Empty );
		if(obj.ContainsKey("hp")) m_Hp = uint.Parse( obj["hp"] + string.Empty );
		if(obj.ContainsKey("atk")) m_Atk = uint.Parse( obj["atk"] + string.Empty );
		if(obj.ContainsKey("def")) m_Def = uint.Parse( obj["def"] + string.Empty );
		if(obj.ContainsKey("tec")) m_Tec = uint.Parse( obj["tec"] + string.Empty );
		if(obj.ContainsKey("mnd")) m_Mnd = uint.Parse( obj["mnd"] + string.Empty );
		if(obj.ContainsKey("bonus_hp")) m_BonusHp = uint.Parse( obj["bonus_hp"] + string.Empty );
		if(obj.ContainsKey("bonus_atk")) m_BonusAtk = uint.Parse( obj["bonus_atk"] + string.Empty );
		if(obj.ContainsKey("bonus_def")) m_BonusDef = uint.Parse( obj["bonus_def"] + string.Empty );
		if(obj.ContainsKey("bonus_tec")) m_BonusTec = uint.Parse( obj["bonus_tec"] + string.Empty );
		if(obj.ContainsKey("bonus_mnd")) m_BonusMnd = uint.Parse( obj["bonus_mnd"] + string.Empty );
		if(obj.ContainsKey("sub_hp")) m_SubHp = uint.Parse( obj["sub_hp"] + string.Empty );
		if(obj.ContainsKey("sub_atk")) m_SubAtk = uint.Parse( obj["sub_atk"] + string.Empty );
		if(obj.ContainsKey("sub_def")) m_SubDef = uint.Parse( obj["sub_def"] + string.Empty );
		if(obj.ContainsKey("sub_tec")) m_SubTec = uint.Parse( obj["sub_tec"] + string.Empty );
		if(obj.ContainsKey("sub_mnd")) m_SubMnd = uint.Parse( obj["sub_mnd"] + string.Empty );
		if(obj.ContainsKey("max_skill")) m_maxSkill = uint.Parse( obj["max_skill"] + string.Empty );
		// get_date must match yyyy-MM-dd HH:mm:ss exactly, read with the current culture because
		// the provider is null; when the key is absent, the field keeps the time of construction
		// from DateTime.Now.
		if(obj.ContainsKey("get_date")) m_getDate = DateTime.ParseExact(obj["get_date"] + string.Empty, "yyyy-MM-dd HH:mm:ss", null);
		// Only the value 1 locks the weapon; 0, 2 or any other non-negative number unlocks it, and
		// a negative number throws in uint.Parse.
		if(obj.ContainsKey("lock")) m_Locked = uint.Parse( obj["lock"] + string.Empty ) == 1 ? true : false;
		if(obj.ContainsKey("equip_chara_id")) m_equipCharaid = (QmaEnums.CharaId)Enum.Parse(typeof(QmaEnums.CharaId),obj["equip_chara_id"] + string.Empty);
		
		// The skill list is cleared and rebuilt only when the key is present; each element must be
		// a dictionary carrying skill_id, and the order is kept as sent.
		if(obj.ContainsKey("skill")) {
			m_skill.Clear(); 
			var t = obj["skill"] as IList;
			for (int i = 0; i < t.Count; i++) {
				var skillObject = t[i] as Dictionary<string, object>;
				m_skill.Add( uint.Parse( skillObject["skill_id"] + string.Empty ) ); 
			} 
		}

		if(obj.ContainsKey("skill_lock")) {
			skillLock.Clear(); 
			var t = obj["skill_lock"] as IList;
			for (int i = 0; i < t.Count; i++) {
				var skillLockObject = t[i] as Dictionary<string, object>;
                // Any non-zero lock value counts as locked: 1 or 2 give true, and 0 gives false.
                skillLock.Add(int.Parse(skillLockObject["lock"] + string.Empty) != 0); 
			} 
		}

		// Runs on every Parse, even when weapon_id was absent, in which case the ID kept from
		// before (0 on a fresh instance) is looked up.
		m_detail = Master.WeaponAccessor.Find( m_WeaponId );
		// The status record is keyed by the base ID in the master record, not by the
		// weapon_base_id field read from the payload.
		m_detailStatus = Master.WeaponStatusAccessor.Find( m_detail.weapon_base_id );

		// Sell price comes from the master record, not from the payload.
		m_SellPrice = m_detail.sell;

		// Mix cost is fixed at 100 for every weapon.
		m_mixCost = 100;

		// The fragment-merge cost tier follows how many skills the weapon now has: 0 skills picks
		// the first tier, 3 picks the fourth, and 5 picks the fifth-plus tier; with six or more,
		// no branch matches and the field keeps its previous value.
		if( m_skill.Count	== 0) m_fragmentsMargeCost = (uint)QmaEnums.WeaponFragmentsCompositePriceSetting.WeaponFragmentsComposite1st;
		else if( m_skill.Count	== 1) m_fragmentsMargeCost = (uint)QmaEnums.WeaponFragmentsCompositePriceSetting.WeaponFragmentsComposite2nd;
		else if( m_skill.Count	== 2) m_fragmentsMargeCost = (uint)QmaEnums.WeaponFragmentsCompositePriceSetting.WeaponFragmentsComposite3rd;
		else if( m_skill.Count	== 3) m_fragmentsMargeCost = (uint)QmaEnums.WeaponFragmentsCompositePriceSetting.WeaponFragmentsComposite4th;
		else if( m_skill.Count	== 4) m_fragmentsMargeCost = (uint)QmaEnums.WeaponFragmentsCompositePriceSetting.WeaponFragmentsComposite5th;
		else if( m_skill.Count	== 5) m_fragmentsMargeCost = (uint)QmaEnums.WeaponFragmentsCompositePriceSetting.WeaponFragmentsComposite5thPlus;
	}

	//
	// PROPERTY
	//

	/// <summary>シリアルID.</summary>
	public ulong SerialId { get { return m_SerialId; } }
	/// <summary>武器ID.</summary>
	public uint WeaponId { get { return m_WeaponId; } }
	/// <summary>基本武器ID.</summary>
	public uint WeaponBaseId { get { return m_WeaponBaseId; } }

	/// <summary>レベル.</summary>
	public uint level { get { return m_Level; } }
	/// <summary>HP.</summary>
	public uint Hp { get { return m_Hp; } }
	/// <summary>攻撃力.</summary>
	public uint Atk { get { return m_Atk; } }
	/// <summary>防御力.</summary>
	public uint Def { get { return m_Def; } }
	/// <summary>反応. </summary>
	public uint Tec { get { return m_Tec; } }
	/// <summary>心眼. </summary>
	public uint Mnd { get { return m_Mnd; } }

	/// <summary>HP(継承分). </summary>
	public uint BonusHp { get { return m_BonusHp; } }
	/// <summary>攻撃力(継承分). </summary>
	public uint BonusAtk { get { return m_BonusAtk; } }
	/// <summary>防御力(継承分). </summary>
	public uint BonusDef { get { return m_BonusDef; } }
	/// <summary>反応(継承分). </summary>
	public uint BonusTec { get { return m_BonusTec; } }
	/// <summary>心眼(継承分). </summary>
	public uint BonusMnd { get { return m_BonusMnd; } }

	/// <summary>HP(サブステ分). </summary>
	public uint SubHp { get { return m_SubHp; } }
	/// <summary>攻撃力(サブステ分). </summary>
	public uint SubAtk { get { return m_SubAtk; } }
	/// <summary>防御力(サブステ分). </summary>
	public uint SubDef { get { return m_SubDef; } }
	/// <summary>反応(サブステ分). </summary>
	public uint SubTec { get { return m_SubTec; } }
	/// <summary>心眼(サブステ分). </summary>
	public uint SubMnd { get { return m_SubMnd; } }

  	/// <summary>
  	/// The max_skill value from the payload, not the number of skills the weapon currently has.
  	/// </summary>
  	public uint MaxSkill { get { return m_maxSkill; } }
	/// <summary>
	/// Clamps max_skill minus the skill count into 0..max_skill: with max_skill 4 and one skill the
	/// result is 3, and with max_skill 2 and three skills the difference -1 becomes 0.
	/// </summary>
	public uint EmptySkillSlotNum { get { return   (uint) Mathf.Clamp( (int) m_maxSkill - m_skill.Count ,0 , (int)m_maxSkill ); } }

	/// <summary>取得日時. </summary>
	public DateTime GetTime { get { return m_getDate; } }
	/// <summary>ロック状態. </summary>
	public bool Locked { get { return m_Locked; } }
	/// <summary>スキル配列. </summary>
	public List< uint > Skill{ get { return m_skill; } }
	//スキルロックの配列
	public List<bool> SkillLock{ get { return skillLock; } }
	/// <summary>売値. </summary>
	public uint SellPrice { get { return m_SellPrice; } }
	/// <summary>ミックス費用.</summary>
	public uint MixCost { get { return m_mixCost; } }
	/// <summary>詳細情報. </summary>
	public QmaTableTypes.WeaponDetail Detail { get { return m_detail; } }
	/// <summary>詳細情報. </summary>
	public QmaTableTypes.WeaponStatusDetail DetailStatus { get { return m_detailStatus; } }
	/// <summary>アバターに装着されているか。 </summary>
	public QmaEnums.CharaId  EquipCharaId { get { return m_equipCharaid; } }

	/// <summary>スキル配列(*List<>*).</summary>
	public List< uint > GetAllSkillList() {
		// Returns a fresh copy, so callers may change it without affecting the weapon; Skill, by
		// contrast, hands out the internal list.
		List< uint > array = new List< uint >();
		array.AddRange( m_skill );
		return array;
	}

	/// <summary>断片合成費用.</summary>
	public uint FragmentsMargeCost { get { return m_fragmentsMargeCost; } }

	/// <summary>
	/// 断片合成に合格しますか？
	/// </summary>
	public bool IsCombinePermit() {
		// Returns true for every weapon; no field is consulted.
		return true;
	}
}
