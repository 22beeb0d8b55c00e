/*
 * Listens for event messages on a connection and keeps the latest "dungeon" payload, which callers
 * read under a lock through data and isRecieved. Dispose removes the callback, after which isError
 * reports true.
 */
using System;
using System.Collections.Generic;

public class RecieveDungeonData : IDisposable
{
	private QmaWsConnection m_Connection = null;
	private object m_Data = null;
	private object m_Lock = null;

	public RecieveDungeonData(QmaWsConnection con)
	{
		m_Data = null;
		m_Lock = new object();
		m_Connection = con;
		if( m_Connection != null ){
			m_Connection.AddRecvCallback(QmaWampDef.MSG_EVENT,new QmaWsGame.COMMANDRECEIVECALLBACK(Callback));
		}
	}

	public void Dispose()
	{
		if( m_Connection != null ){
			m_Connection.RemoveRecvCallback(QmaWampDef.MSG_EVENT,new QmaWsGame.COMMANDRECEIVECALLBACK(Callback));
			m_Connection = null;
		}
	}

	public bool isRecieved
	{
		get
		{
			lock(m_Lock){
				// Stays false until an event carries a dungeon entry, and each later such event
				// replaces the stored value.
				return m_Data == null ? false : true;
			}
		}
	}

	public bool isError
	{
		get
		{
			// True when constructed with a null connection, or after Dispose.
			return m_Connection == null ? true : false;
		}
	}

	public object data
	{
		get
		{
			lock(m_Lock){
				return m_Data;
			}
		}
	}

	void Callback(int command, System.Collections.IList message)
	{
		if( message.Count < 6 ){
			return;
		}
		var dic = message[5] as Dictionary<string, object>;
		if( dic == null ){
			return;
		}
		if( dic.ContainsKey("dungeon") == false ){
			return;
		}
		lock(m_Lock){
			m_Data = dic["dungeon"];
		}
	}
}
