/*
 * Keeps the weekly dungeon entries from server responses in one list that each response edits in
 * place. Parse applies its sections in a fixed order: refresh rebuilds the list, update swaps
 * entries with a matching QuestId, add appends and delete removes. Find and FindQuest then read
 * the result. The shared instance comes from ResponseCacheBase.Instance, which runs Initialize on
 * first access, so the list exists before any Parse call.
 */
using System.Collections;
using System.Collections.Generic;

public class DungeonWeekCache : ResponseCacheBase<DungeonWeekCache>
{
	#region メンバー変数
	private List<QmaDungeonInstanceWeekData> list;
	#endregion
    
	/// <summary>
	/// Returns a new list holding the same entries, so callers can reorder or shrink it without
	/// changing the cache.
	/// </summary>
	public List<QmaDungeonInstanceWeekData > List { get {return new List<QmaDungeonInstanceWeekData>(list); } }

    /// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		list = new List<QmaDungeonInstanceWeekData>();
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
				QmaDungeonInstanceWeekData p = new QmaDungeonInstanceWeekData();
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
				QmaDungeonInstanceWeekData p = new QmaDungeonInstanceWeekData();
				p.Parse( update[i] );

				// Scans from the end and replaces only the first match found there; an update
				// whose QuestId is not in the list is dropped, not added.
				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if( p.QuestId != list[j].QuestId ) continue;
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
				QmaDungeonInstanceWeekData p = new QmaDungeonInstanceWeekData();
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
				QmaDungeonInstanceWeekData p = new QmaDungeonInstanceWeekData();
				p.Parse( delete[i] );

				// Each delete entry removes at most one item, the last one with that QuestId.
				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if ( p.QuestId != list[j].QuestId ) continue;
					list.RemoveAt( j );
					break;
				}
			}
		}
	}

	#region メソッド
	/// <summary>
	/// ダンジョンを検索する
	/// </summary>
	/// <param name="_dungeonId">探したいダンジョンのID</param>
	public List<QmaDungeonInstanceWeekData> Find(uint _dungeonId)
	{
		List<QmaDungeonInstanceWeekData> result = list.FindAll(data => data.DungeonId == _dungeonId);
		// Sorting acts on the copy made by FindAll, so the cached list keeps its order.
		result.Sort((dataA, dataB) => (int)(dataA.QuestId - dataB.QuestId));
		return result;
	}

	public QmaDungeonInstanceWeekData FindQuest(uint _questId)
	{
		QmaDungeonInstanceWeekData result = list.Find(data => data.QuestId == _questId);
		return result;
	}
	#endregion
}
