/*
 * A per-channel component placed under the websocket object that bundles an event router, a member
 * list and a sync object. Create or Setup must run before anything else is used: the router is
 * built on the socket's connection, the member list on the router, and the sync object on both.
 * CoSubscribe, SubscribeOffline and CoUnsubscribe drive the router's subscription, and Update
 * forces the member list offline whenever the socket has fallen into local mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

// wsでのチャンネル
public class QmaWsChannelObject : MonoBehaviour
{
	private static readonly string LOG_SECT = "QmaWsChannelObject";
	
	// ソケット
	private QmaWebsocketObject m_Socket = null;
	
	// イベントルータ
	private QmaWsEventRouter m_EvRouter = null;

	// メンバリスト
	private QmaWampMemberList m_MemberList = null;
	
	// 状態同期
	private QmaWsSync m_Sync = null;

	/// <summary>コンストラクタ</summary>
	protected QmaWsChannelObject() { }
	
	// ソケット
	public QmaWebsocketObject socket { get { return m_Socket; } }
	
	// イベントルータ
	public QmaWsEventRouter eventRouter { get { return m_EvRouter; } }
	
	// メンバリスト
	public QmaWampMemberList memberList { get { return m_MemberList; } }
	
	// シンク
	public QmaWsSync sync { get { return m_Sync; } }

	/// <summary>
	/// 生成(外部から呼び出してセットする)
	/// </summary>
	public static QmaWsChannelObject Create( QmaWebsocketObject socket, string name )
	{
		GameObject obj = new GameObject(name, typeof(QmaWsChannelObject));
		obj.transform.SetParent( socket.transform, false );
		QmaWsChannelObject comp = obj.GetComponent<QmaWsChannelObject>();
			comp.Setup( socket, name );
		
		return comp;
	}

	/// <summary>
	/// 設定
	/// </summary>
	public void Setup( QmaWebsocketObject socket, string name )
	{
		var accountFile = QmaAccountFile.GetInstance();
		var loginId = accountFile.player_id;
		
		m_Socket = socket;
		m_EvRouter = new QmaWsEventRouter( m_Socket.connection, ResponseCacheBase< UserDataCache >.Instance.Get().UserId);
		m_MemberList = new QmaWampMemberList( eventRouter, loginId );
		m_Sync = new QmaWsSync( eventRouter, memberList );
	}
	
	/// <summary>
	/// トピックを登録する
	/// </summary>
	public IEnumerator CoSubscribe( string topic, CoroutineOutParameter<QmaWsSubscribeControl.State> result )
	{
		
		// 登録
		yield return eventRouter.Subscribe( topic );

		// The caller reads the outcome through result once the coroutine ends; Error is passed out
		// the same way as success.
		result.output = eventRouter.subscribeControl.state;

		// 登録に失敗したら終了
		if( eventRouter.subscribeControl.state == QmaWsSubscribeControl.State.Error )
		{
			yield break;
		}

	}

	/// <summary>
	/// オフラインモードにする
	/// </summary>
	public void SubscribeOffline()
	{
		eventRouter.SetSubscribed( "offline", 0 );
		// Offline mode registers a subscription named offline with ID 0 and adds the local
		// player's own entry to the member list.
		var memStat = new QmaWampMemberList.MemberStatus( memberList.myId, true );
		memberList.memberList.Add( memStat );
	}

	/// <summary>
	/// 未登録の形にする
	/// </summary>
	public IEnumerator CoUnsubscribe()
	{
		if( eventRouter.subscribeControl.state == QmaWsSubscribeControl.State.Subscribed  ){
			yield return eventRouter.Unsubscribe();
		}
	}
	
	/// <summary>
	/// 異常終了させる
	/// </summary>
	public void DestroyAbnormally()
	{
	}
	
	/// <summary>
	/// 正常終了させる
	/// </summary>
	public IEnumerator DestroyNormally()
	{
		// Teardown runs in reverse of Setup: the sync and member list go before the router they
		// were built on, and the router unsubscribes before it is disposed.
		m_Sync.Dispose();
		m_MemberList.Dispose();
		
		if( m_EvRouter.subscribeControl.state == QmaWsSubscribeControl.State.Subscribed  ){
			yield return m_EvRouter.Unsubscribe();
		}
		
		m_EvRouter.Dispose();
	}
	
	void OnDisable()
	{
		m_Sync.Dispose();
		m_MemberList.Dispose();
		// The router is disposed here only while its socket is open.
		if( m_EvRouter.isSocketOpen )
		{
			m_EvRouter.Dispose();
		}
	}

	void Update()
	{
		// SetOffline is called on every frame that local mode holds, not just once.
		if( socket.isLocalMode ) {
			// メンバリストをクリアする
			memberList.SetOffline();
		}
	}
}
