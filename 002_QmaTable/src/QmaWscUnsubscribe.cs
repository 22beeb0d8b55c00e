/*
 * Sends a WAMP UNSUBSCRIBE that names the subscription by its ID, with a new request ID taken at
 * construction.
 */
using System.Collections.Generic;

// UNSUBSCRIBEコマンド
public class QmaWscUnsubscribe : QmaWsCommand
{
	// リクエストID
	private uint m_RequestId;

	// 登録ID
	private ulong m_SubscribeId;

	/// <summary>コンストラクタ</summary>
	public QmaWscUnsubscribe( ulong subscribeId )
	{
		m_RequestId = QmaWsBase.MakeRequestId();
		m_SubscribeId = subscribeId;
	}

	// リクエストID
	public uint requestId { get { return m_RequestId; } }

	/// <summary>
	/// 送信
	/// </summary>
	public override void send( QmaWsBase ws )
	{
		var message = new List<object>();
		message.Add( QmaWampDef.MSG_UNSUBSCRIBE );
		message.Add( m_RequestId );
		// Only the subscription ID identifies what to drop; the topic name is not sent.
		message.Add( m_SubscribeId );
		ws.Send( message );
	}
}
