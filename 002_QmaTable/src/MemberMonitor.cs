/*
 * Watches a game channel's member list and sends a "multi.Disconnect" call for each player who
 * drops out. Set registers an event callback and starts the Check coroutine. The callback queues
 * ids from "connect_players" events into a locked list. Every half second, Check compares those
 * ids and the previous pass's members against the live member list. Dispose removes the callback
 * and nulls the list, which ends the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレイヤーの接続を監視する
/// </summary>
public class MemberMonitor : MonoBehaviour
{
	/// <summary>
	/// ゲーム制御クラス
	/// </summary>
	private QmaWsGameControl m_WsGameControl = null;

	/// <summary>
	/// メンバーリスト
	/// </summary>
	private QmaWampMemberList m_MemberList = null;

	/// <summary>
	/// 比較用バックアップ
	/// </summary>
	private QmaWampMemberList.MemberStatus[] m_List = null;

	/// <summary>
	/// メッセージタイムスタンプ
	/// </summary>
	private DateTime m_Timestamp;

	/// <summary>
	/// 確認リスト
	/// </summary>
	private List<string> m_CheckList = new List<string>();

	/// <summary>
	/// 設定
	/// </summary>
	public void Set(QmaWsGameControl gameControl)
	{
		m_WsGameControl = gameControl;
		m_MemberList = m_WsGameControl.channel.memberList;
		// With no connection, no event callback is registered, but the polling coroutine still
		// starts, so only the snapshot comparison applies.
		if( m_WsGameControl.channel.eventRouter.connection != null ){
			m_WsGameControl.channel.eventRouter.connection.AddRecvCallback(
				QmaWampDef.MSG_EVENT,new QmaWsGame.COMMANDRECEIVECALLBACK(Callback)
			);
		}
		StartCoroutine( Check() );
	}

	/// <summary>
	/// 解放
	/// </summary>
	public void Dispose()
	{
		if( m_WsGameControl != null ){
			if( m_WsGameControl.channel.eventRouter.connection != null ){
				m_WsGameControl.channel.eventRouter.connection.RemoveRecvCallback(
					QmaWampDef.MSG_EVENT,new QmaWsGame.COMMANDRECEIVECALLBACK(Callback)
				);
			}
			m_WsGameControl = null;
			m_MemberList = null;
		}
	}

	/// <summary>
	/// ステータス確認
	/// </summary>
	private IEnumerator Check()
	{
		for(;;){
			// Dispose sets this to null, and this is the only way out of the loop.
			if( m_MemberList == null ){
				break;
			}
			List<string> disconnectList = new List<string>();
			// Callback adds to this list from the receive path, so reading and clearing it share
			// the same lock.
			lock( m_CheckList ){
				if( m_CheckList.Count > 0 ){
					for( int i = 0 ; i < m_CheckList.Count ; i++ ){
						string cp = m_CheckList[i];
						bool bDisconnect = false;
						for( int j = 0 ; j < m_MemberList.memberCount ; j++ ){
							string id = m_MemberList.GetPlayerId(j);
							// A match means the announced player is present, so bDisconnect being
							// true keeps that id off the disconnect list.
							if( cp.CompareTo(id) == 0 ){
								bDisconnect = true;
								break;
							}
						}
						if( bDisconnect == false ){
							disconnectList.Add(cp);
						}
					}
					m_CheckList.Clear();
					m_Timestamp = m_MemberList.timestamp;
				}
			}

			// Compares the last pass's members with the live list: with {A,B} before and {A} now,
			// B is queued for disconnect. m_List is null on the first pass, so nothing is compared
			// then.
			if( m_List != null ){
				for( int i = 0 ; i < m_List.Length ; i++ ){
					string cp = m_List[i].id;
					bool bDisconnect = false;
					for( int j = 0 ; j < m_MemberList.memberCount ; j++ ){
						string id = m_MemberList.GetPlayerId(j);
						if( cp.CompareTo(id) == 0 ){
							bDisconnect = true;
							break;
						}
					}
					if( bDisconnect == false ){
						disconnectList.Add(cp);
					}
				}
			}

			// Each call is yielded, so the requests go out one at a time in list order before the
			// next baseline is taken.
			for( int i = 0 ; i < disconnectList.Count ; i++ ){
				QmaWsCallControl call = new QmaWsCallControl(m_WsGameControl.channel.eventRouter.connection);
				yield return call.Call("multi.Disconnect",GameRequest.Multi.MakeParamDisconnect(disconnectList[i]));
			}

			// This pass's members become the baseline that the next pass compares against.
			m_List = m_MemberList.memberList.ToArray();
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// 受信
	/// </summary>
	void Callback(int command, IList message)
	{
		// Only event messages whose sixth element is a dictionary with a connect_players entry are
		// used; all others are ignored.
		if( message.Count < 6 ){
			return;
		}
		var dic = message[5] as Dictionary<string, object>;
		if( dic == null ){
			return;
		}
		if( dic.ContainsKey("connect_players") ){
			var list = dic["connect_players"] as IList;
			if( list != null ){
				lock( m_CheckList ){
					if( list.Count > 0 ){
						for( int i = 0 ; i < list.Count ; i++ ){
							// Ids are stored through ToString, so Check compares them as text
							// whatever their element type.
							string cp = list[i].ToString();
							m_CheckList.Add(cp);
						}
						m_Timestamp = DateTime.UtcNow;
					}
				}
			}
		}
	}
}
