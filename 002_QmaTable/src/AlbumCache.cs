/*
 * Mirrors album entries from server responses, keyed by FragmentsId. Parse handles a response
 * dictionary's refresh, update, add and delete sections in that order. Refresh clears and
 * rebuilds, update swaps in the parsed entry, add appends without checking for an existing id, and
 * delete drops an entry.
 */
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// アルバムキャッシュ
/// </summary>
public class AlbumCache : ResponseCacheBase<AlbumCache>
{
	List<QmaAlbumInstanceData> list;
	
	public List<QmaAlbumInstanceData> List
	{
		// A shallow copy: callers get their own list but the same entry objects.
		get { return new List<QmaAlbumInstanceData>(this.list); }
	}
	
	
	public AlbumCache()
	{
	}


	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		this.list = new List<QmaAlbumInstanceData>();
	}


	/// <summary>
	/// _objの情報をキャッシュに登録する
	/// </summary>
	/// <param name="_obj"></param>
	public override void Parse( object _obj )
	{
		Dictionary<string, object> data = _obj as Dictionary<string, object>;
		if (data == null) 
		{
			return;
		}
		if( data.ContainsKey( "refresh" ) )
		{
			this.list.Clear();
			IList refreshList = data[ "refresh" ] as IList;
			for (int i = 0; i < refreshList.Count; i++)
			{
				QmaAlbumInstanceData newItem = new QmaAlbumInstanceData();
				newItem.Parse(refreshList[ i ]);
				
				this.list.Add(newItem);
			}
		}
		if( data.ContainsKey( "update" ) )
		{
			IList updateList = data[ "update" ] as IList;
			for (int i = 0; i < updateList.Count; i++)
			{
				QmaAlbumInstanceData updateItem = new QmaAlbumInstanceData();
				updateItem.Parse(updateList[ i ]);
				
				// Backward scan that stops at the first hit, so only the last entry with the id
				// changes; unknown ids are ignored.
				for (int j = this.list.Count - 1; j >= 0; j--)
				{
					if(updateItem.FragmentsId != this.list[j].FragmentsId)
					{
						continue;
					}
					
					this.list[j] = updateItem;
					break;
				}
			}
		}
		if( data.ContainsKey( "add" ) )
		{
			IList addList = data[ "add" ] as IList;
			for (int i = 0; i < addList.Count; i++)
			{
				QmaAlbumInstanceData newItem = new QmaAlbumInstanceData();
				newItem.Parse(addList[ i ]);
				
				// No duplicate check: adding an id already present leaves two entries, and Find
				// will then return the earlier one.
				this.list.Add( newItem );
			}
		}
		
		if( data.ContainsKey( "delete" ) )
		{
			IList deleteList = data[ "delete" ] as IList;
			for (int i = 0; i < deleteList.Count; i++)
			{
				QmaAlbumInstanceData deleteItem = new QmaAlbumInstanceData();
				deleteItem.Parse(deleteList[ i ]);
				
				for (int j = this.list.Count - 1; j >= 0; j--)
				{
					if(deleteItem.FragmentsId != this.list[j].FragmentsId)
					{
						continue;
					}
					
					this.list.RemoveAt(j);
					break;
				}
			}
		}
	}
	

	/// <summary>
	/// Returns the first entry whose FragmentsId equals the argument, or null.
	/// </summary>
	public QmaAlbumInstanceData Find(uint _fragmentsId)
	{
		QmaAlbumInstanceData returnData = null;
		for (int i = 0; i < this.list.Count; i++)
		{
			QmaAlbumInstanceData data = this.list[ i ];
			if (data.FragmentsId != _fragmentsId)
			{
				continue;
			}
			returnData = data;
			break;
		}
		return returnData;
	}
}
