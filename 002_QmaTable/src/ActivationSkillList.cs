/*
 * Collects the skill activations of a battle and indexes each one three ways: in insertion order
 * in allList, by its (condition, effect type) pair in typeList, and by that same pair per
 * originating member in memberList. Add, Clear and Deserialize keep the three views in step, so an
 * entry added through Add or Deserialize appears in all of them. The lookup and PickHi methods
 * read the indexes. The Filter methods walk allList and build a fresh list through Add. Serialize
 * and Deserialize round-trip allList through MiniJSON, and Deserialize then rebuilds both indexes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActivationSkillList
{
	/// <summary>
	/// Groups entries by their (condition, effect type) pair across all members; Add and
	/// Deserialize create a list together with its first entry, so each key they store maps to a
	/// non-empty list.
	/// </summary>
	public Dictionary< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, List< BattleSkillInfo > > typeList;
	/// <summary>
	/// One dictionary per originating member, indexed by idxOriginMember; the constructor allocates
	/// four, so Add and Deserialize need that index to be 0 to 3.
	/// </summary>
	public Dictionary< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, List< BattleSkillInfo > >[] memberList;

	/// <summary>
	/// Every added entry in order, including ones whose activationType is NoActivation; Serialize
	/// and the Filter methods read this list.
	/// </summary>
	public SerializableList< BattleSkillInfo > allList;


	public ActivationSkillList()
	{
		typeList = new Dictionary<  Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, List<BattleSkillInfo> >();
		memberList = new Dictionary< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, List<BattleSkillInfo> >[4];
		for( var i = 0; i < memberList.Length; ++i )
		{
			memberList[i] = new Dictionary< Qma.Tuple< QmaEnums.SkillConditionType, QmaEnums.SkillEffectType >, List<BattleSkillInfo> >();
		}
		allList = new SerializableList<BattleSkillInfo>();
	}

	/// <summary>
	/// Empties all three views together so the indexes never refer to entries dropped from allList.
	/// </summary>
	public void Clear()
	{
		allList.Clear ();
		typeList.Clear();
		for(int i = 0; i < memberList.Length; ++i)
		{
			memberList[i].Clear();
		}
	}

	public void Add( BattleSkillInfo info )
	{
		var key = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>( info.condition, info.effect_type );

		List<BattleSkillInfo> typeSkills = null;
		if( typeList.ContainsKey( key ) )
		{
			typeSkills = typeList[key];
		}
		else
		{
			typeSkills = new List<BattleSkillInfo>();
			typeList.Add( key, typeSkills );
		}
		typeSkills.Add( info );

		List<BattleSkillInfo> memberSkills;
		// The member index comes from a ushort, so a value of 4 or more throws
		// IndexOutOfRangeException here, after the entry has already been put in typeList.
		if( memberList[ (int)info.idxOriginMember ].ContainsKey( key ) )
		{
			memberSkills = memberList[ (int)info.idxOriginMember ][key];
		}
		else
		{
			memberSkills = new List<BattleSkillInfo>();
			memberList[ (int)info.idxOriginMember ].Add( key, memberSkills );
		}
		memberSkills.Add( info );

		allList.Add( info );
	}

	/// <summary>
	/// スキル発動総数をカウントする
	/// </summary>
	/// <returns>The count.</returns>
	public uint GetCountAll()
	{
		// Counts only entries that actually activated; three entries with one marked NoActivation
		// give 2, although typeList still holds all three.
		uint count = 0;
		for( int i = 0; i < allList.Count; ++i )
		{
			if( allList[ i ].activationType != SkillActivationType.NoActivation )
			{
				count++;
			}
		}
		return count;

	}

	public bool IsExists( QmaEnums.SkillConditionType condition, QmaEnums.SkillEffectType type )
	{
		var key = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>( condition, type );
		// Reports a pair as present even if all of its entries are NoActivation, because typeList
		// holds every added entry.
		return typeList.ContainsKey( key );
    }

    public bool IsExists( Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType> key )
    {
        return typeList.ContainsKey( key );
    }

    public bool IsExistsMember( int idxMember, QmaEnums.SkillConditionType condition, QmaEnums.SkillEffectType type )
	{
		var key = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>( condition, type );
		return memberList[ idxMember ].ContainsKey( key );
	}

	public List< BattleSkillInfo > GetEffectInfoList( QmaEnums.SkillConditionType condition, QmaEnums.SkillEffectType type )
	{
		var key = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>( condition, type );
		// Uses the dictionary indexer, so an absent pair throws KeyNotFoundException rather than
		// returning null; the list returned is the stored one, so changing it changes the index.
		return typeList[ key ];
	}

		
	/// <summary>
	/// Returns null when the pair is absent, otherwise the entry with the largest effect among all
	/// members.
	/// </summary>
	public BattleSkillInfo PickHiEffectInfo( QmaEnums.SkillConditionType condition, QmaEnums.SkillEffectType type )
	{
		var key = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>( condition, type );
		if( !IsExists( condition, type ) )
		{
			return null;
		}
		return PickHiEffect( typeList[key] );
	}

	/// <summary>
	/// Same as PickHiEffectInfo but limited to one member's entries; idxMember must be 0 to 3.
	/// </summary>
	public BattleSkillInfo PickHiEffectInfoMember( int idxMember, QmaEnums.SkillConditionType condition, QmaEnums.SkillEffectType type )
	{
		if( !IsExistsMember( idxMember, condition, type ) )
		{
			return null;
		}
		var key = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>( condition, type );
		return PickHiEffect( memberList[ idxMember ][ key ] );
	}
		
	/// <summary>
	/// Linear scan for the maximum effect; the strict comparison keeps the earliest of equal
	/// values, so effects 10, 30, 30 return the first 30. The list must be non-empty, which the
	/// callers ensure by checking that the key exists first.
	/// </summary>
	private BattleSkillInfo PickHiEffect( List< BattleSkillInfo > list )
	{
		var info = list[ 0 ];
		for( var j = 1; j < list.Count; ++j )
		{
			if( info.effect < list[j].effect )
			{
				info = list[j];
			}
		}
		return info;
	}
	
	/// <summary>
	/// Re-adds each entry of the other list through Add so this list's indexes are updated; the
	/// entry objects are shared, not copied.
	/// </summary>
	public void Merge( ActivationSkillList add )
	{
        for ( int i = 0; i < add.allList.Count; ++i )
        {
            this.Add( add.allList[ i ] );
        }

    }


	/// <summary>
	/// 指定された条件の効果のみのリストを作る
	/// </summary>
	/// <returns>The pass condition.</returns>
	/// <param name="condition">Condition.</param>
	public ActivationSkillList FilterPassCondition( QmaEnums.SkillConditionType condition )
	{
		// Skips NoActivation entries and rebuilds the result through Add, so its indexes cover
		// only the kept entries; the entries are shared with this list.
		var pass = new ActivationSkillList();
		for( var i = 0; i < allList.Count; ++i )
		{
			if( allList[i].condition == condition
                && allList[i].activationType != SkillActivationType.NoActivation )
            {
				pass.Add( allList[i] );
			}
		}
		return pass;
	}
		
	/// <summary>
	/// 指定された条件の効果のみのリストを作る
	/// </summary>
	/// <returns>The pass condition.</returns>
	/// <param name="conditions">Conditions.</param>
	public ActivationSkillList FilterPassConditions( QmaEnums.SkillConditionType[] conditions )
	{
		var pass = new ActivationSkillList();
		for( var i = 0; i < allList.Count; ++i )
		{
        	// An entry is added once for each matching array element, so a condition repeated in
        	// the array adds the entry twice.
        	for( var j = 0; j < conditions.Length; ++j )
            {
				if( allList[i].condition == conditions[j]
                    && allList[i].activationType != SkillActivationType.NoActivation )
                {
					pass.Add( allList[i] );
				}
			}
		}
		return pass;
	}


	/// <summary>
	/// 指定された効果のみのリストを作る
	/// </summary>
	/// <returns>The pass effect type.</returns>
	/// <param name="type">Effect.</param>
	public ActivationSkillList FilterPassEffectType( QmaEnums.SkillEffectType type )
	{
		var pass = new ActivationSkillList();
		for( var i = 0; i < allList.Count; ++i )
		{
			if( allList[i].effect_type == type
                && allList[i].activationType != SkillActivationType.NoActivation )
            {
				pass.Add( allList[i] );
			}
		}
		return pass;
	}
		
	/// <summary>
	/// 指定された効果のみのリストを作る
	/// </summary>
	/// <returns>The pass effect type.</returns>
	/// <param name="types">Effects.</param>
	public ActivationSkillList FilterPassEffectType( QmaEnums.SkillEffectType[] types )
	{
		var pass = new ActivationSkillList();
		for( var i = 0; i < allList.Count; ++i )
		{
			// As with FilterPassConditions, a type repeated in the array adds a matching entry
			// once per repeat.
			for( var j = 0; j < types.Length; ++j )
			{
                if( allList[i].effect_type == types[ j ]
                    && allList[i].activationType != SkillActivationType.NoActivation )
                {
					pass.Add( allList[i] );
				}
			}
		}
		return pass;
	}


    /// <summary>
    /// 指定された効果以外のみのリストを作る
    /// </summary>
    /// <returns>The not pass effect type.</returns>
    public ActivationSkillList FilterNotPassEffectTypes( QmaEnums.SkillEffectType[] types )
    {
        ActivationSkillList pass = new ActivationSkillList();
        for( int i = 0; i < allList.Count; ++i )
        {
            // Starts as included and is cleared by NoActivation or by a match with any listed
            // type; an empty types array keeps every activated entry.
            bool isAdd = true;

            if( allList[ i ].activationType == SkillActivationType.NoActivation )
            {
                isAdd = false;
            }

            for( int j = 0; j < types.Length; ++j )
            {
                if( allList[ i ].effect_type == types[ j ] )
                {
                    isAdd = false;
                }
            }

            if( isAdd )
            {
                pass.Add( allList[ i ] );
            }
        }
        return pass;
    }

    #region Serialize
    public string Serialize()
	{
		// Writes only these seven fields; condition and detail are left out and recovered from the
		// master data on load.
		List<object> json = new List<object>();
		for( var i = 0; i < allList.Count; ++i )
		{
			var info = allList[i];

			var dic = new Dictionary<string, object>();
			dic.Add( "i", info.idxOriginMember );
			dic.Add( "f", info.idxSkillFrom );
			dic.Add( "s", info.skill_id );
			dic.Add( "r", (int)info.range );
			dic.Add( "e", (int)info.effect_type );
			dic.Add( "e2", info.effect );
			dic.Add( "a", (int)info.activationType );

			json.Add( dic );
		}
		return MiniJSON.Json.Serialize( json );
	}

	public void Deserialize( string json )
	{
		// Clears all views first, so the result reflects only the given JSON and none of the
		// earlier state.
		allList.Clear();
		typeList.Clear();
		for( var i = 0; i < memberList.Length; ++i )
		{
			memberList[i].Clear();
		}

		// Expects a JSON array of objects; any other input gives null here, and the loop below
		// then throws NullReferenceException.
		var data = MiniJSON.Json.Deserialize( json ) as List<object>;

		// 一致データ作成
		for( var i = 0; i < data.Count; ++i )
		{
			var info = new BattleSkillInfo();
			var item = data[i] as Dictionary<string, object>;

			// Values go through ToString and Parse because the deserialized numbers do not come
			// back as the field types; Enum.Parse accepts the numeric strings that Serialize's int
			// casts produce.
			info.idxOriginMember 	= ushort.Parse( item["i"].ToString() );
			info.idxSkillFrom 		= ushort.Parse( item["f"].ToString() );
			info.skill_id 			= uint.Parse( item["s"].ToString() );
			info.range 				= (QmaEnums.SkillRange)System.Enum.Parse( typeof(QmaEnums.SkillRange), item["r"].ToString() );
			info.effect_type 		= (QmaEnums.SkillEffectType)System.Enum.Parse( typeof(QmaEnums.SkillEffectType), item["e"].ToString() );
			info.effect 			= int.Parse( item["e2"].ToString() );
			info.activationType 	= (SkillActivationType)System.Enum.Parse( typeof(SkillActivationType), item["a"].ToString() );

			// マスタから必要なデータを取ってきて、一致データに反映
			info.detail 			= Master.SkillAccessor.Find( info.skill_id );
			info.condition 			= info.detail.condition_type;

			allList.Add( info );
		}

		// 探索し易い形に格納
		for( var i = 0; i < allList.Count; ++i )
		{
			// Builds typeList and memberList the same way Add does, but without adding to allList
			// again, because the first loop already filled it.
			var info = allList[i];

			// typelistへ格納
			var typekey = new Qma.Tuple<QmaEnums.SkillConditionType, QmaEnums.SkillEffectType>( info.condition, info.effect_type );
			List<BattleSkillInfo> typeSkills = null;
			if( typeList.ContainsKey( typekey ) )
			{
				typeSkills = typeList[typekey];
			}
			else
			{
				typeSkills = new List<BattleSkillInfo>();
				typeList.Add( typekey, typeSkills );
			}
			typeSkills.Add( info );

			// memberlistへ格納
			List<BattleSkillInfo> memberSkills;
			if( memberList[ (int)info.idxOriginMember ].ContainsKey( typekey ) )
			{
				memberSkills = memberList[ (int)info.idxOriginMember ][typekey];
			}
			else
			{
				memberSkills = new List<BattleSkillInfo>();
				memberList[ (int)info.idxOriginMember ].Add( typekey, memberSkills );
			}
			memberSkills.Add( info );
		}
	}
	#endregion

}
