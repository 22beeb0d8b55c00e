/*
 * Tracks a matching room over a WebSocket channel. Router events arriving at Callback update the
 * room member list, host id, confirmation, re-entry, start result, dungeon, deck and key, which
 * callers poll through the properties. Coroutines issue multi.* RPCs for entry, exit, disconnect,
 * entry check, game start and dungeon creation, recording failures with SetError. Setup starts
 * CoCheck, which every half second compares announced players and the previous member snapshot
 * against the channel member list. It asks the server to disconnect any player who is missing or
 * not alive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// マッチングルームをWebSocket化.
/// </summary>
class QmaWsMatchingRoom : MonoBehaviour {
	private QmaWsChannelObject m_Channel;

	private QmaWampMemberList m_MemberList;
	private DateTime m_Timestamp;
	private List<string> m_RoomList = new List<string>( );
	/// <summary>
	/// Player ids from the latest connect_players event that are waiting for a presence check in
	/// CoCheck; cleared after each check.
	/// </summary>
	private List<string> m_CheckList = new List<string>( );
	/// <summary>
	/// Snapshot of the channel member list from the previous CoCheck pass, null before the first
	/// pass.
	/// </summary>
	private QmaWampMemberList.MemberStatus[] m_List = null;
	private string m_strErrorCode;
	private string m_strErrorMessage;
	private bool m_bError;
	private bool m_bMatchingConfirm;
	private bool m_bReEntry;
	private bool m_bStartGame;
	private bool m_bCreateDungeon;
	private object m_DungeonData;
	private object m_DeckData;
	private string m_Key;

	// ======================================================

	private string m_HostId;

	private QmaWsMatchingRoom() {
	}

	#region ======= 外部から参照するプロパティ =======

	// エラーが発生しているか
	public bool isError { get { return m_bError; } }
	// エラーコード
	public string errorCode { get { return m_strErrorCode; } }
	// エラーメッセージ
	public string errorMessage { get { return m_strErrorMessage; } }
	// hostプロパティ
	public string hostId { get { return m_HostId; } }
	// ホストかどうか
	public bool isHost {
		get {
			QmaAccountFile accountFile = QmaAccountFile.GetInstance( );
			// True when the host id last received, from entry or a host_id event, matches this
			// account's player id.
			return ( m_HostId.CompareTo( accountFile.player_id ) == 0 );
		}
	}
	// マッチング済みかどうか
	public bool isMatchingConfirm {
		get {
			return m_bMatchingConfirm;
		}
	}
	// マッチングし直しかどうかわかるやつ
	public bool isReEntry {
		get {
			return m_bReEntry;
		}
	}
	// 開始命令受け取り
	public bool isRecvStartGame {
		get {
			return m_bStartGame;
		}
	}
	// ダンジョン作成命令をもらったか
	public bool isRecvCreateDungeon {
		get {
			return m_bCreateDungeon;
		}
	}
	/// <summary>
	/// メンバーリストを取得
	/// </summary>
	public List<string> memberList {
		get {
			return m_RoomList;
		}
	}
	/// <summary>
	/// 受け取ったダンジョンデータを取得
	/// </summary>
	public object dungeonData {
		get {
			return m_DungeonData;
		}
	}
	/// <summary>
	/// 受け取ったデッキデータを取得
	/// </summary>
	public object deckData {
		get {
			return m_DeckData;
		}
	}
	public string key {
		get {
			return m_Key;
		}
	}

	#endregion
	// ======================================================
	#region ======= 外部から参照する関数 =======
	/// <summary>
	/// MatchingRoomオブジェクト作成
	/// </summary>
	/// <param name="obj">ゲームオブジェクト</param>
	/// <param name="channel">チャンネル</param>
	/// <returns>マッチングルームオブジェクト</returns>
	public static QmaWsMatchingRoom CreateWsMatchingRoom( GameObject obj, QmaWsChannelObject channel ) {
		QmaWsMatchingRoom matchingRoomControl = obj.AddComponent<QmaWsMatchingRoom>( );
		matchingRoomControl.Setup( channel );
		return matchingRoomControl;
	}
	#endregion
	// ======================================================
	/// <summary>
	/// マッチングルームオブジェクト初期化
	/// </summary>
	/// <param name="channel">チャンネル</param>
	private void Setup( QmaWsChannelObject channel ) {
		this.m_HostId = string.Empty;
		// チャンネル設定
		m_Channel = channel;
		m_strErrorMessage = string.Empty;
		m_bError = false;
		m_bMatchingConfirm = false;
		m_bReEntry = false;
		m_bStartGame = false;
		m_Channel.eventRouter.AddEventCallback( Callback );
		m_MemberList = m_Channel.memberList;
		//!< メンバーリストをチェックしてクライアントが残っているかを確認する死活監視
		StartCoroutine( CoCheck( ) );
	}

	/// <summary>
	/// マッチング部屋エントリー処理
	/// </summary>
	/// <returns>The entry.</returns>
	/// <param name="idChara">Identifier chara.</param>
	/// <param name="idFragments">Identifier fragments.</param>
	public IEnumerator CoEntry( QmaEnums.CharaId idChara, uint idFragments ) {
		// Any earlier connection of this player is dropped first, and the host id is reset so no
		// stale value is reported while the entry call is pending.
		yield return CoDisconnect( );
		this.m_HostId = string.Empty;
		var resultEntryRoom = new CoroutineOutParameter<QmaWsCallControl.CallResult>();
		yield return m_Channel.eventRouter.CallEntry( idChara, idFragments, resultEntryRoom );
		// A null output also counts as an error, and SetError then falls back to the default code
		// and message.
		if ( resultEntryRoom.output == null || resultEntryRoom.output.isError ) {
			SetError( resultEntryRoom.output );
			yield break;
		}
		var dic = resultEntryRoom.output.result as Dictionary<string, System.Object>;
		this.m_HostId = dic["host_id"].ToString( );
	}

	public IEnumerator CoExitRoom() {
		if (isMatchingConfirm) {
			// 抜けれないので切断
			yield return CoDisconnect();
		} else {
			var call = new QmaWsCallControl( m_Channel.socket.connection );
			yield return call.Call("multi.ExitRoom", GameRequest.Multi.MakeParamExitRoom());
			// 切断はなしで、宣言だけして抜ける
		}
		// Both paths mark the subscription as ended locally and clear the re-entry flag.
		m_Channel.eventRouter.subscribeControl.SetUnsubscribed();
		this.m_bReEntry = false;
	}

	/// <summary>
	/// 自分の接続を切断する
	/// </summary>
	public IEnumerator CoDisconnect() {
		// Uses the event router's connection, whereas the other calls use the socket's connection.
		var call = new QmaWsCallControl( m_Channel.eventRouter.connection );
		// 自分のプレイヤーIDを取得
		QmaAccountFile accountFile = QmaAccountFile.GetInstance( );
		yield return call.Call("multi.Disconnect", GameRequest.Multi.MakeParamDisconnect( accountFile.player_id ) );
	}

	/// <summary>
	/// 自分以外の入室時間チェック
	/// </summary>
	/// <param name="sec"></param>
	/// <returns></returns>
	public IEnumerator CoCheckEntry( int sec ) {
		var call = new QmaWsCallControl( m_Channel.socket.connection );
		yield return call.Call("multi.EntryCheck", GameRequest.Multi.MakeParamEntryCheck( sec ) );
		if (call.isError) {
			SetError( call.result );
		}
		yield return null;
	}

	/// <summary>
	/// ゲーム開始処理開始
	/// </summary>
	public IEnumerator CoStartGame() {
		var call = new QmaWsCallControl( m_Channel.socket.connection );
		yield return call.Call("multi.StartGame", new Hashtable() );
		if (call.isError) {
			SetError( call.result );
		} else {
			Dictionary<string, System.Object> odic = call.result.result as Dictionary<string, System.Object>;
			int.Parse( odic["result"].ToString( ) );
		}
	}

	/// <summary>
	/// ダンジョン作成
	/// </summary>
	public IEnumerator CoCreateDungeon() {
		var call = new QmaWsCallControl( m_Channel.socket.connection );
		yield return call.Call("multi.CreateDungeon", new Hashtable() );
		if (call.isError) {
			SetError( call.result );
		}
	}

	private IEnumerator CoCheck() {
		while ( true ) {
			// The loop ends only when the member list captured in Setup is null, and this is
			// checked on every pass.
			if ( m_MemberList == null ) {
				yield break;
			}
			List<string> disconnectList = new List<string>( );
			// Ids from connect_players that the member list does not contain are queued for
			// disconnection, except this player's own id.
			if ( m_CheckList.Count > 0 ) {
				for ( int i = 0; i < m_CheckList.Count; ++ i ) {
					string chkId = m_CheckList[ i ];
					bool isFound = false;
					bool isMe = ( chkId.CompareTo( m_MemberList.myId ) == 0 );
					if ( isMe ) { // 自分だったらスキップ.
						continue;
					}
					for ( int j = 0; j < m_MemberList.memberCount; ++ j ) {
						string itemId = m_MemberList.GetPlayerId(j);
						if ( chkId.CompareTo( itemId ) == 0 ) {
							isFound = true;
							break;
						}
					}
					if ( ! isFound ) { // 通知あった時点で、居ないなら何かしら異常な状態なので切断させる.
						disconnectList.Add( chkId );
					}
				}
				m_CheckList.Clear( );
				m_Timestamp = m_MemberList.timestamp;
			}
			// Members in the previous snapshot that have left the list, or whose bAlive is false,
			// are queued as well. For example, a player seen last pass who now has bAlive false is
			// disconnected on this pass.
			if ( m_List != null ) {
				for ( int i = 0; i < m_List.Length; ++ i ) {
					string chkId = m_List[i].id;
					bool isFound = false;
					for ( int j = 0; j < m_MemberList.memberCount; ++ j ) {
						string itemId = m_MemberList.GetPlayerId( j );
						if ( chkId.CompareTo( itemId ) == 0 ) {
							// 放置状態かどうか?
							if ( m_MemberList.GetMember( itemId ).bAlive == true ) {
								isFound = true;
							}
							break;
						}
					}
					if ( ! isFound ) {
						disconnectList.Add( chkId );
					}
				}
			}
			// Disconnect calls run one after another without their results being checked. An id
			// found by both checks is sent twice.
			for ( int loop = 0; loop < disconnectList.Count; ++ loop ) {
				var call = new QmaWsCallControl( m_Channel.eventRouter.connection );
				yield return call.Call("multi.Disconnect", GameRequest.Multi.MakeParamDisconnect( disconnectList[loop] )	);
			}
			// The snapshot is taken after the disconnect calls, so the next pass judges whoever is
			// in the list at this point.
			m_List = m_MemberList.memberList.ToArray();
			yield return new WaitForSeconds( 0.5f );
		}
	}

	// ======================================================

	public void Callback( Dictionary<string, System.Object> detail2, IList argment, Dictionary<string, System.Object> argmentkw ) {
		// connect_players replaces the room list and adds every id to the check list.
		// exit_player_id is considered only when connect_players is absent.
		if ( argmentkw.ContainsKey( "connect_players" ) ) {
			var array = argmentkw["connect_players"] as IList;
			m_RoomList.Clear( );
			for ( int i = 0; i < array.Count; ++ i ) {
				var userId = array[i].ToString( );
				m_CheckList.Add( userId );
				m_RoomList.Add( userId );
			}
			m_Timestamp = DateTime.UtcNow;
		} else if ( argmentkw.ContainsKey( "exit_player_id" ) ) {
			string userId = argmentkw["exit_player_id"].ToString( );
			m_RoomList.Remove( userId );
			// If this player is the one who exited, the default error is set.
			if ( userId.CompareTo( m_Channel.memberList.myId ) == 0 ) {
				SetErrorDefault( );
				m_bError = true;
			}
		}
		if ( argmentkw.ContainsKey( "re_entry" ) ) {
			int e = int.Parse( argmentkw["re_entry"].ToString( ) );
			// Any nonzero re_entry sets the flag; a zero value does not clear it.
			if ( e != 0 ) {
				m_bReEntry = true;
			}
		}
		if ( argmentkw.ContainsKey( "host_id" ) ) {
			this.m_HostId = argmentkw["host_id"].ToString( );
		}
		if ( argmentkw.ContainsKey( "room_status" ) ) {
			// Either a MatchingEnd room status or a start command confirms matching. Nothing in
			// this class resets the flag.
			int status = int.Parse( argmentkw["room_status"].ToString( ) );
			if ( status == (int)QmaEnums.MultiRoomStatus.MatchingEnd ) {
				m_bMatchingConfirm = true;
			}
		}
		if ( argmentkw.ContainsKey( "command" ) ) {
			string command = argmentkw["command"].ToString();
			if ( command.CompareTo( "start" ) == 0 ) {
				m_bMatchingConfirm = true;
			}
		}
		if ( argmentkw.ContainsKey( "start_result" ) ) {
			var resStart = int.Parse( argmentkw["start_result"].ToString( ) );
			if ( resStart == 1 ) { //!< すべてのユーザーが参加してゲーム画面へ行った.
				m_bStartGame = true;
			} else {
				// Any start_result other than 1 sets the default error and leaves isRecvStartGame
				// false.
				SetErrorDefault( );
			}
		}
		if ( argmentkw.ContainsKey( "dungeon" ) ) {
			m_DungeonData = argmentkw["dungeon"];
			// Dungeon data raises isRecvCreateDungeon, while deck and key are stored without a
			// flag.
			m_bCreateDungeon = true;
		}
		if ( argmentkw.ContainsKey( "deck" ) ) {
			m_DeckData = argmentkw["deck"];
		}
		if ( argmentkw.ContainsKey( "key" ) ) {
			m_Key = argmentkw["key"].ToString();
		}
	}

	private void SetErrorDefault() {
		// Used when no call result is available, when this player exits, or when the start fails.
		SetError( 610.ToString(), Master.StringAccessor.Get( "DIALOG_CONNECTION_MESSAGE_ERROR" ) );
	}
	private void SetError( string code, string message ) {
		m_strErrorCode = code;
		m_strErrorMessage = message;
		m_bError = true;
	}
	private void SetError( QmaWsCallControl.CallResult callResult ) {
		if ( callResult == null ) {
			SetErrorDefault();
		} else {
			SetError(callResult.errorCode, callResult.errorMessage );
		}
	}

	private static readonly string LOG_SECT = "WsMatchingRoom";
}
