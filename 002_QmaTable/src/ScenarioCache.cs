/*
 * Keeps the scenario entries from server responses in one list matched by ScenarioId. Parse
 * applies the refresh, update, add and delete sections in that order, and the lookups then scan
 * the list by scenario id, character id or fragments id. A response that is not a string-keyed
 * dictionary is ignored. The List property hands out a new list with the same entries.
 */
using System.Collections;
using System.Collections.Generic;
using QmaEnums;

public class ScenarioCache : ResponseCacheBase<ScenarioCache>
{
	#region メンバー変数
	private List<QmaScenarioInstanceData> list;
	#endregion

	public List<QmaScenarioInstanceData> List { get {return new List<QmaScenarioInstanceData>(list); } }

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		list = new List<QmaScenarioInstanceData>();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse( object _obj )
	{
		Dictionary<string, object> dic = _obj as Dictionary<string, object>;
		if( dic == null ) return;
		// リフレッシュ
		if ( dic.ContainsKey( "refresh" ) )
		{
			list.Clear();
			IList refresh = dic["refresh"] as IList;
			for ( int i = 0; i < refresh.Count; i++ )
			{
				QmaScenarioInstanceData p = new QmaScenarioInstanceData();
				p.Parse( refresh[i] );
				list.Add( p );
			}
		}

		// アップデート
		if ( dic.ContainsKey( "update" ) )
		{
			IList update = dic["update"] as IList;
			for ( int i = 0; i < update.Count; i++ )
			{
				QmaScenarioInstanceData p = new QmaScenarioInstanceData();
				p.Parse( update[i] );

				// Searches from the end and replaces the first match found; updates for ids not in
				// the list are dropped.
				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if( p.ScenarioId != list[j].ScenarioId ) continue;
					list[j] = p;
					break;
				}
			}
		}

		// 追加
		if ( dic.ContainsKey( "add" ) )
		{
			IList add = dic["add"] as IList;
			for ( int i = 0; i < add.Count; i++ )
			{
				QmaScenarioInstanceData p = new QmaScenarioInstanceData();
				p.Parse( add[i] );
				list.Add( p );
			}
		}

		//　削除
		if ( dic.ContainsKey( "delete" ) )
		{
			IList delete = dic["delete"] as IList;
			for ( int i = 0; i < delete.Count; i++ )
			{
				QmaScenarioInstanceData p = new QmaScenarioInstanceData();
				p.Parse( delete[i] );

				// Removes at most one entry per delete item, the last with that id.
				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if ( p.ScenarioId != list[j].ScenarioId ) continue;
					list.RemoveAt( j );
					break;
				}
			}
		}
	}

	#region メソッド
	/// <summary>
	/// 検索
	/// </summary>
	/// <param name="_scenarioId">検索対象のシナリオID</param>
	public QmaScenarioInstanceData FindFromScenarioId( uint _scenarioId )
	{
		// Starts from a new empty instance, so a miss returns that object rather than null. The
		// loop does not stop at a match, so with duplicate ids the last one wins: with entries
		// whose ids are 5, 7 and 5, a search for 5 returns the third.
		QmaScenarioInstanceData result = new QmaScenarioInstanceData();
		for( int i = 0; i < list.Count; i++ )
		{
			QmaScenarioInstanceData data = list[i];
			if( data.ScenarioId != _scenarioId ) continue;
			result = data;
		}
		return result;
	}

	/// <summary>
	/// キャラクターIDから検索
	/// </summary>
	/// <param name="_charaId">検索対象のキャラクターID</param>
	public List<QmaScenarioInstanceData> Find( CharaId _charaId )
	{
		// Collects every match in list order; an empty result means no scenario for that
		// character.
		List<QmaScenarioInstanceData> result = new List<QmaScenarioInstanceData>();
		for( int i = 0; i < list.Count; i++ )
		{
			QmaScenarioInstanceData data = list[i];
			if( data.CharacterId != _charaId ) continue;
			result.Add( data );
		}
		return result;
	}

	/// <summary>
	/// フラグメンツIDから検索
	/// </summary>
	/// <param name="_fragmentsId">検索対象のフラグメンツID</param>
	public List<QmaScenarioInstanceData> Find( uint _fragmentsId )
	{
		// This overload is chosen for a plain uint argument, and it compares FragmentsId, not
		// ScenarioId.
		List<QmaScenarioInstanceData> result = new List<QmaScenarioInstanceData>();
		for( int i = 0; i < list.Count; i++ )
		{
			QmaScenarioInstanceData data = list[i];
			if( data.FragmentsId != _fragmentsId ) continue;
			result.Add( data );
		}
		return result;
	}
	#endregion
}
