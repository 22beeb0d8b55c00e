/*
 * Sends a WAMP CALL message to the procedure at m_Url, passing its parameters as keyword
 * arguments.
 */
using System.Collections;
using System.Collections.Generic;

// CALLコマンド
public class QmaWscCall : QmaWsCommand
{
	// リクエストID
	private uint m_RequestId;

	// 呼び出し先
	private string m_Url;

	// パラメータ
	private Hashtable m_Parameter;

	/// <summary>コンストラクタ</summary>
	public QmaWscCall( string url, Hashtable parameter )
	{
		// The request ID is fixed at construction, so it can be read through requestId before the
		// command is sent.
		m_RequestId = QmaWsBase.MakeRequestId();
		m_Url = url;
		m_Parameter = parameter;
	}

	// リクエストID
	public uint requestId { get { return m_RequestId; } }

	/// <summary>
	/// 送信
	/// </summary>
	public override void send( QmaWsBase ws )
	{
		var message = new List<object>();
		message.Add( QmaWampDef.MSG_CALL );
		message.Add( m_RequestId );
		var options = new Hashtable();
		message.Add( options );
		message.Add( m_Url );
		// An empty positional argument list is still sent because the keyword arguments must come
		// after it.
		var arguments = new List<object>();
		message.Add( arguments );
		var keywordArguments = m_Parameter;
		message.Add( keywordArguments );
		ws.Send( message );
	}
}
