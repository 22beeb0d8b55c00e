/*
 * Drives one speech bubble per party view slot. Other members' answers are masked as ？？？ until the
 * local player has answered, then shown. Setup must run first; it sizes the arrays to the bubble
 * count and finds the local slot. Subclasses feed in other members' answers through
 * SetOtherMessage.
 */
using UnityEngine;

public class PartyFukidashi
{
	private BattleParty m_Party;
	private FukidashiAnswer[] m_Fukidashi;
	/// <summary>
	/// True for each slot whose answer has been set.
	/// </summary>
	private bool[] m_abFukidashiPlayed;
	private int m_IdxMy;
	private bool m_enableFlag;
	
	protected bool IsChoiced(int idx)
	{
		return m_abFukidashiPlayed[idx];
	}
	
	private string[] m_Message;
	
	public virtual void Setup( BattleParty party, FukidashiAnswer[] fukidashi, bool enableFlag )
	{
		m_Party = party;
		m_Fukidashi = fukidashi;
		m_IdxMy = m_Party.GetMyselfViewIndex();
		m_enableFlag = enableFlag;
	    m_abFukidashiPlayed = new bool[fukidashi.Length];
		m_Message = new string[fukidashi.Length];
	    for( int i=0; i<m_Fukidashi.Length; ++i )
	    {
	      	m_Fukidashi[i].EnableCheckMark = false;
	    }
	}
	
	public void SetMyMessage( string message )
	{
		m_Message[m_IdxMy] = message;
		m_abFukidashiPlayed[m_IdxMy] = true;
      	m_Fukidashi[m_IdxMy].Play(message);
      	m_Fukidashi[m_IdxMy].EnableCheckMark = m_enableFlag;
		
    	// Shows the answers that arrived earlier and were masked as ？？？.
    	for( int i=0; i<m_abFukidashiPlayed.Length; ++i )
	    {
			if ( i == m_IdxMy ){ continue; }
			if ( !m_abFukidashiPlayed[i] ){ continue; }
	      	m_Fukidashi[i].Play(m_Message[i]);
	      	m_Fukidashi[i].EnableCheckMark = m_enableFlag;
		}
	}

	protected void SetOtherMessage( int idxView, string message )
	{
		m_Message[idxView] = message;
		m_abFukidashiPlayed[idxView] = true;
		// Before the local answer exists, the text is stored but the bubble shows the mask.
		if ( !m_abFukidashiPlayed[m_IdxMy] )
		{
	      	m_Fukidashi[idxView].Play("？？？");
	      	m_Fukidashi[idxView].EnableCheckMark = false;
		}
		else
		{
          	m_Fukidashi[idxView].Play(message);
          	m_Fukidashi[idxView].EnableCheckMark = m_enableFlag;
		}
	}
	
	public void SetCheckmark( string message )
	{
    	for( int i=0; i<m_abFukidashiPlayed.Length; ++i )
	    {
			if ( !m_abFukidashiPlayed[i] ){ continue; }
			// Every slot whose answer equals the given text gets its checkmark.
			if ( m_Message[i].CompareTo(message) == 0 )
			{
	      		m_Fukidashi[i].EnableCheckMark = true;
			}
		}
	}
	
	// 吹き出し消す
	public void Close()
	{
    	for( int i=0; i<m_abFukidashiPlayed.Length; ++i )
	    {
			if ( !m_abFukidashiPlayed[i] ){ continue; }
			m_Fukidashi[i].Out();
		}
	}
}
