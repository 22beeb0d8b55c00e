/*
 * Mirrors the player's achievement records from server responses. Parse applies the four sections
 * of one response dictionary in a fixed order: refresh, update, add, then delete. A single
 * response can therefore rebuild the list and then patch it. Records are matched by AchievementID,
 * and Find reads the same list.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 実績情報キャッシュ
/// </summary>
public class AchievementCache : ResponseCacheBase<AchievementCache>
{
	List<QmaAcvievementInstanceData> list;
	
	public List<QmaAcvievementInstanceData> List
	{
		// Returns a shallow copy, so callers can reorder or resize it without touching the cache,
		// though the records themselves are shared.
		get { return new List<QmaAcvievementInstanceData>(this.list); }
	}
	
	
	public AchievementCache()
	{
	}




	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		this.list = new List<QmaAcvievementInstanceData>();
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
				QmaAcvievementInstanceData newItem = new QmaAcvievementInstanceData();
				newItem.Parse(refreshList[ i ]);
					
					this.list.Add(newItem);
			}
		}
		if( data.ContainsKey( "update" ) )
		{
			IList updateList = data[ "update" ] as IList;
			for (int i = 0; i < updateList.Count; i++)
			{
				QmaAcvievementInstanceData updateItem = new QmaAcvievementInstanceData();
				updateItem.Parse(updateList[ i ]);
				
				// Scans from the end and replaces only the last record with the same
				// AchievementID; an update whose ID is not in the list is discarded rather than
				// added.
				for (int j = this.list.Count - 1; j >= 0; j--)
				{
					if(updateItem.AchievementID != this.list[j].AchievementID)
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
				QmaAcvievementInstanceData newItem = new QmaAcvievementInstanceData();
				newItem.Parse(addList[ i ]);
					
					this.list.Add( newItem );
			}
		}
		
		if( data.ContainsKey( "delete" ) )
		{
			IList deleteList = data[ "delete" ] as IList;
			for (int i = 0; i < deleteList.Count; i++)
			{
				QmaAcvievementInstanceData deleteItem = new QmaAcvievementInstanceData();
				deleteItem.Parse(deleteList[ i ]);
				
				// Removes only the last record with that AchievementID, so duplicates left by add
				// need one delete entry each.
				for (int j = this.list.Count - 1; j >= 0; j--)
				{
					if(deleteItem.AchievementID != this.list[j].AchievementID)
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
	/// Linear scan returning the first matching record in list order, or null when none matches.
	/// </summary>
	public QmaAcvievementInstanceData Find( uint _achievementId )
	{
		QmaAcvievementInstanceData returnData = null;
		for (int i = 0; i < this.list.Count; i++)
		{
			QmaAcvievementInstanceData data = this.list[ i ];
			if (data.AchievementID != (long)_achievementId)
			{
				continue;
			}
			returnData = data;
			break;
		}
		return returnData;
	}
}
