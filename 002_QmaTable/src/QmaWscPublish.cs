/*
 * Sends a WAMP PUBLISH to a topic, with the message dictionary as keyword arguments and an
 * optional extra value in the options.
 */
using System.Collections;
using System.Collections.Generic;

// PUBLISHコマンド
public class QmaWscPublish : QmaWsCommand
{
	// リクエストID
	private uint m_RequestId;

	// トピック
	private string m_Topic;

	// メッセージ
	private Dictionary<string, object> m_Message;

	// 付加する値
	private object m_Value;

	/// <summary>コンストラクタ</summary>
	public QmaWscPublish( string toipc, Dictionary<string, object> message, object @var )
	{
		// The request ID is taken at construction, not at send.
		m_RequestId = QmaWsBase.MakeRequestId();
		m_Topic = toipc;
		m_Message = message;
		m_Value = @var;
	}

	// リクエストID
	public uint requestId { get { return m_RequestId; } }

	/// <summary>
	/// 送信
	/// </summary>
	public override void send( QmaWsBase ws )
	{
		var message = new List<object>();
		message.Add( QmaWampDef.MSG_PUBLISH );
		message.Add( m_RequestId );
		var options = new Hashtable();
		message.Add( options );
		// The var option is added only when a value was given; with null, the options table goes
		// out empty.
		if( m_Value != null ) {
			options["var"] = m_Value;
		}
		message.Add( m_Topic );
		var arguments = new List<object>();
		message.Add( arguments );
		var keywordArguments = m_Message;
		message.Add( keywordArguments );
		ws.Send( message );
	}
}
