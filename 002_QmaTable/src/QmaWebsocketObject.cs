/*
 * Owns the single websocket connection, kept on a GameObject in a separate scene named MultiWork
 * and reached through a static reference. CoCreateWebsocket must run first: it builds the scene
 * and object and either connects or only creates the connection object, and CoFinishWebsocket
 * disconnects and unloads the scene. Every frame, Update pumps received messages while the socket
 * is open and counts frames without an open connection; isLocalMode turns true once that count
 * reaches five.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WebSocketSharp;
using System;
using UnityEngine.SceneManagement;

// websocketのオブジェクト
public class QmaWebsocketObject : MonoBehaviour
{
	private static readonly string LOG_SECT = string.Empty;
	
	// ワークシーン名
	private static readonly string multiWorkSceneName = "MultiWork";
	
	// WSクラス
	private static QmaWebsocketObject s_WsObj = null;
	
	// 通信
	private QmaWsConnection m_Connection = null;

	// 内部状態カウント
	private uint m_CntClosed = 0;

	// オフラインと判定するカウント
	private static readonly uint CLOSE_JUDGE_CNT = 5;

	/// <summary>コンストラクタ</summary>
	protected QmaWebsocketObject() { }
	
	// 通信クラス
	public QmaWsConnection connection { get { return m_Connection; } }
	
	// オープン状態かどうか
	public bool isOpen {
		get {
			if(m_Connection == null) { return false; }
			return m_Connection.isOpen;
		}
	}
	
	//オフラインモードかどうか
	public bool isLocalMode {
		// In disconnect mode Connect never runs, so five Update frames after creation this turns
		// true; after Connect the count restarts from zero.
		get{ return (m_CntClosed >= CLOSE_JUDGE_CNT); }
	}
	
	/// <summary>
	/// システム初期化(エントリ)
	/// </summary>
	public static IEnumerator CoCreateWebsocket( bool disconnectMode = false )
	{
		
		// すでにWSが存在する可能性があるのでチェック
		if(SceneManager.GetSceneByName(multiWorkSceneName).IsValid()) {
			// An existing MultiWork scene means setup already ran; nothing is replaced, and the
			// static reference stays as it was.
			yield break;
		}
		
		// ワークシーンを作成
		Scene scene = SceneManager.CreateScene(multiWorkSceneName);
		
		// WSオブジェクトを作成
		GameObject objWs = new GameObject( "QmaWebsocket", typeof(QmaWebsocketObject) );
		
		// SceneにWSオブジェクトをシーンに挿入
		SceneManager.MoveGameObjectToScene(objWs, scene);
		
		// WSオブジェクト拾得
		s_WsObj = objWs.GetComponent<QmaWebsocketObject>();

		// 接続モードなら
		if( !disconnectMode ) {
			
			// 接続
			yield return s_WsObj.Connect();
		}
		// 非接続モードに
		else {
			// 通信クラスを生成するだけにとどめる
			s_WsObj.m_Connection = new QmaWsConnection();
		}
	}
	
	/// <summary>
	/// システム終了(エントリ)
	/// </summary>
	public static IEnumerator CoFinishWebsocket()
	{
		// ワークシーンを取得
		Scene scene = SceneManager.GetSceneByName(multiWorkSceneName);
		if(!scene.IsValid()) { yield break; }	// なかったら何もしない
		
		// WSオブジェクトが生きていたら
		if( s_WsObj != null ) {
			
			// WSオブジェクトが正常状態なら切断する
			yield return s_WsObj.Disconnect();
			s_WsObj = null;
		}
		
		// シーンを終了させる（使用している可能性を全て消す）
		yield return SceneManager.UnloadSceneAsync(scene.name);
	}
	
	/// <summary>
	/// WSオブジェクトを拾得する
	/// </summary>
	public static QmaWebsocketObject GetWebsocketObject()
	{
		return s_WsObj;
	}
	
	/// <summary>
	/// 接続する
	/// </summary>
	IEnumerator Connect()
	{
		//　生成
		m_Connection = new QmaWsConnection();

		
		// The socket address comes from the cached server URL response, which must be loaded
		// before connecting.
		string uri = ResponseCacheBase<ServerURLCache>.Instance.Get().socket;
		
		// 通信実行
		yield return m_Connection.Connect(uri);
		
		// 通信完了なら
		m_CntClosed = 0;
	}
	
	/// <summary>
	/// 切断する
	/// </summary>
	public IEnumerator Disconnect()
	{
		if( m_Connection != null ) {
			yield return m_Connection.Disconnect();
			// Clearing the field afterwards makes isOpen report false and stops Update from
			// pumping messages.
			m_Connection = null;
		}
	}
	
	void OnDisable()
	{
		if(m_Connection != null && m_Connection.isOpen == true) {
			m_Connection.Dispose();
			m_Connection = null;
		}
	}
	
	// アプリケーションフォーカス
	void OnApplicationFocus( bool focus )
	{
		// フォーカスはずして、
		// 切断完了ならば切断フラグをたてる
		if( !focus
		&&	(m_Connection != null)
		&&	( m_Connection.socketState != WebSocketState.Closed) )
		{
			// Unlike in OnDisable, the disposed connection stays assigned here, so isOpen keeps
			// asking it for its state.
			m_Connection.Dispose();
		}
	}
	
	void Update()
	{
		// リクエスト
		if( m_Connection != null ) {
			// WS通信中であれば
			if( m_Connection.socketState == WebSocketState.Open ) {   
				m_Connection.RecvProcess();

			}
		}

	    // 接続できない場合はカウント増やす（カウントが大きくなりすぎてもオーバーフローしないように）
		if( !this.isOpen && m_CntClosed < CLOSE_JUDGE_CNT ) {
			m_CntClosed++;
		}
	}


		
	// 指定シーンがwebsocketのシーンかどうか
	public static bool IsWebsocketScene( Scene scene )
	{
		return IsWebsocketScene( scene.name );
	}
	
	// 指定シーンがwebsocketのシーンかどうか
	public static bool IsWebsocketScene( string sceneName )
	{
		// The name must equal MultiWork; CompareTo compares using the current culture.
		return ( sceneName.CompareTo(multiWorkSceneName) == 0);
	}
}
