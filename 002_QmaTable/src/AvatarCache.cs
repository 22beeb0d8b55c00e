/*
 * Mirrors avatar part records from server responses. Parse applies a response's refresh, update,
 * add and delete sections in that order to one list, matching records by AvatarId. Several records
 * can share an AvatarId, and Find returns them together.
 */
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// アバターキャッシュ
/// </summary>
public class AvatarCache : ResponseCacheBase<AvatarCache>
{
	List<QmaAvatarPartsInstanceData> list;
	
	public List<QmaAvatarPartsInstanceData> List
	{
		// Shallow copy of the list; the part records inside are shared with the cache.
		get { return new List<QmaAvatarPartsInstanceData>(this.list); }
	}
	
	
	public AvatarCache()
	{
	}


	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		this.list = new List<QmaAvatarPartsInstanceData>();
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
				QmaAvatarPartsInstanceData newItem = new QmaAvatarPartsInstanceData();
				newItem.Parse(refreshList[ i ]);
				
				this.list.Add(newItem);
			}
		}
		if( data.ContainsKey( "update" ) )
		{
			IList updateList = data[ "update" ] as IList;
			for (int i = 0; i < updateList.Count; i++)
			{
				QmaAvatarPartsInstanceData updateItem = new QmaAvatarPartsInstanceData();
				updateItem.Parse(updateList[ i ]);
				
				// Because the scan stops at the first hit from the end, an update replaces just
				// the last record with that AvatarId even when several parts share it; ids not
				// present are dropped.
				for (int j = this.list.Count - 1; j >= 0; j--)
				{
					if(updateItem.AvatarId != this.list[j].AvatarId)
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
				QmaAvatarPartsInstanceData newItem = new QmaAvatarPartsInstanceData();
				newItem.Parse(addList[ i ]);
				
				this.list.Add( newItem );
			}
		}
		
		if( data.ContainsKey( "delete" ) )
		{
			IList deleteList = data[ "delete" ] as IList;
			for (int i = 0; i < deleteList.Count; i++)
			{
				QmaAvatarPartsInstanceData deleteItem = new QmaAvatarPartsInstanceData();
				deleteItem.Parse(deleteList[ i ]);
				
				// Likewise removes only the last record with the matching AvatarId, so clearing
				// all parts of one avatar needs one delete entry per record.
				for (int j = this.list.Count - 1; j >= 0; j--)
				{
					if(deleteItem.AvatarId != this.list[j].AvatarId)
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
	/// Collects every record with the given AvatarId in list order; returns an empty list, not
	/// null, when none match.
	/// </summary>
	public List<QmaAvatarPartsInstanceData> Find(uint _avatarId)
	{
		List<QmaAvatarPartsInstanceData> returnList = new List<QmaAvatarPartsInstanceData>();
		for (int i = 0; i < this.list.Count; i++)
		{
			QmaAvatarPartsInstanceData data = this.list[ i ];
			if (data.AvatarId != _avatarId)
			{
				continue;
			}
			returnList.Add(data);
		}
		return returnList;
	}
}
