/*
 * Shares arbitrary data among party members over the "party_data" router tag and buffers what
 * arrives in per-tag FIFO queues. SetData publishes the local id taken from the member list,
 * together with a caller-chosen inner tag and the data. Callback appends each received message to
 * the queue for its inner tag and creates that queue on first use. DequeueRecvData drains one
 * tag's queue into a callback in arrival order, and ClearRecvData discards it. Each access to
 * m_Data locks the dictionary, so enqueueing and draining never interleave.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// パーティーメンバー全員でデータを共有するシステム
///
///  受け取ったデータはキューに保存し、ひとつづつ取り出す方式
/// 頻繁に通信しあっている状態であれば、督促しあう処理は特に追加しなくてもよいのでは？
/// </summary>
public class QmaWsPartyDataQueue : System.IDisposable
{
	/// <summary>
	/// 受信したデータ
	/// </summary>
	public struct RecvData
	{
		public string id;		// 送信者
		public object data;		// データ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_id"></param>
		/// <param name="_data"></param>
		public RecvData(string _id,object _data)
		{
			id = _id;
			data = _data;
		}
	};

	/// <summary>
	/// 受信処理をするコールバック
	/// </summary>
	/// <param name="id">送信者</param>
	/// <param name="data">データ</param>
	public delegate void RecbCallback(string tag,string id,object data);

	private QmaWsEventRouter 					m_EvRouter = null;
	private QmaWampMemberList					m_MemberList = null;

	private readonly string TAG					= "party_data";

	/// <summary>
	/// Keyed by the inner tag inside each payload, not by the router TAG.
	/// </summary>
	private Dictionary<string,Queue<RecvData>> 	m_Data = new Dictionary<string, Queue<RecvData>>();

	/// <param name="eventRouter"></param>
	/// <param name="memberList"></param>
	public QmaWsPartyDataQueue(QmaWsEventRouter eventRouter,QmaWampMemberList memberList)
	{
		m_EvRouter = eventRouter;
		m_MemberList = memberList;
		m_EvRouter.AddTagEventCallback(TAG,Callback);
	}

	public void Dispose()
	{
		if (m_EvRouter != null) {
			m_EvRouter.RemoveTagEventCallback(TAG,Callback);
			m_EvRouter = null;
		}
	}

	/// <summary>
	/// データを送信する
	/// </summary>
	/// <param name="tag">タグ</param>
	/// <param name="data">送信するデータ</param>	
	public void SetData(string tag,object data)
	{
		QmaHashtable payload = new QmaHashtable();
		payload.AddHashValue("id",m_MemberList.myId);
		payload.AddHashValue("tag",tag);
		payload.Add("data",data);

		m_EvRouter.Publish (TAG, payload, null);
	}

	/// <summary>
	/// 受信したデータをコールバック呼び出しする
	/// 
	/// 処理後、受け取ったデータは削除する。  
	/// </summary>
	/// <param name="tag">受け取るデータのタグ</param>
	/// <param name="cb">コールバック呼び出し</param>
	public void DequeueRecvData(string tag,RecbCallback cb)
	{
		lock (m_Data) {
			if (m_Data.ContainsKey (tag)) {
				Queue<RecvData> list = m_Data [tag];
				// The caller's callback runs while the lock is held, so incoming messages wait
				// until the drain ends. After draining, the empty queue stays in the dictionary.
				while (list.Count > 0) {
					RecvData recv = list.Dequeue ();
					cb.Invoke (tag,recv.id, recv.data);
				}
			}
		}
	}

	/// <summary>
	/// 指定のタグの受信情報を全部捨てる
	/// </summary>
	/// <param name="tag"></param>
	public void ClearRecvData(string tag)
	{
		lock (m_Data) {
			if (m_Data.ContainsKey (tag)) {
				Queue<RecvData> list = m_Data [tag];
				// The whole queue is dropped, and the next message under this tag creates a new
				// one.
				m_Data.Remove (tag);
			}
		}
	}

	private void Callback(string tag,Dictionary<string,object> detail, Dictionary<string,object> data)
	{
		lock (m_Data) {
			// A message missing id, tag or data throws here, inside the lock, and nothing is
			// queued.
			string id = data ["id"].ToString ();
			string tag_recv = data ["tag"].ToString ();
			object payload = data ["data"];

			Queue<RecvData> list;

			if (m_Data.ContainsKey (tag_recv)) {
				list = m_Data [tag_recv];
			} else {
				list = new Queue<RecvData>();
				m_Data.Add (tag_recv, list);
			}
			list.Enqueue (new RecvData (id, payload));
		}
	}
}
