// wsで送信するコマンドの基底
public abstract class QmaWsCommand
{
	// 送信完了フラグ
	private volatile bool m_bFinish;

	/// <summary>コンストラクタ</summary>
	public QmaWsCommand()
	{
		// The flag is volatile, so another thread can see the finished state without taking a
		// lock.
		m_bFinish = false;
	}

	// 送信済みかどうか
	public bool finish { get { return m_bFinish; } }

	// 送信内容(継承先で実装する)
	public abstract void send( QmaWsBase ws );

	/// <summary>
	/// 送信して完了状態にする
	/// </summary>
	public void Send( QmaWsBase ws )
	{
		// The flag is set only after send returns. If send throws, the command stays unfinished.
		send( ws );
		m_bFinish = true;
	}
}
