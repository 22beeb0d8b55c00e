/*
 * Keeps a client-side view of a circle chat channel. CoConnection loads circle info, the member
 * list and recent comments through the channel's event router. Router events then append or
 * replace comments and refresh the member list. Each client also announces its own ids, name and
 * user data under CHAT_MEMBER_TAG whenever the channel member list timestamp changes, and
 * TagEvenCallback gathers those announcements into activeMemberList. The RPC coroutines set
 * isError on failure, and some also refresh CircleInfoCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QmaWsCircleChat : MonoBehaviour {
	public static string CHAT_MEMBER_TAG = "CHAT_MEMBER";
	/// <summary>
	/// Upper bound on chatCommentList, enforced by EventCallback when a new comment arrives by
	/// dropping the oldest entries.
	/// </summary>
	public static uint CHAT_COMMENT_COUNT_LIMIT = 100;
	private List<QmaCircleChatComment> m_ChatCommentList = new List<QmaCircleChatComment>( );
	/// <summary>
	/// Members that announced themselves under CHAT_MEMBER_TAG, keyed by user id. Update removes
	/// entries whose player id is no longer in the channel member list.
	/// </summary>
	private Dictionary<uint, QmaCircleChatMember> m_Member = new Dictionary<uint, QmaCircleChatMember>( );
	private QmaWsChannelObject m_Channel;
	private bool m_bError;
	private string m_MyPlayerId;
	private uint m_MyUserId;
	private string m_MyUserName;
	private QmaCircleInfo m_CircleInfo = null;
	private QmaCircleMemberList m_CircleMemberList = null;
	/// <summary>
	/// Channel member list timestamp at which this client last published its own info. Update
	/// republishes whenever the channel's value differs from it.
	/// </summary>
	private DateTime m_MemberListTimestamp;
	private string m_UserData;
	/// <summary>
	/// Incremented on every tag announcement and copied into the member, so members can be ordered
	/// by how recently they announced.
	/// </summary>
	private uint m_UpdateCounter;
	/// <summary>
	/// Counts member list updates from router events, so readers can detect a change to memberList
	/// without comparing its contents.
	/// </summary>
	private uint m_MemberListUpdateCounter;
	/// <summary>
	/// Raised when an existing comment is replaced by an update_comment event. Nothing here lowers
	/// it; readers reset it through the setter.
	/// </summary>
	private bool m_isSystemMessageUpdate;

	public bool isError { get { return m_bError; } }
	public QmaCircleInfo circleInfo { get { return m_CircleInfo; } }
	public QmaCircleMemberList memberList { get { return m_CircleMemberList; } }

	public List<QmaCircleChatComment> chatCommentList {
		get {
			return m_ChatCommentList;
		}
	}

	public Dictionary<uint, QmaCircleChatMember> activeMemberList {
		get {
			return m_Member;
		}
	}

	public uint memberListUpdateCounter {
		get {
			return m_MemberListUpdateCounter;
		}
	}

	public bool isSystemMessageUpdate {
		get {
			return m_isSystemMessageUpdate;
		}
		set {
			m_isSystemMessageUpdate = value;
		}
	}

	private QmaWsCircleChat() {
	}

	/// <summary>
	/// Adds the component to obj and runs Setup, which registers the router callbacks and fills the
	/// fields that Update reads.
	/// </summary>
	public static QmaWsCircleChat Create( GameObject obj, QmaWsChannelObject channel ) {
		QmaWsCircleChat circleControl = obj.AddComponent<QmaWsCircleChat>();
		circleControl.Setup( obj, channel );
		return circleControl;
	}

	private void Setup( GameObject obj, QmaWsChannelObject channel ) {
		m_Channel = channel;
		m_Channel.eventRouter.AddEventCallback( EventCallback );
		m_Channel.eventRouter.AddTagEventCallback( CHAT_MEMBER_TAG, TagEvenCallback );
		// Seeded with the current time, so Update first publishes only after the channel member
		// list timestamp moves away from this value.
		m_MemberListTimestamp = DateTime.UtcNow;
		m_UserData = string.Empty;
		m_MyPlayerId = QmaAccountFile.GetInstance().player_id;
		m_MyUserId = ResponseCacheBase<UserDataCache>.Instance.Get().UserId;
		m_MyUserName = ResponseCacheBase<UserDataCache>.Instance.Get().Name;
		m_UpdateCounter = 0;
		m_MemberListUpdateCounter = 0;
		m_isSystemMessageUpdate = false;
	}

	/**
	 * 掲示板に接続する
	 */
	public IEnumerator CoConnection() {
		CoroutineOutParameter<QmaWsCallControl.CallResult> result = new CoroutineOutParameter<QmaWsCallControl.CallResult>();
		yield return m_Channel.eventRouter.CallGetCircle( result );
		if ( result.output.isError ) {
			// With status 700 the cached circle info is reset to id 0 with zeroed comment ids
			// before the error flag is set. Any other error only sets the flag.
			if ( result.output.statusCode == 700 ) {
				var dict = new Dictionary<string, System.Object>( );
				dict.Add( "circle_id", 0 );
				dict.Add( "latest_comment_id", 0 );
				dict.Add( "latest_read_comment_id", 0 );
				ResponseCacheBase<CircleInfoCache>.Instance.Parse( dict );
			}
			m_bError = true;
		} else {
			// Each section of the reply is optional. A missing circle or member key leaves that
			// property null, although EventCallback can still create the member list later.
			var dict = result.output.result as Dictionary<string, System.Object>;
			if ( dict.ContainsKey( "circle" ) ) {
				m_CircleInfo = new QmaCircleInfo( );
				m_CircleInfo.Parse( dict["circle"] );
			}
			if ( dict.ContainsKey( "member" ) ) {
				m_CircleMemberList = new QmaCircleMemberList( );
				m_CircleMemberList.Parse( dict["member"] );
			}
			if ( dict.ContainsKey( "chat" ) ) {
				var commentList = dict["chat"] as IList;
				// Initial comments are appended without applying CHAT_COMMENT_COUNT_LIMIT;
				// trimming happens only when a post_comment event arrives.
				for ( int i = 0; i < commentList.Count; ++ i ) {
					QmaCircleChatComment comment = new QmaCircleChatComment( commentList[i] );
					m_ChatCommentList.Add( comment );
				}
			}
		}
	}

	/**
	 * 発言する
	 */
	public IEnumerator PostComment( string comment ) {
		// RPC実行
		var call = new QmaWsCallControl( m_Channel.socket.connection );
		yield return call.Call( "circle.PostComment", GameRequest.Circle.MakePostCommentParameter( comment ) );
		if ( call.isError ) {
			m_bError = true;
		}
	}

	public void SetUserData( string userData ) {
		m_UserData = userData;
		// Setting MinValue makes the stored timestamp differ from any other channel timestamp, so
		// the next subscribed Update republishes this client's info with the new user data.
		m_MemberListTimestamp = DateTime.MinValue;
	}

	public IEnumerator Leave( int _leave_user_id ) {
		var call = new QmaWsCallControl( m_Channel.socket.connection );
		yield return call.Call( "circle.Leave", GameRequest.Circle.MakeLeaveParameter( _leave_user_id ) );
		if ( call.isError ) {
			m_bError = true;
		} else if ( _leave_user_id == 0 ) {
			ResponseCacheBase<CircleInfoCache>.Instance.Parse( call.result.result );
		}
	}

	public IEnumerator Dispersion() {
		var call = new QmaWsCallControl( m_Channel.socket.connection );
		yield return call.Call( "circle.Dispersion", new Hashtable( ) );
		if ( call.isError ) {
			m_bError = true;
		} else {
			ResponseCacheBase<CircleInfoCache>.Instance.Parse( call.result.result );
		}
	}

	public IEnumerator ChangePost( int _user_id, QmaEnums.CirclePost _post ) {
		var call = new QmaWsCallControl( m_Channel.socket.connection );
		Hashtable req = new Hashtable( );
		req["user_id"] = _user_id;
		req["post"] = (int)_post;
		yield return call.Call( "circle.ChangePost", req );
		if ( call.isError ) {
			m_bError = true;
		}
	}

	public IEnumerator Reply( int _circle_id, int _user_id, int _reply ) {
		var call = new QmaWsCallControl( m_Channel.socket.connection );
		Hashtable req = new Hashtable( );
		req["circle_id"] = _circle_id;
		req["user_id"] = _user_id;
		req["reply"] = _reply;
		yield return call.Call( "circle.Reply", req );
		if ( call.isError ) {
			m_bError = true;
		}
	}

	void Update() {
		// Nothing is published or pruned until the router has finished subscribing.
		if ( m_Channel.eventRouter.subscribeControl.state != QmaWsSubscribeControl.State.Subscribed ) {
			return;
		}
		if ( m_Channel.memberList.timestamp != m_MemberListTimestamp ) {
			// 自分の情報を公開する
			var writer = new QmaHashtable( );
			writer.AddHashValue( "player_id", m_MyPlayerId );
			writer.AddHashValue( "user_id", m_MyUserId );
			writer.AddHashValue( "name", m_MyUserName );
			writer.AddHashValue( "user_data", m_UserData );
			m_Channel.eventRouter.Publish( CHAT_MEMBER_TAG, writer, null );
			m_MemberListTimestamp = m_Channel.memberList.timestamp;
		}
		// Ids are collected first because a Dictionary cannot be changed while it is being
		// enumerated. For example, a member whose player id gives index -1 is queued by user id,
		// then removed.
		var remove = new List<uint>( );
		foreach ( var pair in m_Member ) {
			if ( m_Channel.memberList.GetMemberIndex( pair.Value.player_id ) < 0 ) {
				remove.Add( pair.Value.user_id );
			}
		}
		for ( int i = 0; i < remove.Count; ++ i ) {
			m_Member.Remove( remove[i] );
		}
	}

	private void EventCallback( Dictionary<string, System.Object> details, IList argments, Dictionary<string, System.Object> argmentkw ) {
		if ( argmentkw.ContainsKey( "post_comment" ) == true ) {
			QmaCircleChatComment comment = new QmaCircleChatComment( argmentkw["post_comment"] );
			m_ChatCommentList.Add( comment );
			// 100件より古いログは削除する
			while ( m_ChatCommentList.Count > CHAT_COMMENT_COUNT_LIMIT ) {
				m_ChatCommentList.RemoveAt( 0 );
			}
		}
		if ( argmentkw.ContainsKey( "update_comment" ) == true ) {
			QmaCircleChatComment comment = new QmaCircleChatComment( argmentkw["update_comment"] );
			// Comments are matched by comment_id. An update for a comment that was trimmed or
			// never loaded is ignored and does not raise isSystemMessageUpdate.
			int idx = m_ChatCommentList.FindIndex( ( i ) => {
				return i.comment_id == comment.comment_id;
			} );
			if ( idx >= 0 ) {
				m_ChatCommentList[idx] = comment;
				m_isSystemMessageUpdate = true;
			}
		}
		if ( argmentkw.ContainsKey( "member" ) == true ) {
			// m_CircleMemberList is created here when the connect reply has not created it yet.
			if ( m_CircleMemberList == null ) {
				m_CircleMemberList = new QmaCircleMemberList( );
			}
			m_CircleMemberList.Parse( argmentkw["member"] );
			m_MemberListUpdateCounter++;
		}
	}

	private void TagEvenCallback( string tag, Dictionary<string, System.Object> detail, Dictionary<string, System.Object> data ) {
		// Throws if user_id or user_data is missing, or if user_id is not an unsigned integer.
		uint user_id = uint.Parse( data["user_id"].ToString( ) );
		string user_data = data["user_data"].ToString( );
		m_UpdateCounter ++;
		QmaCircleChatMember member;
		// player_id and name are recorded only on a member's first announcement. Later
		// announcements refresh only user_data and updateCounter.
		if ( m_Member.ContainsKey( user_id ) == true ) {
			member = m_Member[user_id];
		} else {
			member = new QmaCircleChatMember( );
			m_Member.Add( user_id, member );
			string player_id = data["player_id"].ToString( );
			string name = data["name"].ToString( );
			member.player_id = player_id;
			member.user_id = user_id;
			member.name = name;
		}
		member.user_data = user_data;
		member.updateCounter = m_UpdateCounter;
	}
}
