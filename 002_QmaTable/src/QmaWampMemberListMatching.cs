/*
 * Tracks each member's matching status (Idle, Ready, NotAlive) by exchanging messages on the
 * "member_list_matching" tag through the event router. SetReady sets the local status and
 * publishes the local id, name and status at once. Update republishes only when the refresh flag
 * is set and the socket is open. TagCallback parses each received message and overwrites the name
 * and status of entries already in the list. No code here adds entries, so the list grows only
 * through memberList, and allReady reads whatever those updates left.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// メンバーリストを保持し、Matching用
/// </summary>
public class QmaWampMemberListMatching : System.IDisposable
{
	/// <summary>
	/// マッチング用のステータス
	/// </summary>
	public enum Status
	{
		/// <summary>
		/// アイドル状態
		/// </summary>
		Idle,
	
		/// <summary>
		/// 待受状態
		/// </summary>
		Ready,

		/// <summary>
		/// Start しない状態
		/// </summary>
		NotAlive,
	};

	public class MemberInfo
	{
		public string	id;				// ID
		public string	name;			// name
		public Status	status;			// Matchingのステータス


		public MemberInfo(string	_id,string	_name,Status	_status)
		{
			name = _name;
			id = _id;
			status = _status;
		}
	};

	private QmaWsEventRouter	m_EvRouter = null;
	private System.DateTime		m_Timestamp;
	private string				m_Id;
	private string				m_Name;
	private Status				m_Status;
	/// <summary>
	/// Read only by Update: when it is true and the socket is open, Update clears it and sends the
	/// local status again.
	/// </summary>
	private bool				m_bRefresh;					// 定期的にリフレッシュするため


	private List<MemberInfo>	m_List = new List<MemberInfo>();

	private readonly string TAG = "member_list_matching";


	public QmaWampMemberListMatching(QmaWsEventRouter eventRouter,string id,string name)
	{
		m_Id = id;
		m_Name = name;
		m_Status = Status.Idle;
		m_bRefresh = false;

		m_EvRouter = eventRouter;
		m_EvRouter.AddTagEventCallback(TAG,TagCallback);
	}

	/// <summary>
	/// 自分の ID を取得
	/// </summary>
	public string myId
	{
		get { return m_Id; }
	}

	/// <summary>
	/// メンバーリスト
	/// </summary>
	public	List<MemberInfo> memberList
	{
		get { return m_List; }
	}

	/// <summary>
	/// 最後にリストを更新した時間
	/// </summary>
	public System.DateTime timestamp
	{
		get { return m_Timestamp; }
	}

	/// <summary>
	/// 自分のメンバー番号を取得
	/// </summary>
	public int myIndex
	{
		get { return GetMemberIndex(myId); }
	}

	/// <summary>
	/// idに該当するプレイヤーのメンバー番号を取得
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public int GetMemberIndex(string id)
	{
		for (int i = 0; i < m_List.Count; ++i) {
			if (m_List[i].id.CompareTo(id) == 0) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// 全員準備できているかどうかを取得
	/// </summary>
	public bool allReady
	{
		get {
			for (int i = 0; i < m_List.Count; ++i) {
				if (m_List [i].status != Status.Ready) {
					return false;
				}
			}
			// Every entry must be Ready, and the local id must also be in the list, so an empty
			// list returns false. Example: {me: Ready, B: Ready} gives true, while {B: Ready}
			// without me gives false.
			return myIndex >= 0;
		}
	}

	public void Dispose()
	{
		if (m_EvRouter != null) {
			m_EvRouter.RemoveTagEventCallback(TAG,TagCallback);
			m_EvRouter = null;	
		}
	}

	/// <summary>
	/// 準備できた状態にする
	/// </summary>
	public void SetReady()
	{
		// The status is set before Send, so the published payload carries Ready.
		m_Status = Status.Ready;
		Send ();
	}

	/// <summary>
	/// 定期更新
	/// </summary>
	public void Update()
	{
		// With no router or a closed socket, the flag is left set, and the send happens on a later
		// Update once the socket is open.
		if (m_EvRouter == null || !m_EvRouter.isSocketOpen) {
			return;
		}

		// 受信待受なので、送信はフラグを見て
		if (m_bRefresh) {
			m_bRefresh = false;
			Send ();
		}


	}

	private void Send()
	{
		QmaHashtable payload = new QmaHashtable ();
		payload.Add("id",m_Id);
		payload.Add("name",m_Name);
		payload.Add("status",m_Status);

		m_EvRouter.Publish(TAG,payload, null);
	}

	private void TagCallback(string tag,Dictionary<string,object> detail, Dictionary<string,object> data)
	{
		// The message must carry id, name and status keys, and the status text must name a Status
		// member, or indexing or Enum.Parse throws before anything is updated.
		Status	status = (Status)System.Enum.Parse (typeof(Status), data["status"].ToString());
		string	id = data["id"].ToString();
		string	name = data["name"].ToString();

		// ステータス変更
		for (int i = 0; i < m_List.Count; ++i) {
			if (m_List [i].id.CompareTo (id) == 0) {
				m_List [i].name = name;
				m_List [i].status = status;
			}
		}

		m_Timestamp = System.DateTime.UtcNow;
	}
}
