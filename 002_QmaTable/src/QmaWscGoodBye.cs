/*
 * Sends a WAMP GOODBYE with empty details and a reason, then runs an optional callback.
 */
using System.Collections;
using System.Collections.Generic;

// GOODBYEコマンド
public class QmaWscGoodBye : QmaWsCommand
{
	// 送信後のコールバック
	public delegate void SENDCALLBACK();

	// 理由
	private string m_Reason;

	// コールバック
	private SENDCALLBACK m_Cb;

	/// <summary>コンストラクタ</summary>
	public QmaWscGoodBye( string reason, SENDCALLBACK cb )
	{
		// A null reason becomes an empty string, so the message always carries a reason string.
		m_Reason = reason == null ? string.Empty : reason;
		m_Cb = cb;
	}

	/// <summary>
	/// 送信
	/// </summary>
	public override void send( QmaWsBase ws )
	{
		var message = new List<object>();
		message.Add( QmaWampDef.MSG_GOODBYE );
		var details = new Hashtable();
		message.Add( details );
		message.Add( m_Reason );
		ws.Send( message );

		// The callback runs right after ws.Send returns.
		if( m_Cb != null ) {
			m_Cb();
		}
	}
}
