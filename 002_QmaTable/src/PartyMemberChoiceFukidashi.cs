/*
 * Feeds other members' picks into the inherited bubbles. Each frame it polls
 * PartyMemberChoicesOneTime and turns each raw pick into text with a callback supplied by the
 * caller.
 */
using UnityEngine;

public class PartyMemberChoiceFukidashi : PartyFukidashi
{
	private BattleParty m_Party;
	private PartyMemberChoicesOneTime m_Choices;
	private QmaWampMemberList m_MemberList;
	
    public delegate string ParseCallback(object data);
	private ParseCallback m_Callback;
	
    public override void Setup(BattleParty party, FukidashiAnswer[] fukidashi, bool enableFlag)
    {
        // The base overload throws, so callers must use the overload that takes choices, the
        // member list and a callback.
        throw new System.Exception();
    }

    public void Setup(PartyMemberChoicesOneTime choices,FukidashiAnswer[] fukidashi,QmaWampMemberList memberList, BattleParty party, ParseCallback cb,bool checkFlag = false)
	{
		base.Setup(party, fukidashi, checkFlag);
		m_Party = party;
		m_Choices = choices;
		m_MemberList = memberList;
		m_Callback = cb;
	}
	
	public void Update()
	{
        for (int i = 0; i < m_MemberList.memberList.Count; ++i)
        {
			// Skips the local slot, dead members, slots already shown, and members with no pick
			// yet.
			if ( m_Party.IsMyselfViewIndex(i) ){ continue; }
			
			BattleMemberStatus s = m_Party.GetStatusFromView(i);
			var m = m_MemberList.GetMember(s.idPlayer);
			if ( !m.bAlive )
			{
				continue;
			}
			if ( IsChoiced(i) ){ continue; }

            var choiceData = m_Choices.GetChoices(s.idPlayer);
            if( choiceData == null)
            {
                continue;
            }
            string choiceStr = m_Callback(choiceData.choice);
            SetOtherMessage(i, choiceStr);
		}
	}
}
