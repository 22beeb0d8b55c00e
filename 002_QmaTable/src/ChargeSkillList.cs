/*
 * Tracks charged skills per (condition, effect type) pair, each with a count and an accumulated or
 * maximum effect. AddWrongClear adds capped wrong-clear charges and records their keys in a side
 * list so that RemoveWrongClear can drop them all at once. AddCountdown and AddSpCountdown count
 * up Decrement entries, and DecrementChargeCount counts them down until they are removed at zero.
 * Serialize and Deserialize round-trip the entries and rebuild the side list from each entry's
 * type; activateGuts is not saved, and RoomStart resets it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChargeSkillList
{

	public enum Type
	{
		WrongClear	= 0,
		Decrement	= 1,
		SpSkill		= 2,
	}

	/// <summary>
	/// Upper bound on charge_cnt for wrong-clear charges; AddCountdown does not apply it.
	/// </summary>
	private static uint CHARGE_MAX = 30;

	public class Info
	{
		public QmaEnums.SkillConditionType	condition;
		public QmaEnums.SkillEffectType		effect_type;
		public Type		type;
		public uint		charge_cnt;
		public int		effect;
	}

	// チャージスキルリスト
	private Dictionary< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, Info > m_Skills;
	// 不正解阻止リスト
	private List< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType > > m_WrongClearList;

	private Dictionary< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, uint > m_SpSkill;

	private bool    m_ActivateGuts;


	public ChargeSkillList ( )
	{
		m_Skills = new Dictionary< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, Info >();
		m_WrongClearList = new List< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType > >();
		m_ActivateGuts = false;
	}

	public bool activateGuts {
		get { return m_ActivateGuts; }
		set { m_ActivateGuts = value; }
	}

	public Dictionary< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, Info > skills {
		get { return m_Skills; }
	}

	// ルーム開始時の処理
	public void RoomStart()
	{
		m_ActivateGuts = false;
	}


	// 不正解阻止目カウント追加
	public void AddWrongClear( QmaEnums.SkillConditionType condition, QmaEnums.SkillEffectType type, uint level, int effect )
	{
		var key = new Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >( condition, type );
		Info info = null;
		// An existing entry keeps its type and is not added to m_WrongClearList again, even if it
		// was created as a Decrement entry.
		if( m_Skills.ContainsKey( key ) )
		{
			info = m_Skills[key];
		}
		else
		{
			info = new Info();
			info.condition	= condition;
			info.effect_type	= type;
			info.type		= Type.WrongClear;
			m_Skills.Add( key, info );
			m_WrongClearList.Add( key );
		}


		// Clamps the added level to the room left under CHARGE_MAX: with charge_cnt 25, level 10
		// and effect 4, only 5 is added, making 30, and effect grows by 20.
		uint remain = CHARGE_MAX - info.charge_cnt;
		uint chargemable = level > remain ? remain : level;
		info.charge_cnt += chargemable;
		info.effect += (int)chargemable * effect;
	}

	public void AddCountdown( QmaEnums.SkillConditionType condition, QmaEnums.SkillEffectType type, uint count )
	{
		var key = new Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >( condition, type );
		AddCountdown( key, count );
	}

	public void AddCountdown( Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType > key, uint count )
	{
		Info info;
		if( m_Skills.ContainsKey( key ) )
		{
			info = m_Skills[key];
		}
		else
		{
			info = new Info();
			info.condition	= key.Item1;
			info.effect_type	= key.Item2;
			info.type		= Type.Decrement;
			info.effect		= 0;
			m_Skills.Add( key, info );
		}

		// No cap is applied here, unlike in AddWrongClear.
		info.charge_cnt += count;
	}

	public void AddSpCountdown( Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType > key, int effect )
	{
		Info info;
		// A repeat call keeps the count and raises effect to the larger value, so calls with 5 and
		// then 3 leave effect 5 and charge_cnt 1.
		if( m_Skills.ContainsKey( key ) )
		{
			info = m_Skills[ key ];
			if( info.effect < effect)
				info.effect = effect;
		}
		else
		{
			info = new Info();
			info.charge_cnt		= 1;
			info.condition		= key.Item1;
			info.effect_type	= key.Item2;
			info.type			= Type.Decrement;
			info.effect			= effect;
			m_Skills.Add( key, info );
		}
	}


	public void RemoveSpCountdown()
	{
		// Each SP key loses one charge only if it is present, which avoids the exception
		// DecrementChargeCount throws for a missing key.
		if( m_Skills.ContainsKey( SkillKeys.KEY_SP_DAMAGE_BLOCK ) )
		{
			DecrementChargeCount( SkillKeys.KEY_SP_DAMAGE_BLOCK );
		}

		if( m_Skills.ContainsKey( SkillKeys.KEY_SP_DAMAGE_REFLECTION ) )
		{
			DecrementChargeCount( SkillKeys.KEY_SP_DAMAGE_REFLECTION );
		}
	}

	// ターン終了時に呼び出す
	public void RemoveWrongClear()
	{
		for( var i = 0; i < m_WrongClearList.Count; ++i )
		{
			// Entries created by AddCountdown stay, because only AddWrongClear and Deserialize
			// record keys in this list.
			m_Skills.Remove( m_WrongClearList[i] );
		}
		m_WrongClearList.Clear();
	}

	public uint GetChargeCount( Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType > key )
	{
		if( m_Skills.ContainsKey( key ) )
		{
			return m_Skills[ key ].charge_cnt;
		}
		// Absent keys count as zero, which matches an entry removed after its last decrement.
		return 0;
	}

	public void DecrementChargeCount( Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType > key )
	{
		if( m_Skills.ContainsKey( key ) )
		{
			// Only Decrement entries may count down; wrong-clear entries are removed in bulk by
			// RemoveWrongClear, so decrementing one, or a missing key, throws ArgumentException.
			if( m_Skills[ key ].type == Type.Decrement )
			{
				m_Skills[ key ].charge_cnt--;
				// Removing the entry at zero means GetChargeCount and ContainsKey checks no longer
				// treat a spent skill as held.
				if( m_Skills[ key ].charge_cnt == 0 )
				{
					m_Skills.Remove( key );
				}
			}
			else
			{
				// 減らせない
				throw new System.ArgumentException();
			}
		}
		else
		{
			throw new System.ArgumentException();
		}
	}

	#region Serialize
	public string Serialize()
	{
		var list = new List<object>();
		foreach( var keyInfo  in m_Skills )
		{
			var info = keyInfo.Value;

			var dic = new Dictionary<string, object>();
			dic.Add( "c", (int)info.condition );
			dic.Add( "et", (int)info.effect_type );
			dic.Add( "t", (int)info.type );
			dic.Add( "cc", (int)info.charge_cnt );
			dic.Add( "e", (int)info.effect );

			list.Add( dic );
		}
			
		return MiniJSON.Json.Serialize( list );
	}
		
	public void Deserialize( string data )
	{
		m_Skills.Clear();
		m_WrongClearList.Clear();
			
		List<object> json = MiniJSON.Json.Deserialize( data ) as List<object>;
			
		for( var i = 0; i < json.Count; ++i )
		{
			var obj = json[i] as Dictionary<string, object>;

			var info = new Info();
			info.condition 			= (QmaEnums.SkillConditionType)System.Enum.Parse( typeof(QmaEnums.SkillConditionType), obj["c"].ToString() );
			info.effect_type 		= (QmaEnums.SkillEffectType)System.Enum.Parse( typeof(QmaEnums.SkillEffectType), obj["et"].ToString() );
			info.type				= (Type)System.Enum.Parse( typeof(Type), obj["t"].ToString() );
			info.charge_cnt			= uint.Parse( obj["cc"].ToString() );
			info.effect				= int.Parse( obj["e"].ToString() );

			var key = new Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >( info.condition, info.effect_type );
			m_Skills.Add( key, info );

			// Rebuilds m_WrongClearList so that RemoveWrongClear still finds the wrong-clear
			// entries after a load.
			if( Type.WrongClear == info.type )
			{
				m_WrongClearList.Add( key );
			}
		}
	}
	#endregion

}
