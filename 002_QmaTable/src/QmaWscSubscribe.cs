/*
 * Sends a WAMP SUBSCRIBE for one topic with empty options; the request ID is fixed at construction
 * and readable through requestId.
 */
using System.Collections;
using System.Collections.Generic;

// SUBSCRIBEコマンド
public class QmaWscSubscribe : QmaWsCommand
{
	// リクエストID
	private uint m_RequestId;

	// トピック
	private string m_Topic;

	/// <summary>コンストラクタ</summary>
	public QmaWscSubscribe( string topic )
	{
		m_RequestId = QmaWsBase.MakeRequestId();
		m_Topic = topic;
	}

	// リクエストID
	public uint requestId { get { return m_RequestId; } }

	/// <summary>
	/// 送信
	/// </summary>
	public override void send( QmaWsBase ws )
	{
		var message = new List<object>();
		message.Add( QmaWampDef.MSG_SUBSCRIBE );
		message.Add( m_RequestId );
		var options = new Hashtable();
		message.Add( options );
		// The topic is sent as given, with no check for null or empty text.
		message.Add( m_Topic );
		ws.Send( message );
	}
}
