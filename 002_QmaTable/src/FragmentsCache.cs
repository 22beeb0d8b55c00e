/*
 * Keeps the player's fragment entries from server responses in one list sorted by SerialId. Parse
 * applies the refresh, update, add and delete sections in that order, matching entries by
 * SerialId, and then sorts the list. Find depends on that order for its binary search, while
 * FindFromFragmentsId scans every entry. Any change to the list outside Parse must sort it again
 * before Find is used.
 */
using System.Collections;
using System.Collections.Generic;

public class FragmentsCache : ResponseCacheBase<FragmentsCache>
{
	#region プロパティ
	private List<QmaFragmentsData> list;
	public List<QmaFragmentsData> List { get { return new List<QmaFragmentsData>(list); } }
	#endregion

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		list = new List<QmaFragmentsData>(); 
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
				QmaFragmentsData p = new QmaFragmentsData();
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
				QmaFragmentsData p = new QmaFragmentsData();
				p.Parse( update[i] );

				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if( p.SerialId != list[j].SerialId ) continue;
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
				QmaFragmentsData p = new QmaFragmentsData();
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
				QmaFragmentsData p = new QmaFragmentsData();
				p.Parse( delete[i] );

				for ( int j = list.Count - 1; j >= 0; j-- )
				{
					if ( p.SerialId != list[j].SerialId ) continue;
					list.RemoveAt( j );
					break;
				}
			}
		}

		// ソートする
		sort();
	}

	#region メソッド
	/// <summary>
	/// ソート処理
	/// </summary>
	private void sort()
	{
		list.Sort
		(
			delegate( QmaFragmentsData _lhs, QmaFragmentsData _rhs )
			{
				// Null entries compare lowest, so any would gather at the start of the list.
				if( _lhs == null && _rhs == null ) return 0;
				if( _lhs == null ) return -1;
				if( _rhs == null ) return 1;

				if( _lhs.SerialId < _rhs.SerialId ) return -1;
				if( _lhs.SerialId > _rhs.SerialId ) return 1;
				
				return 0;
			}
		);
	}

	/// <summary>
	/// 検索
	/// </summary>
	/// <param name="_serialId">検索対象のシリアルID</param>
	public QmaFragmentsData Find( ulong _serialId )
	{
		QmaFragmentsData result = null;

		int find_start = 0;
		int find_end = list.Count - 1;
		// Binary search over the sorted list; the pivot is start plus half the span, so it stays
		// within int range. Example: serials [10, 20, 30] and target 30: pivot 1 holds 20, so
		// start becomes 2; pivot 2 holds 30 and is returned. A miss ends with start past end and
		// returns null.
		while( find_start <= find_end )
		{
			int find_pivot = find_start + (find_end - find_start) / 2;
			QmaFragmentsData current_data = list[ find_pivot ];
			if( _serialId < current_data.SerialId )
			{
				find_end = find_pivot - 1;
			}
			else if( _serialId > current_data.SerialId )
			{
				find_start = find_pivot + 1;
			}
			else
			{
				return current_data;
			}
		}

		return result;
	}

	/// <summary>
	/// フラグメンツIDから検索
	/// </summary>
	/// <param name="_fragmentsId">検索対象のフラグメンツID</param>
	public List<QmaFragmentsData> FindFromFragmentsId( uint _fragmentsId )
	{
		// Returns a new list in SerialId order, empty when nothing matches.
		return list.FindAll( _data => _data.FragmentsId == _fragmentsId );
	}
	#endregion
}
