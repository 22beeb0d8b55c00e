/*
 * Keeps the item entries from server responses in one list matched by ItemId. Parse applies a
 * response's refresh, update, add and delete sections in that order, so one response can rebuild
 * the list and then adjust it. Find returns the first entry with a given ItemId, or null. A
 * response that is not a string-keyed dictionary leaves the list as it was.
 */
using System.Collections;
using System.Collections.Generic;

public class ItemCache : ResponseCacheBase<ItemCache>
{
	#region プロパティ
	private List<QmaItemInstanceData> list;
	public List<QmaItemInstanceData> List { get { return new List<QmaItemInstanceData>(list); } }
	#endregion

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		list = new List<QmaItemInstanceData>();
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
				QmaItemInstanceData p = new QmaItemInstanceData();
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
				QmaItemInstanceData p = new QmaItemInstanceData();
				p.Parse( update[i] );

				// Only the last entry with the same ItemId is replaced; an update for an item not
				// yet in the list is skipped, so new items must arrive through add or refresh.
				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if( p.ItemId != list[j].ItemId ) continue;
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
				QmaItemInstanceData p = new QmaItemInstanceData();
				p.Parse( add[i] );
				// Add does not check for an existing ItemId, so adding an item already held leaves
				// two entries and Find keeps returning the earlier one.
				list.Add( p );
			}
		}

		//　削除
		if ( dic.ContainsKey( "delete" ) )
		{
			IList delete = dic["delete"] as IList;
			for ( int i = 0; i < delete.Count; i++ )
			{
				QmaItemInstanceData p = new QmaItemInstanceData();
				p.Parse( delete[i] );

				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if ( p.ItemId != list[j].ItemId ) continue;
					list.RemoveAt( j );
					break;
				}
			}
		}
	}

	#region メソッド
	/// <summary>
	/// 取得
	/// </summary>
	/// <param name="_itemId">取得したいアイテムのID</param>
	public QmaItemInstanceData Find( uint _itemId )
	{
		QmaItemInstanceData result = null;
		for( int i = 0; i < list.Count; i++ )
		{
			QmaItemInstanceData data = list[i];
			if( data.ItemId != _itemId ) continue;
			result = data;
			break;
		}
		return result;
	}
	#endregion
}
