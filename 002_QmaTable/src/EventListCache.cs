/*
 * Keeps the event entries from server responses in one list keyed by EventId and edited in place
 * by Parse. A response's refresh section rebuilds the list, then update replaces matching entries,
 * add appends and delete removes, in that order. Find returns the first entry with a given
 * EventId. A response that is not a string-keyed dictionary empties the list.
 */
using System.Collections;
using System.Collections.Generic;

public class EventListCache : ResponseCacheBase<EventListCache>
{
	#region プロパティ
	private List<QmaEventListInstanceData> list;
	public List<QmaEventListInstanceData> List { get { return new List<QmaEventListInstanceData>(list);} }
	#endregion

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		list = new List<QmaEventListInstanceData>();
	}

		/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse( object _obj )
	{
		Dictionary<string, object> dic = _obj as Dictionary<string, object>;
		if( dic == null )
		{
            // A null or non-dictionary response leaves the cache empty rather than keeping the
            // previous entries.
            list.Clear();
            return;
        }
        // リフレッシュ
        if ( dic.ContainsKey( "refresh" ) )
		{
			// Example: with entries for events 1 and 2, a response with refresh [3], add [4] and
			// delete [3] ends with only event 4.
			list.Clear();
			IList refresh = dic["refresh"] as IList;
			for ( int i = 0; i < refresh.Count; i++ )
			{
				QmaEventListInstanceData p = new QmaEventListInstanceData();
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
				QmaEventListInstanceData p = new QmaEventListInstanceData();
				p.Parse( update[i] );

				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if( p.EventId != list[j].EventId ) continue;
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
				QmaEventListInstanceData p = new QmaEventListInstanceData();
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
				QmaEventListInstanceData p = new QmaEventListInstanceData();
				p.Parse( delete[i] );

				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if ( p.EventId != list[j].EventId ) continue;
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
	/// <param name="_eventId">検索対象のイベントID</param>
	public QmaEventListInstanceData Find( uint _eventId )
	{
		// Returns null when no entry has the id; with duplicates the earliest entry wins.
		QmaEventListInstanceData result = null;
		for( int i = 0; i < list.Count; i++ )
		{
			QmaEventListInstanceData data = list[i];
			if( data.EventId != _eventId ) continue;
			result = data;
			break;
		}
		return result;
	}
	#endregion
}
