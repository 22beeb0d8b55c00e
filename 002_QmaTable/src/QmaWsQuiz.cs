/*
 * Connects the quiz to the network game control. Each pick is published under the "quizsel" tag
 * with the sender's origin index, the choice index and a time. Picks received on that tag are
 * converted to view indexes and handed to the callback unless they came from this client. When
 * built with a null control, no event is registered, sends return at once and the getters return
 * fixed debug values. The scene lookup is kept apart so bot units can be reached by view index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class QmaWsQuiz {
	//=============================================================
	public delegate void CALLBACK( int idxMember, uint time, Dictionary<string,object> data );

	private GamePlayScene m_Scene;
	private QmaWsGameControl m_GameControl;
	private CALLBACK m_Cb;

	/// <summary>
	/// Callback is registered only when a control is given, so with a null control the CALLBACK
	/// never fires. m_Scene is null when no GamePlayScene exists, and then GetCom returns null.
	/// </summary>
	public QmaWsQuiz( QmaWsGameControl control, CALLBACK cb ) {
		m_GameControl = control;
		m_Cb = cb;

		if( m_GameControl == null ) {
			//テスト用
		} else {
			m_GameControl.channel.eventRouter.AddTagEventCallback( "quizsel", Callback );
		}

		//自クライアントに表示している味方メンバーユニット情報(※ここからは元のインデックスでアクセス可能。bot の操作に必要)
		m_Scene = UnityEngine.Object.FindObjectOfType<GamePlayScene>();
	}

	public int GetGameSeed() {
		if( m_GameControl == null ) {
			//同期用情報のデバッグ用
			return 573;
		}
		return m_GameControl.GetGameSeed();
	}

	public int GetNumMember() {
		if( m_GameControl == null ) {
			//人数分のデバッグ用
			return 4;
		}
		return( m_GameControl.party.GetMemberCount() );
	}

	public int GetMyMemberIndex() {
		if( m_GameControl == null ) {
			//自分のインデックス用のデバッグ用
			return 0;
		}
		return( m_GameControl.party.GetMyselfViewIndex() );
	}

	/// <summary>
	/// With a null control a dummy member is built whose member-list entry uses idx as its text id.
	/// </summary>
	public QmaWsGameControl.MEMBER GetMember( int idx ) {
		if( m_GameControl == null ) {
			//ひとはデバッグ用
			QmaWampMemberList.MemberStatus memberList = new QmaWampMemberList.MemberStatus( idx.ToString(), true );
			BattleMemberStatus member = GamePlayUtil.MakeDummyMember( idx );
			return( new QmaWsGameControl.MEMBER( memberList, member ) );
		}
		return( m_GameControl.GetViewMember( idx ) );
	}

	public void GameSyncStart() {
		if( m_GameControl == null ) return;//テスト用
		m_GameControl.GameSyncStart();
	}

	public bool IsGameSyncEnd() {
		if( m_GameControl == null ) return( true );//テスト用
		return( m_GameControl.IsGameSyncEnd() );
	}

	/// <summary>
	/// Sends this client's own origin index. When the message comes back through Callback it is
	/// dropped by the myself check, so the caller must apply its own pick locally.
	/// </summary>
	public void GameSelect( int idx, uint time ) {
		if( m_GameControl == null ) return;//テスト用
		QmaHashtable data = new QmaHashtable();
		data[ "id" ] = m_GameControl.party.GetMyselfOriginIndex();
		data[ "index" ] = idx;
		data[ "time" ] = time;
		m_GameControl.channel.eventRouter.Publish( "quizsel", data, null );
	}

	public void GameSelectBot( int idxPlayerView, int idx, uint time ) {
		if( m_GameControl == null ) return;//テスト用
		QmaHashtable data = new QmaHashtable();
		// A bot pick is sent with the origin index of the view index it was given, since Callback
		// treats every id as an origin index.
		data[ "id" ] = m_GameControl.party.ConvertIndexViewToOrigin( idxPlayerView );
		data[ "index" ] = idx;
		data[ "time" ] = time;
		m_GameControl.channel.eventRouter.Publish( "quizsel", data, null );
	}

	/// <summary>
	/// Same payload as GameSelect plus x and y. Callback passes the whole data dictionary on, so
	/// receivers can read these keys.
	/// </summary>
	public void GameSelect2( int idx, int x, int y, uint time ) {
		if( m_GameControl == null ) return;//テスト用
		QmaHashtable data = new QmaHashtable();
		data[ "id" ] = m_GameControl.party.GetMyselfOriginIndex();
		data[ "index" ] = idx;
		data[ "x" ] = x;
		data[ "y" ] = y;
		data[ "time" ] = time;
		m_GameControl.channel.eventRouter.Publish( "quizsel", data, null );
	}

	//bot の指の操作と座標を取得する際に使う...
	public BattleUnitCom GetCom( int idx ) {
		if( m_Scene != null ) {
			int idxEntity = m_Scene.party.ConvertIndexViewToOrigin( idx );
			return( m_Scene.GetCom( idxEntity ) );
		}
		return( null );
	}

	/// <summary>
	/// id and time are read through ToString and Parse, so any numeric type in the payload works,
	/// while a missing key or a non-numeric value throws. Filtering is by view index: an id whose
	/// view index is this client's own is dropped.
	/// </summary>
	private void Callback( string tag, Dictionary<string,object> detail, Dictionary<string,object> data ) {
		int idx =  Int32.Parse( data[ "id" ].ToString() );
		uint time =  UInt32.Parse( data[ "time" ].ToString() );
		int idxView = m_GameControl.party.ConvertIndexOriginToView( idx );
		if( m_GameControl.party.IsMyselfViewIndex( idxView ) ) {
			//自分が送信したデータを受け取っている
			return;
		}
		if( m_Cb != null ) {
			//受信データを取得
			m_Cb( idxView, time, data );
		}
	}
}
