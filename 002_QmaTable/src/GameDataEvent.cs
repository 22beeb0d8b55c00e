/*
 * Reads event rows from the TableEvent asset. The constructor loads the CSV through the base
 * class, and each getter fetches one column for an event id and converts the text to the needed
 * type.
 */
using UnityEngine;
using System;

/// <summary>
/// ゲーム中使用するデータを、データテーブルより参照する為のクラス。
/// TableEvent.asset に対応
/// </summary>
public class GameDataEvent : GameDataCsvBase
{
	public GameDataEvent() : base()
	{
		CheckAndReadCSV( "Assets/Bundle/Table/TableEvent.asset" );
	}


	public string GetName( int id )
	{
		return csvData.Get(id, "name");
	}

	public string GetExplain( int id )
	{
		return StringUtil.QMCRichTextParse( csvData.Get( id, "explain" ) );
	}

	public int GetRare( int id )
	{
		// int.Parse here and the uint.Parse calls below throw on text that is not a number;
		// uint.Parse also throws OverflowException for negative numbers.
		return int.Parse( csvData.Get( id, "rare" ) );
	}

	public bool GetIsPositive( int id )
	{
		// bool.Parse accepts only "True" or "False", in any letter case and with surrounding
		// spaces, so "1" or "0" throws.
		return bool.Parse( csvData.Get( id, "positive" ) );
	}

	public string GetEnemyPrefabPath(int id)
	{
		return csvData.Get( id, "enemy_prefab" );
	}

	public string GetEventPanelPrefabPath( int id )
	{
		return csvData.Get( id, "event_panel_prefab" );
	}


	/// <summary>
	/// EventDataTable.csv 参照用
	/// </summary>
	public enum EventType
	{
		Invalid,
		Battle,
		BattleBoss,
		BattleCoin,
		BattleTresure,
		Avoid,
	}


	/// <summary>
	/// 取得されるイベントデータと、インスペクタで設定するデーは別物だが。
	/// 仕様が確定した方もまだいであろうから。
	/// </summary>
	public GameDataEvent.EventType GetEventType( int id )
	{
		String pare = csvData.Get( id, "type");
		// Enum.Parse is case-sensitive and throws ArgumentException for a name outside EventType.
		// A numeric string is also accepted and cast, even when no member has that value.
		GameDataEvent.EventType type = (GameDataEvent.EventType)Enum.Parse( typeof(GameDataEvent.EventType), pare );
		return type;
	}

	public int GetEventTypeNum( int id )
	{
		return int.Parse( csvData.Get( id, "type_num" ) );
	}

	public uint GetQuizNum( int id )
	{
		return uint.Parse( csvData.Get( id, "quiz_num" ) );
	}

	public uint GetQuizNorma( int id )
	{
		return uint.Parse( csvData.Get( id, "quiz_norma" ) );
	}

	public uint GetHp( int id )
	{
		return uint.Parse( csvData.Get( id, "hp" ) );
	}

	public uint GetAttack( int id )
	{
		return uint.Parse( csvData.Get( id, "atk" ) );
	}

	public uint GetAttackTurn( int id )
	{
		return uint.Parse( csvData.Get( id, "atk_turn" ) );
	}

	public bool GetCounterAttack( int id ) 
	{
		// Any integer other than 0, negative ones included, counts as a counter attack.
		if( int.Parse( csvData.Get( id, "counter_atk" ) ) == 0 )
		{
			return false;
		}
		return true;
	}

	public uint GetAngryHpPercentege( int id )
	{
		return uint.Parse( csvData.Get( id, "angry" ) );	
	}

	public string GetSceneName( int id )
	{
		return csvData.Get( id, "scene" );
	}

	public string GetEnemyName( int id )
	{
		return csvData.Get( id, "enemy_name" );
	}

}
