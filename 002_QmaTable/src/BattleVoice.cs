/*
 * Gives each of four party members a sound slot and a character voice id, then plays a random line
 * from the master voice list for a battle situation. Setup must run before any play call. Members
 * are stored by origin index, and view indices are converted through the party.
 */
using UnityEngine;

public class BattleVoice : MonoBehaviour
{
	BattleParty m_Party;
	
	SoundPlayer.PlayerId[]	m_PlaySlot;
	public SoundPlayer.PlayerId[]	playSlotList {
		get {
			return	m_PlaySlot;
		}
	} 
	
	SoundPlayer.CharaId[]	m_CharaId;
	public SoundPlayer.CharaId[]	charaIdList {
		get {
			return	m_CharaId;
		}
	}
	
	public	void	Setup( BattleParty party )
	{
		m_Party = party;

		System.Collections.Generic.List< SoundPlayer.PlayerId >	listPlaySlot = new System.Collections.Generic.List<SoundPlayer.PlayerId>();
		System.Collections.Generic.List< SoundPlayer.CharaId >	listCharaId  = new System.Collections.Generic.List<SoundPlayer.CharaId>();

		// There are always exactly four members: slot i is PlayerId i, and its voice id comes from
		// the character at origin index i.
		for ( int i = 0 ; i < 4 ; i++ )
		{
			listPlaySlot.Add( (SoundPlayer.PlayerId)i );
			listCharaId.Add( CharaData.Get( m_Party.GetStatusFromOrigin( i ).idChara ).VoiceId );
		}

		m_PlaySlot = listPlaySlot.ToArray();
		m_CharaId = listCharaId.ToArray();
	}

	public	void	PlayVoiceFromViewIndex( int idxView , QmaEnums.BattleVoiceSituationType situation )
	{
		var voiceList = Master.BattleVoiceAccessor.GetVoiceList( situation );
		// A situation with no voice list plays nothing.
		if ( voiceList == null )
		{
			return;
		}

		// Random.Range on ints excludes the upper bound, so with 3 voices rand is 0, 1 or 2.
		int	rand = Random.Range( 0 , voiceList.Count );

		int	idxOrigin = m_Party.ConvertIndexViewToOrigin( idxView );
		SoundPlayer.PlayVoice( m_CharaId[ idxOrigin ] , voiceList[ rand ] );
	}

	public	void	PlayVoiceFromOrignIndex( int idxOrigin , QmaEnums.BattleVoiceSituationType situation  )
	{
		var voiceList = Master.BattleVoiceAccessor.GetVoiceList( situation );
		if ( voiceList == null )
		{
			return;
		}

		int	rand = Random.Range( 0 , voiceList.Count );

		SoundPlayer.PlayVoice( m_CharaId[ idxOrigin ] , voiceList[ rand ] );
	}

	public	void	PlayVoiceRandom( QmaEnums.BattleVoiceSituationType situation  )
	{
		// Picks one of the four members at random, origin indices 0 to 3.
		int	idxOrigin = Random.Range( 0 , 4 );
		PlayVoiceFromOrignIndex( idxOrigin , situation );
	}

	public	int	PlayChatVoice( int idxView , string label )
	{
		// Unlike the other play calls, this one indexes the slot array by view index directly and
		// returns SoundPlayer's result.
		int n = SoundPlayer.PlayVoice( m_PlaySlot[ idxView ] , label );
		return	n;
	}
}
