/*
 * Mirrors the player's characters from server responses and derives a four-slot deck from them.
 * Parse applies refresh, update, add and delete to the character list, matched by CharaId, and
 * then rebuilds the deck from each character's DeckPosition. The deck therefore reflects the list
 * after the last non-null response. The lookup methods scan the same list for a character, or for
 * whichever one has a given fragment or weapon equipped.
 */
using System.Collections;
using System.Collections.Generic;



/// <summary>
/// キャラキャッシュ
/// </summary>
public class CharacterCache : ResponseCacheBase<CharacterCache>
{
	/// <summary>
	/// キャラクターリスト
	/// </summary>
	List<QmaCharacterInstanceData> list;

	/// <summary>
	/// 装備キャラリスト
	/// </summary>
	List<QmaCharacterInstanceData> deck;

	public List<QmaCharacterInstanceData> List
	{
		get { return new List<QmaCharacterInstanceData>(this.list); }
	}
	
	public List<QmaCharacterInstanceData> Deck
	{
		// Copy of the slot list; slot order is deck order, and empty slots hold blank instances
		// rather than null.
		get	{ return new List<QmaCharacterInstanceData>(this.deck);}
	}
	
	public CharacterCache()
	{
	}


	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		this.list = new List<QmaCharacterInstanceData>();
		// Four blank placeholders give the deck its fixed length before any response arrives.
		this.deck = new List<QmaCharacterInstanceData>()
		{
			new QmaCharacterInstanceData(),
			new QmaCharacterInstanceData(),
			new QmaCharacterInstanceData(),
			new QmaCharacterInstanceData(),
		};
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
				QmaCharacterInstanceData newItem = new QmaCharacterInstanceData();
				newItem.Parse(refreshList[ i ]);
					
				this.list.Add(newItem);
			}
		}
		if( data.ContainsKey( "update" ) )
		{
			IList updateList = data[ "update" ] as IList;
			for (int i = 0; i < updateList.Count; i++)
			{
				QmaCharacterInstanceData updateItem = new QmaCharacterInstanceData();
				updateItem.Parse(updateList[ i ]);
				
				for (int j = this.list.Count - 1; j >= 0; j--)
				{
					if(updateItem.CharaId != this.list[j].CharaId)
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
				QmaCharacterInstanceData newItem = new QmaCharacterInstanceData();
				newItem.Parse(addList[ i ]);
					
					this.list.Add( newItem );
			}
		}
		
		if( data.ContainsKey( "delete" ) )
		{
			IList deleteList = data[ "delete" ] as IList;
			for (int i = 0; i < deleteList.Count; i++)
			{
				QmaCharacterInstanceData deleteItem = new QmaCharacterInstanceData();
				deleteItem.Parse(deleteList[ i ]);
				
				for (int j = this.list.Count - 1; j >= 0; j--)
				{
					if(deleteItem.CharaId != this.list[j].CharaId)
					{
						continue;
					}
					
					this.list.RemoveAt(j);
					break;
				}
			}
		}

		// Deck positions 1 to 4 map to slots 0 to 3; 0, negative or above 4 means not in the deck.
		// A slot that no character claims holds an empty instance.
		for (int i = 0; i < this.deck.Count; i++)
		{
			// Slots are reset with new blank instances each time, so a character that left the
			// deck does not linger in its old slot.
			this.deck [i] = new QmaCharacterInstanceData();
		}
		for (int i = 0; i < this.list.Count; i++)
		{
			QmaCharacterInstanceData data2 = this.list [i];

			if( data2.DeckPosition <= 0)
			{
				continue;
			}
			if (data2.DeckPosition > 4)
			{
				continue;
			}

			// When two characters claim the same position, the later one in the list overwrites
			// the earlier.
			this.deck [data2.DeckPosition - 1] = data2;
		}
	}
	


	public QmaCharacterInstanceData Find( QmaEnums.CharaId _charaId )
	{
		QmaCharacterInstanceData returnData = null;
		for (int i = 0; i < this.list.Count; i++)
		{
			QmaCharacterInstanceData data = this.list[ i ];
			if (data.CharaId != _charaId)
			{
				continue;
			}
			returnData = data;
			break;
		}
		return returnData;
	}
	
	
	
	
	
	/// <summary>
	/// Returns the CharaId of the first character in list order whose fragment set contains the
	/// serial, or CharaId.Invalid when none does.
	/// </summary>
	public QmaEnums.CharaId IsFragmentsEquippedAnyOne(ulong _fragmentsSerialId)
	{
		QmaEnums.CharaId returnId = QmaEnums.CharaId.Invalid;
		for (int i = 0; i < this.list.Count; i++)
		{
			FragmentsSet set = this.list[i].GetFragmentsSet();
			foreach(ulong serial in set.GetSerials())
			{
				if(serial == _fragmentsSerialId)
				{
					returnId = this.list[i].CharaId;
					break;
				}
			}
			// The inner break only leaves the foreach, so this check is what stops the outer loop
			// once a match is found.
			if(returnId != QmaEnums.CharaId.Invalid)
			{
				break;
			}
		}
		return returnId;
	}
	
	
	
	
	/// <summary>
	/// Same search for a weapon serial, comparing each character's single equipped weapon; returns
	/// Invalid when no character holds it.
	/// </summary>
	public QmaEnums.CharaId IsWeaponEquippedAnyOne(ulong _weaponSerialId)
	{
		QmaEnums.CharaId returnId = QmaEnums.CharaId.Invalid;
		for (int i = 0; i < this.list.Count; i++)
		{
			if(this.list[i].EquipSet.EquipWeaponSerial == _weaponSerialId)
			{
				returnId = this.list[i].CharaId;
				break;
			}
		}
		return returnId;
	}
}
