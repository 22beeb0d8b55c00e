/*
 * Barrier synchronization among party members over the "sync" router tag. SendSync publishes the
 * local id and a sync name and records that it was sent. Callback counts, per name and sender id,
 * the sync messages received, and fires a registered callback once every alive member has a
 * nonzero count. IsSyncFinish and IsSyncFinishId poll the same counts and treat a missing router
 * or a closed socket as finished. Clear consumes one count per sender, so a repeat sync that
 * arrived early is kept. CoWaitSyncFinish waits for completion and then clears.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// パーティーメンバー全員同期用のシステム
/// 同期コードで可読性がダメダメだ
/// </summary>
public class QmaWsSync : System.IDisposable
{
	/// <summary>
	/// Sync が終わったらよばれるコールバック
	/// </summary>
	/// <param name="tag"></param>
	public delegate void SyncedCallback(string tag);

	private QmaWsEventRouter 										m_EvRouter	= null;
	private QmaWampMemberList										m_MemberList	= null;

	private readonly string TAG	= "sync";

	/// <summary>
	/// 完了したメンバー情報
	/// 
	/// 種類+メンバー毎の送受信完了を確認
	/// </summary>
	private Dictionary<string,Dictionary<string,int>>	m_SyncList = new Dictionary<string, Dictionary<string, int>> ();

	/// <summary>
	/// Sync を送ったかどうか
	/// </summary>
	private Dictionary<string,int>						m_SendList = new Dictionary<string, int> ();

	private Dictionary<string,SyncedCallback>					m_SyncCb = new Dictionary<string, SyncedCallback> ();

	// eventRouter コンストラクタ
	public QmaWsSync(QmaWsEventRouter eventRouter,QmaWampMemberList memberList)
	{
		m_EvRouter = eventRouter;
		m_MemberList = memberList;
		if (m_EvRouter != null) {
			m_EvRouter.AddTagEventCallback (TAG, Callback);
		}
	}

	public void Dispose()
	{
		if (m_EvRouter != null) {
			m_EvRouter.RemoveTagEventCallback (TAG, Callback);
			m_EvRouter = null;
		}
	}

	/// <summary>
	/// Sync を送る
	/// </summary>
	/// <param name="name"></param>
	public void SendSync(string name,object var,SyncedCallback	cb = null)
	{
		if (m_EvRouter == null)
			return;

		QmaHashtable	payload = new QmaHashtable();
		payload["id"] = m_MemberList.myId;
		payload["name"] = name;
		m_EvRouter.Publish (TAG, payload, var);

		// Dictionary.Add throws if this name was already sent, or already has a callback, and was
		// not cleared, so call Clear before reusing a name.
		m_SendList.Add (name, 1);
		if( cb != null )
		{
			m_SyncCb.Add(name,cb);
		}
	}

	/// <summary>
	/// Syncを送っているかどうか
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool IsSendSync(string name)
	{
		return m_SendList.ContainsKey (name);
	}

	/// <summary>
	/// 同期完了しているかどうか
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool IsSyncFinish(string name)
	{
		if( m_EvRouter == null ) {
			return true;
		}
		// A closed socket will deliver no more messages, so this returns true and waiters do not
		// hang.
		if (m_EvRouter.connection.socketState == WebSocketSharp.WebSocketState.Closed) {
			// 切断しているので待たない
			return true;
		}
			
		// Returns false until at least one sync for this name arrives, even if no member is alive.
		if (!m_SyncList.ContainsKey (name))
			return false;

		Dictionary<string,int>	list = m_SyncList [name];
		// Only members in the list are checked, and dead ones are skipped. Example: A alive, B
		// dead, counts {A:1} gives true.
		for (int i = 0; i < m_MemberList.memberCount; ++i) {
			// リスト差分でなくありながら、生きているメンバーが完了していない場合は、未完了
			string id = m_MemberList.GetPlayerId (i);
			if (!m_MemberList.GetMember(id).bAlive) {
				// 生きてない人は対象外
				continue;
			}

			if (!list.ContainsKey (id)) {
				return false;
			}

			// count 0 は完了と判定しない
			if (list [id] == 0) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 同期完了しているかどうか
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool IsSyncFinishId(string name,string id,bool bNotAliveToSync = false)
	{
		if( m_EvRouter == null ) {
			return true;
		}
		if (m_EvRouter.connection.socketState == WebSocketSharp.WebSocketState.Closed) {
			// 切断しているので待たない
			return true;
		}
			
		if (!m_SyncList.ContainsKey (name))
			return false;

		QmaWampMemberList.MemberStatus member = m_MemberList.GetMember (id);
		// An id missing from the member list is not treated as dead and falls through to the count
		// checks. bNotAliveToSync picks the result only for known dead members.
		if (member != null) {
			if (!member.bAlive) {
				// 生きてない人は対象外
				return bNotAliveToSync;
			}
		}

		Dictionary<string,int>	list = m_SyncList [name];

		if (!list.ContainsKey (id)) {
			return false;
		}

		// count 0 は完了と判定しない
		if (list [id] == 0) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Sync完了まで待つ
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public IEnumerator CoWaitSyncFinish(string name,bool bClear = true)
	{		
		// WaitWhile is re-evaluated each frame until IsSyncFinish turns true.
		yield return new WaitWhile (() => {
			return !IsSyncFinish (name);
		});

		if (bClear) {
			Clear (name);
		}
	}

	/// <param name="name"></param>
	public void Clear(string name)
	{
		if (m_SyncList.ContainsKey (name)) {
			Dictionary<string,int>	list = m_SyncList [name];
			bool	bClearAll = true;

			// The keys are copied first because assigning through the indexer during enumeration
			// of the dictionary's own keys would invalidate the enumerator.
			List<string>	keys	= new List<string>(list.Keys);
			foreach(string key in keys) {
				if (list [key] > 0) {
					// count 完了したら減らす
					list [key]--;
				}
				if (list [key] > 0) {
					// count 0以上が存在したらクリアしない
					bClearAll = false;
				}
			}
			if (bClearAll) {
				// count 完了したら
				m_SyncList.Remove (name); 
			} 
		}
		// The sent flag and callback are removed even when counts remain for the next round.
		if (m_SendList.ContainsKey (name)) {
			m_SendList.Remove (name);
		}

		if (m_SyncCb.ContainsKey (name)) {
			m_SyncCb.Remove (name);
		}
	}

	/// <summary>
	/// コールバック
	/// </summary>
	/// <param name="detail"></param>
	/// <param name="data"></param>
	private void Callback(string tag,Dictionary<string,object> detail, Dictionary<string,object> data)
	{
		string	id = data ["id"].ToString ();
		string	name = data ["name"].ToString ();

		Dictionary<string,int>	list;

		if (m_SyncList.ContainsKey (name)) {
			list = m_SyncList [name];
		} else {
			list = new Dictionary<string, int> ();
			m_SyncList.Add (name, list);	
		}

		if (list.ContainsKey (id)) {	
			// カウントアップ
			list [id]++;
		} else {
			list.Add (id, 1);
		}

		// The check runs on every arrival, so once all alive members are nonzero, each later
		// message for this name calls the callback again. It receives the router's tag argument,
		// not the sync name.
		if (m_SyncCb.ContainsKey (name)) {
			bool	bSynced = true;
			for (int i = 0; i < m_MemberList.memberCount; ++i) {
				// リスト差分でなくありながら、生きているメンバーが完了していない場合は、未完了
				string targetid = m_MemberList.GetPlayerId (i);
				if (!m_MemberList.GetMember(targetid).bAlive) {
					// 生きてない人は対象外
					continue;
				}

				if (!list.ContainsKey (targetid)) {
					bSynced = false;
					break;
				}

				// count 0 は完了と判定しない
				if (list [targetid] == 0) {
					bSynced = false;
					break;
				}
			}
			if (bSynced) {
				m_SyncCb [name].Invoke (tag);
			}
		}
	}



}
