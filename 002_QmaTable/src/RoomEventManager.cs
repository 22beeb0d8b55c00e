using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 部屋内のイベント管理
/// </summary>
public class RoomEventManager
{
	private List<RoomEvent> roomEvents = new List<RoomEvent>();

	/// <summary>
	/// 管理イベントIDを登録
	/// </summary>
	/// <param name="eventIdList"></param>
	public void Initialize( List<int> eventIdList )
	{
		// Clears the list first, so calling this again replaces the events rather than appending
		// to them.
		roomEvents.Clear();

		foreach ( var eventId in eventIdList )
		{
			// Default and current ids start out equal; fragmentsCardId and used keep their
			// constructor defaults.
			roomEvents.Add( new RoomEvent() { currentId = eventId, defaultId = eventId } );
		}
	}

	/// <summary>
	/// RoomEventクラスを取得
	/// </summary>
	/// <param name="idx"></param>
	/// <returns></returns>
	public RoomEvent GetRoomEventRef( int idx )
	{
		return roomEvents[idx];
	}

	/// <summary>
	/// RoomEventクラスを配列で取得
	/// </summary>
	/// <returns></returns>
	public List<RoomEvent> GetRoomEventsRef()
	{
		// This is the live list; adding or removing entries here changes the manager's state.
		return roomEvents;
	}

	/// <summary>
	/// RoomEventクラスの複製List取得
	/// </summary>
	/// <returns></returns>
	public List<RoomEvent> GetRoomEventsCopy()
	{
		// This is a shallow copy, so the RoomEvent objects are still shared and editing their
		// fields affects the manager.
		return new List<RoomEvent>( roomEvents );
	}

	/// <summary>
	/// RoomEventクラスの数を取得
	/// </summary>
	/// <returns></returns>
	public int GetRoomEventNum()
	{
		return roomEvents.Count;
	}

	/// <summary>
	/// 初期イベント配列取得
	/// </summary>
	/// <returns></returns>
	public List<int> GetDefaultEventIdList()
	{
		return roomEvents.ConvertAll( new System.Converter<RoomEvent, int>( ( RoomEvent roomEvt ) => { return roomEvt.defaultId; } ) );
	}

	/// <summary>
	/// 現在イベント配列取得
	/// </summary>
	/// <returns></returns>
	public List<int> GetEventIdList()
	{
		return roomEvents.ConvertAll( new System.Converter<RoomEvent, int>( ( RoomEvent roomEvt ) => { return roomEvt.currentId; } ) );
	}

	/// <summary>
	/// 現在イベント配列置き換え
	/// </summary>
	/// <param name="eventIdList"></param>
	public void SetEventIdList( List<int> eventIdList )
	{
		for(int i = 0; i < roomEvents.Count; ++i)
		{
			// eventIdList must have at least as many entries as there are events, or this throws.
			// Extra entries are ignored, and default ids stay untouched.
			roomEvents[i].currentId = eventIdList[i];
		}
	}


	/// <summary>
	/// 淘汰イベント情報
	/// </summary>
	public class RoomEvent
	{
		/// <summary>
		/// イベントIDデフォルト値
		/// </summary>
		public int defaultId { get; set; }

		/// <summary>
		/// イベントIDくじ引き結果
		/// </summary>
		public int currentId { get; set; }

		/// <summary>
		/// イベントIDに置き換わる場合のカード欠片を一時的に保管する。
		/// </summary>
		public int fragmentsCardId { get; set; }

		/// <summary>
		/// プレイ済みかどうか
		/// </summary>
		public bool used { get; set; }



		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RoomEvent()
		{
			defaultId = 0;
			currentId = 0;
			fragmentsCardId = 0;    // 0は無効なCard欠片ID
			used = false;
		}
	}
}
