/*
 * Links chat to the network channel under the ingame_chat tag. SendChat publishes a player id and
 * a talk id. The registered callback parses each received message into a queue, and Dequeue
 * empties that queue one entry at a time. Both sides lock the queue so an enqueue and a dequeue
 * never interleave. Dispose removes the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class IngameChatCom : IDisposable
{
	public struct ChatInfo
	{
		public string idPlayer;
		public uint idTalk;

		public ChatInfo( string _idPlayer, uint _idTalk )
		{
			this.idPlayer = _idPlayer;
			this.idTalk = _idTalk;
		}
	}

	private QmaWsGameControl m_WsGameControl = null;
	private readonly string TAG = "ingame_chat";
	private Queue<ChatInfo> m_Queue = new Queue<ChatInfo>();

	public IngameChatCom( QmaWsGameControl wsGameControl )
	{
		m_WsGameControl = wsGameControl;
		m_WsGameControl.channel.eventRouter.AddTagEventCallback( TAG, Callback );
	}

	public void Dispose()
	{
		if( m_WsGameControl != null )
		{
			m_WsGameControl.channel.eventRouter.RemoveTagEventCallback( TAG, Callback );
			m_WsGameControl = null;
		}
	}

	public void SendChat( string _idPlayer, uint _idTalk )
	{
		QmaHashtable htSend = new QmaHashtable();
		htSend.Add("player_id",_idPlayer);
		htSend.Add("talk_id",_idTalk);
		m_WsGameControl.channel.eventRouter.Publish(TAG, htSend, null);
	}

	public ChatInfo? Dequeue()
	{
		lock(m_Queue)
		{
			if( m_Queue.Count > 0 )
			{
				ChatInfo data = m_Queue.Dequeue();
				return data;
			}
			// Returning null rather than a default struct lets the caller loop until the queue is
			// empty.
			return null;
		}
	}

	void Callback(string tag,Dictionary<string, object> detail,Dictionary<string, object> data)
	{
		string idPlayer = data["player_id"].ToString();
		// talk_id is parsed from its string form. Any value whose text is an unsigned number
		// works, and other text makes uint.Parse throw.
		uint   idTalk   = uint.Parse(data["talk_id"].ToString());
		ChatInfo chatInfo = new ChatInfo( idPlayer, idTalk );

		lock(m_Queue)
		{
			m_Queue.Enqueue(chatInfo);
		}
	}
}
