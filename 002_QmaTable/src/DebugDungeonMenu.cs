using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DebugDungeonMenu : SceneFlowBase
{
	[SerializeField]
	private Canvas m_UiTop;
	[SerializeField]
	private Dropdown m_DropdownDungeon;

	private List<QmaTableTypes.DungeonFloorDetail> m_DungeonList = new List<QmaTableTypes.DungeonFloorDetail>( );

	private static object dungeonData = null;

	private static uint EnhanceParamAdd( uint val_base, int val_add )
	{
		if( val_add < 0 )
		{
			int		ret = (int)val_base + val_add;

			if( ret <= 0 )
			{
				return 1;
			}
			return (uint)ret;
		}
		return val_base + (uint)val_add;
	}

	private static uint EnhanceParamMul( uint val_base, int val_per )
	{
		int		val_add = (int)(((long)val_base * (long)val_per) / (long)100);

		return EnhanceParamAdd( val_base, val_add );
	}

	private static uint EnhanceParamMul( uint val_base, int val_per_min, int val_per_max )
	{
		int		val_per = Random.Range( val_per_min, val_per_max );
		return EnhanceParamMul( val_base, val_per );
	}

	public static QmaDungeonRoomInstanceData.Monster MakeMonster( uint monster_id, uint enhancement_id )
	{
		QmaDungeonRoomInstanceData.Monster monster = new QmaDungeonRoomInstanceData.Monster( );

		Dictionary<string, System.Object>	monster_root;
		monster_root = new Dictionary<string, System.Object>( );

		SetMonster( monster_root, monster_id, enhancement_id );

		monster.Parse( monster_root );
		return monster;
	}

	void Start( )
	{
		List<QmaTableTypes.DungeonFloorDetail> floorList = Master.DungeonFloorAccessor.List;

		for( int i = 0; i < floorList.Count; i++ )
		{
			Dropdown.OptionData	option;
			option = new Dropdown.OptionData( "ID:" + floorList[i].dungeon_id + "-" + floorList[i].quest_id );
			m_DropdownDungeon.options.Add( option );
			m_DungeonList.Add( floorList[i] );
		}
		m_DropdownDungeon.RefreshShownValue( );
	}

	public void GotoDungeonSingle( )
	{
		StartCoroutine( CoPlaySingle( ) );
	}

	public void GotoDungeonMulti( )
	{
		StartCoroutine( CoPlayMulti( ) );
	}

	private IEnumerator CoPlaySingle( )
	{
		yield break;
	}

	private IEnumerator CoPlayMulti( )
	{
		m_UiTop.gameObject.SetActive( false );
		m_UiTop.gameObject.SetActive( true );
		yield return null;
	}

    public static System.Object CreateDungeon(QmaTableTypes.DungeonFloorDetail dungeonFloorDetail )
    {
		return null;
	}

	private static uint MakeEnhancementId( uint enhancement_base_id, int enhancement_rank )
	{
		int		tmp = ( int ) enhancement_base_id + enhancement_rank;

		if( tmp < 0 )
		{
			return 0;
		}
		return ( uint ) tmp;
	}

	private static void SetBattle( Dictionary<string, object> root, uint monster_id, uint enhancement_id )
	{
	}

	private static void SetGroupBattle( Dictionary<string, object> root, List<uint> monsterList, uint enhancement_id )
	{
	}

	private static void SetMonster( Dictionary<string, object> monster, uint monster_id, uint enhancement_id )
	{
		QmaTableTypes.DungeonMonsterDetail   dungeonMonsterDetail
			= Master.DungeonMonsterAccessor.Find( monster_id );

		QmaTableTypes.DungeonMonsterEnhancementDetail dungeonMonsterEnhancementDetail
			= Master.DungeonMonsterEnhancementAccessor.Find( enhancement_id );

		List<QmaTableTypes.DungeonMonsterEmblemDetail> dungeonMonsterEmblemList
			= Master.DungeonMonsterEmblemAccessor.Get( dungeonMonsterDetail.emblem_id );

		monster.Add( "monster_id", monster_id );
		monster.Add( "hp",			EnhanceParamMul( dungeonMonsterDetail.hp,	( int ) dungeonMonsterEnhancementDetail.hp_min, ( int ) dungeonMonsterEnhancementDetail.hp_max ) );
		monster.Add( "atk",			EnhanceParamMul( dungeonMonsterDetail.atk,	( int ) dungeonMonsterEnhancementDetail.atk_min, ( int ) dungeonMonsterEnhancementDetail.atk_max ) );
		monster.Add( "def",			EnhanceParamMul( dungeonMonsterDetail.def,	( int ) dungeonMonsterEnhancementDetail.def_min, ( int ) dungeonMonsterEnhancementDetail.def_max ) );
		monster.Add( "first_counter", EnhanceParamAdd( dungeonMonsterDetail.first_counter, dungeonMonsterEnhancementDetail.first_counter ) );
		monster.Add( "atk_counter", EnhanceParamAdd( dungeonMonsterDetail.atk_counter, dungeonMonsterEnhancementDetail.atk_counter ) );

		List<System.Object>	emblemList = new List<object>( );
		monster.Add( "emblem", emblemList );

		for( int i = 0; i < dungeonMonsterEmblemList.Count; i++ )
		{
			Dictionary<string, object>	emblemData = new Dictionary<string, object>( );
			emblemData.Add( "hp", dungeonMonsterEmblemList[i].hp );
			emblemData.Add( "emblem", ( int ) dungeonMonsterEmblemList[i].emblem );
			emblemList.Add( emblemData );
		}
	}

	private static uint PickupMonster( List<QmaTableTypes.DungeonMonsterProbDetail> monsterList )
	{
		int prob_total = 0;
		for( int i = 0; i < monsterList.Count; i++ )
		{
			prob_total += ( int ) monsterList[i].prob;
		}

		int rand = Random.Range( 1, prob_total );

		int prob_current = 0;
		int monster_idx = 0;

		for( int i = 0; i < monsterList.Count; i++ )
		{
			int prob = ( int ) monsterList[i].prob;

			prob_current += prob;

			if( rand < prob_current )
			{
				monster_idx = i;
				break;
			}
		}

		return monsterList[monster_idx].monster_id;
	}

	private static uint PickupEvent( List<QmaTableTypes.DungeonEventProbDetail> eventList )
	{
		int prob_total = 0;
		for( int i = 0; i < eventList.Count; i++ )
		{
			prob_total += ( int ) eventList[i].prob;
		}

		int rand = Random.Range( 1, prob_total );

		int prob_current = 0;
		int event_idx = 0;

		for( int i = 0; i < eventList.Count; i++ )
		{
			int prob = ( int ) eventList[i].prob;

			prob_current += prob;

			if( rand < prob_current )
			{
				event_idx = i;
				break;
			}
		}

		return eventList[event_idx].event_id;
	}
}
