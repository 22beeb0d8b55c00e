/*
 * Sends the WAMP HELLO that opens a session, announcing publisher, subscriber and caller roles.
 */
using System.Collections;
using System.Collections.Generic;

// HELLOコマンド
public class QmaWscHello : QmaWsCommand
{
	// pingを使うかどうか
	private bool m_bPing;

	/// <summary>コンストラクタ</summary>
	public QmaWscHello( bool bPing )
	{
		m_bPing = bPing;
	}

	/// <summary>
	/// 送信
	/// </summary>
	public override void send( QmaWsBase ws )
	{
		var message = new List<object>();
		message.Add( QmaWampDef.MSG_HELLO );
		// The realm is left as an empty string.
		message.Add( string.Empty );
		var details = new Hashtable();
		message.Add( details );

		// 役割
		var roles = new Hashtable();
		roles.Add( "publisher", new Hashtable() );
		roles.Add( "subscriber", new Hashtable() );
		roles.Add( "caller", new Hashtable() );
		details.Add( "roles", roles );

		// セッション
		details.Add( "ssid", SingletonBehaviour<QmaRequest>.Instance.GetSession() );
		// The session ID from QmaRequest is added just above, and ping tells the server whether
		// this client uses pings.
		details.Add( "ping", m_bPing );

		ws.Send( message );
	}
}
