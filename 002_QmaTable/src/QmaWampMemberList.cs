using UnityEngine;
using System.Collections.Generic;
using WebSocketSharp;

/// <summary>
///メンバーリストを保持するクラス
/// </summary>
public class QmaWampMemberList : System.IDisposable
{
	/// <summary>
	/// メンバーリストのステータス
	/// </summary>
	public class MemberStatus
	{
		public string id;			// ID
		public bool bAlive;			// 生存状態


		public MemberStatus(string _id,bool _bAlive)
		{
			id = _id;
			bAlive = _bAlive;
		}
	}

	/// <summary>
	/// リスト更新タイプ
	/// </summary>
	public enum Mode
	{
		/// <summary>
		/// 最新のリストのみを保持する
		/// </summary>
		Latest,

		/// <summary>
		/// リストを追加する
		/// 一度参加したメンバーは生存状態が消えている/未だ接続していないといった状態になり、
		/// リスト内には残っている。
		/// リストが更新された時間(Timestamp)以降で、リスト自体に増減がないといったことが
		/// わかるだけなので、増減した中身を知るには、自身で保存しているメンバーリストと
		/// 比較する必要がある
		/// 一瞬だけこのユーザーが抜けた/入ったとう状態が見えるのでその点に注意。
		/// </summary>
		Fix,
	};

	private string				m_Id;
	private QmaWsEventRouter	m_EvRouter = null;
	/// <summary>
	/// 集約するモード
	/// </summary>
	private Mode				m_Mode;
	/// <summary>
	/// このクラスが保持するメンバーリスト
	/// </summary>
	private List<MemberStatus>	m_List = new List<MemberStatus>();
	/// <summary>
	/// リストが最後に更新された時間
	/// </summary>
	private System.DateTime		m_Timestamp;

	/// <summary>
	/// イベントを受け取るためのタグ
	/// </summary>
	private readonly string TAG = "member_list";


	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="eventRouter"></param>
	/// <param name="id"></param>
	public QmaWampMemberList(QmaWsEventRouter eventRouter,string id)
	{
		m_Id = id;

		m_EvRouter = eventRouter;
		m_EvRouter.AddEventCallback(Callback);
	}

	/// <summary>
	/// コンストラクタで設定した自分のID
	/// </summary>
	public string myId
	{
		get { return m_Id; }
	}

	public Mode mode
	{
		get { return m_Mode; }
		set { m_Mode = value; }
	}

	/// <summary>
	/// メンバーリスト
	/// </summary>
	public List<MemberStatus> memberList
	{
		get { return m_List; }
	}

	/// <summary>
	/// 登録しているメンバーの数取得
	/// </summary>
	public int memberCount
	{
		get { return m_List.Count; }
	}

	/// <summary>
	/// 指定番号のメンバーのIDを取得
	/// </summary>
	/// <param name="idx"></param>
	/// <returns></returns>
	public string GetPlayerId(int idx)
	{
		// A negative idx is not guarded and throws; only an index at or past the end yields an
		// empty string.
		return idx<m_List.Count ? m_List[idx].id : string.Empty;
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
			// CompareTo with a null id returns nonzero, so a null lookup never matches and gives
			// -1.
			if (m_List[i].id.CompareTo(id) == 0) {
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// idに該当するプレイヤーの状態を取得
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public MemberStatus GetMember(string id)
	{
		for (int i = 0; i < m_List.Count; ++i) {
			if (m_List[i].id.CompareTo(id) == 0) {
				return m_List[i];
			}
		}
		return null;
	}
		

	public void Dispose()
	{
		if (m_EvRouter != null) {
			m_EvRouter.RemoveEventCallback(Callback);
			m_EvRouter = null;
		}
	}

	/// <summary>
	/// 自分以外のメンバーのオンライン状態を落とす。
	/// </summary>
	public void SetOffline()
	{
		for(int i=0; i<m_List.Count; ++i) {
			// Your own entry keeps its state, so the local player always stays alive after a
			// disconnect of the others.
			if( m_List[i].id.CompareTo(m_Id)!=0 ) {
				m_List[i].bAlive = false;
			}
		}
	}

	/// <summary>
	/// メンバーのリストが更新されたときに呼ばれるコールバック
	/// </summary>
	/// <param name="detail">リストが入っている情報</param>
	/// <param name="argment">情報。今のところ使っていない</param>
	/// <param name="argmentkw"></param>
	void Callback(System.Collections.Generic.Dictionary<string,object> detail,System.Collections.IList argment, System.Collections.Generic.Dictionary<string,object> argmentkw)
	{
		// The router passes every event to this callback, so anything without a members field is
		// ignored here.
		if (!detail.ContainsKey ("members")) {
			// メンバーリストでない
			return;
		}

		System.Collections.IList members = detail["members"] as System.Collections.IList;


		// Latest rebuilds the list from scratch and marks everyone alive; order follows the
		// received array, so member indices can change on each update.
		if (mode == Mode.Latest) {
			// もってるリストを使う設定
			m_List.Clear ();
			for (int i = 0; i < members.Count; ++i) {
				Dictionary<string,object> payload = members [i] as Dictionary<string,object>;

				string id = payload ["player_id"].ToString ();
				m_List.Add(new MemberStatus(id,true));
			}
			m_Timestamp = System.DateTime.UtcNow;
		} else {
			// ステータスを更新する設定

			// 現状のリストにあるものを
			for (int i = 0; i < m_List.Count; ++i) {
				// リストから更新されたリスト(members)に存在したかどうか
				bool	bExisted = false;

				// リストから更新されたリストとすりあわせていく
				for (int j = 0; j < members.Count; ++j) {
					Dictionary<string,object> payload = members [j] as Dictionary<string,object>;

					string id = payload ["player_id"].ToString ();
					if (m_List[i].id.CompareTo(id)==0) {
						bExisted = true;
						break;
					}
				}
				if (!bExisted) {
					// 今もってるリストは更新されたリストから削除されている
					m_List[i].bAlive = false;
				} else {
					m_List[i].bAlive = true;
				}
			}
			// 更新されたリストにしかいないメンバーを追加する
			for (int j = 0; j < members.Count; ++j) {
				Dictionary<string,object> payload = members [j] as Dictionary<string,object>;

				string id = payload ["player_id"].ToString ();
				if (GetMember(id) == null) {
					m_List.Add(new MemberStatus(id,true));
				}
			}
			// The timestamp advances even when nothing changed, so it marks the last update
			// received, not the last change.
			m_Timestamp = System.DateTime.UtcNow;
		}
	}
}
