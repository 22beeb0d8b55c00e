/*
 * Attaches game-session helpers to a channel's GameObject. Setup builds a variable manager and a
 * party data queue over the channel's event router, plus a party member variable for one player
 * id, and OnDisable disposes the manager and the queue. The sync helpers wrap the channel's sync
 * object: they send a named sync, then poll or wait until it finishes, clearing it afterwards by
 * default. In local socket mode, Update installs LocalPublishControl once, so published data is
 * turned into a synthetic event and fed back through the router instead of the network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QmaWsGameControl : MonoBehaviour {
	private QmaWsChannelObject m_Channel;
	private QmaWsVariableManager m_VariableManager;
	private QmaWsPartyMemberVariable m_PartyMemberVariable;
	private QmaWsPartyDataQueue m_PartyDataQueue;

	public object m_DeckData; //!< モジュールローカルのdeckデータ
	public object m_DungeonData; //!< モジュールローカルのdungeonデータ
	public string m_Key;
	public int m_Seed;

	private BattleParty m_Party;
	private bool m_bLocal;

	// ======================================================
	public struct MEMBER {
		public QmaWampMemberList.MemberStatus status;//!< メンバー情報
		public BattleMemberStatus battleStatus;//!< バトル用のステータス

		public MEMBER( QmaWampMemberList.MemberStatus _status, BattleMemberStatus _battleStatus ) {
			this.status = _status;
			this.battleStatus = _battleStatus;
		}
	}
	// ======================================================

	// ======================================================
	protected QmaWsGameControl() {
	}

	/// <summary>
	/// バトルのチャンネル.
	/// </summary>
	public QmaWsChannelObject channel {
		get {
			return m_Channel;
		}
	}

	public QmaWsVariableManager variableManager {
		get {
			return m_VariableManager;
		}
	}

	public QmaWsPartyMemberVariable partyMemberVariable {
		get {
			return m_PartyMemberVariable;
		}
	}

	public QmaWsPartyDataQueue partyDataQueue {
		get {
			return m_PartyDataQueue;
		}
	}

	public BattleParty party {
		get {
			return m_Party;
		}
		set {
			m_Party = value;
		}
	}

	public bool isHost {
		get {
			// Relies on party having been assigned through its setter. BattleParty decides host
			// status against the channel member list.
			return party.IsHost( channel.memberList );
		}
	}

	public static QmaWsGameControl AddModule( QmaWsChannelObject _channel ) {
		QmaAccountFile accountFile = QmaAccountFile.GetInstance( );
		// Overload that takes the player id from the account file.
		return AddModule( _channel, accountFile.player_id );
	}
	public static QmaWsGameControl AddModule( QmaWsChannelObject _channel, string player_id ) {
		QmaWsGameControl gc = _channel.gameObject.AddComponent<QmaWsGameControl>( );
		gc.Setup( _channel, player_id );
		return gc;
	}

	private void Setup( QmaWsChannelObject _channel, string player_id ) { //1st need call
		m_Channel = _channel;
		m_VariableManager = new QmaWsVariableManager( m_Channel.eventRouter );
		m_PartyMemberVariable = new QmaWsPartyMemberVariable( m_VariableManager, player_id );
		m_PartyDataQueue = new QmaWsPartyDataQueue( m_Channel.eventRouter, m_Channel.memberList );
		m_bLocal = false;
	}

	/// <summary>
	/// The fields are nulled after disposal, so a second OnDisable does not dispose them again.
	/// </summary>
	void OnDisable() {
		if ( m_VariableManager != null ) {
			m_VariableManager.Dispose();
			m_VariableManager = null;
		}
		if ( m_PartyDataQueue != null ) {
			m_PartyDataQueue.Dispose();
			m_PartyDataQueue = null;
		}
	}

	/// <summary>
	///  ゲームのseed値を取得
	/// </summary>
	/// <returns></returns>
	public int GetGameSeed() {
		return m_Seed;
	}

	/// <summary>
	/// メンバーステータスを参照情報から取得.
	/// </summary>
	/// <returns>The view member.</returns>
	/// <param name="idx">Index.</param>
	public QmaWsGameControl.MEMBER GetViewMember( int idx ) {
		// Without a channel member list, a dummy member built from idx is returned, with the index
		// as text for its id. Otherwise the party maps the view index to a battle member, whose
		// idPlayer is then looked up in the member list.
		if ( m_Channel.memberList == null ) {
			var member = new QmaWampMemberList.MemberStatus( idx.ToString(), true );
			var battleStatus = GamePlayUtil.MakeDummyMember( idx );
			return new QmaWsGameControl.MEMBER( member, battleStatus );
		}
		var battleMember = party.GetStatusFromView( idx );
		return new QmaWsGameControl.MEMBER( m_Channel.memberList.GetMember( battleMember.idPlayer ), battleMember );
	}

	/// <summary>
	/// ゲームの開始.
	/// </summary>
	public void GameSyncStart() {
		// With no sync object the start sync is skipped, and IsGameSyncEnd then reports finished
		// at once.
		if ( m_Channel.sync == null ) {
			return;
		}
		SendSync( "quiz_start", null );
	}

	public bool IsGameSyncEnd() {
		if ( m_Channel.sync == null ) {
			return true;
		}
		// The quiz_start sync is cleared by the first call that sees it finished.
		return IsSyncFinish( "quiz_start" );
	}

	public IEnumerator CoSendSyncAndWait( string name, object variable = null, bool bWaitDraw = true, QmaWsSync.SyncedCallback cb = null, bool bClear = true ) {
		m_Channel.sync.SendSync( name, variable, cb );
		// 全員の通信が完了するのを待つ
		if ( bWaitDraw ) {
			// The loading overlay appears only when bWaitDraw is set, and it is hidden under the
			// same "GameSync" key once the wait ends.
			SingletonBehaviour<Loading>.Instance.SetText( Master.StringAccessor.Get("LOADING_MESSAGE_WAIT_MEMBER"));
			SingletonBehaviour<Loading>.Instance.Show( "GameSync", false );
			ScreenInfo.SetActiveGuardFilter( false );
		}
		yield return m_Channel.sync.CoWaitSyncFinish( name, bClear );
		if ( bWaitDraw ) {
			SingletonBehaviour<Loading>.Instance.Hide( "GameSync", true );
		}
	}

	/// <summary>
	/// 同期通信送信.
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="variable">送るデータ.</param>
	public void SendSync( string name, Hashtable variable ) {
		m_Channel.sync.SendSync( name, variable, null );
	}

	/// <summary>
	/// 同期通信終端待ち.
	/// </summary>
	/// <returns>if set to <c>true</c> [b clear to sync].</returns>
	/// <param name="name">Name.</param>
	public bool IsSyncFinish( string name, bool bClearToSync = true ) {
		bool ret = m_Channel.sync.IsSyncFinish( name );
		// The clear happens only after a finished check, so an unfinished sync stays in place for
		// the next poll.
		if ( ret && bClearToSync ) {
			m_Channel.sync.Clear( name );
		}
		return ret;
	}

	void Update() {
		// m_bLocal ensures the hooks are installed once, on the first Update after the socket
		// enters local mode.
		if ( m_bLocal == false && this.channel.socket.isLocalMode == true ) {
			channel.eventRouter.OfflinePacketControl( LocalPublishControl );
			channel.eventRouter.SetPublishFook( LocalPublishControl );
			m_bLocal = true;
		}
	}

	/// <summary>
	/// Builds the arguments in event-message order: message type, subscription id, 0, options
	/// holding the topic and current variable values, an empty list, then param as keyword
	/// arguments. A non-null var is applied offline to the variable manager first, so the echoed
	/// values already include it.
	/// </summary>
	private void LocalPublishControl( Dictionary<string, System.Object> param, System.Object var ) {
		var kw = new Dictionary<string, System.Object>( );
		kw.Add( QmaWsVarName.RoomEvent.EnemyCounter, 0 );
		if ( var != null ) {
			m_VariableManager.OfflineControl( var );
		}
		var argments = new List<System.Object>( );
		argments.Add( QmaWampDef.MSG_EVENT );
		argments.Add( channel.eventRouter.subscribeControl.subscriptionId );
		argments.Add( 0 );
		var opts = new Dictionary<string, System.Object>( );
		opts.Add( "topic", channel.eventRouter.subscribeControl.topic );
		opts.Add( "var", m_VariableManager.values );
		argments.Add( opts );
		argments.Add( new List<System.Object>( ) ); //（[パブリッシャID, 引数, 追加引数（KW）]）の三つ組
		argments.Add( param );
		channel.eventRouter.Callback( QmaWampDef.MSG_EVENT, argments );
	}
}
