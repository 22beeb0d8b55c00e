/*
 * Shares one value per party member through a named variable and a sync barrier. SetChoices writes
 * the local value and sends the sync. Each member's value can be read once that member's sync has
 * arrived.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PartyMemberChoices
{
	private QmaWsGameControl m_WsGameControl;
	private QmaWsPartyMemberVariable m_PartyVariable;
	private string m_VariableName;
	private string m_SyncName;
	private QmaWsSync m_Sync;
	private bool m_bSync;
	private bool m_bChoice;
	
	public void Setup( QmaWsGameControl wsGameControl,string variableName )
	{
		m_WsGameControl = wsGameControl;
		m_PartyVariable = m_WsGameControl.partyMemberVariable;
		m_VariableName = variableName;
		// The sync name joins PartyMemberChoices and the variable name with @, so each variable
		// syncs separately.
		m_SyncName = QmaWsSyncName.RoomEvent.PartyMemberChoices + "@" + variableName;
		m_Sync = m_WsGameControl.channel.sync;
	}
	
	public void SetChoices( object sel )
	{
		m_bChoice = true;
        QmaHashtable sendData = new QmaHashtable();
		QmaHashtable strset = sendData.AddHashtable("strset");
		m_PartyVariable.AddHashValue(strset,m_VariableName,sel);
		
		m_Sync.SendSync(m_SyncName,sendData);
	}
	
	public bool IsSyncFinish()
	{
		if ( !m_bChoice ){ return false; }
		// Once the whole sync finishes, it is cleared and the result is kept in m_bSync.
		if ( m_bSync ){ return true; }
		if ( m_Sync.IsSyncFinish(m_SyncName) )
		{
			m_Sync.Clear(m_SyncName);
			m_bSync = true;
			return true;
		}
		return false;
	}
	public System.Collections.IEnumerator CoWaitSyncFinish()
	{
	    yield return new WaitWhile(()=>!IsSyncFinish());
	}
		
	public bool IsSyncFinishId( string id )
	{
		// After the whole sync finishes, every id counts as done.
		if ( m_bSync ){ return true; }
		if ( m_Sync.IsSyncFinishId( m_SyncName, id ) )
		{
			return true;	
		}
		return false;
	}
	
	public object GetChoices( string id )
	{
		if ( !IsSyncFinishId(id) ){ return null; }
		object sel = m_PartyVariable.Get(m_VariableName,id);
		return sel;
	}
	
	/// <summary>
	/// Calls to this method compile away unless DEBUG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	private void CheckAlreadySend()
	{
		if(m_Sync.IsSendSync(m_SyncName))
		{throw new System.Exception("already send sync : " + m_SyncName);}
	}
}
