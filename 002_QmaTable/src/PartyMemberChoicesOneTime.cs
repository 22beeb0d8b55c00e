/*
 * Collects one pick per party member through the party data queue, under the tag choices_one_time@
 * plus the given name. The reading methods first drain received data into m_ChoiceData through
 * RecvQueue. GetChoices and IsChoiceAligned therefore see everything received so far.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyMemberChoicesOneTime
{
    public class ChoiceData
    {
        public string id;
        public object choice;
    }

    private QmaWsGameControl m_WsGameControl;
    private string m_TagName;
    private readonly string TAG = "choices_one_time";

    private Dictionary<string, ChoiceData> m_ChoiceData = new Dictionary<string, ChoiceData>();

    public void Setup(QmaWsGameControl wsGameControl, string tagName)
    {
        m_WsGameControl = wsGameControl;
        m_TagName = TAG + "@" + tagName;
    }

    public void SetChoices(object data)
    {
        m_WsGameControl.partyDataQueue.SetData(m_TagName, data);
    }

    public ChoiceData GetChoices(string id)
    {
        m_WsGameControl.partyDataQueue.DequeueRecvData(m_TagName, RecvQueue);
        if (m_ChoiceData.ContainsKey(id))
        {
            return m_ChoiceData[id];
        }
        return null;
    }

    /// <summary>
    /// True when each living member has an entry. With no living members it is also true.
    /// </summary>
    public bool IsChoiceAligned()
    {
        bool ret = true;
        m_WsGameControl.partyDataQueue.DequeueRecvData(m_TagName, RecvQueue);
        for (int i = 0; i < m_WsGameControl.channel.memberList.memberList.Count; ++i)
        {
            var m = m_WsGameControl.channel.memberList.memberList[i];
            if (!m.bAlive)
            {
                continue;
            }
            if (!m_ChoiceData.ContainsKey(m.id))
            {
                ret = false;
            }
        }
        return ret;
    }

    /// <summary>
    /// A later message from the same id replaces the earlier pick instead of adding a second one.
    /// </summary>
    private void RecvQueue(string tag, string id, object data)
    {
        ChoiceData recvdata;
        if (m_ChoiceData.ContainsKey(id))
        {
            recvdata = m_ChoiceData[id];
        }
        else
        {
            recvdata = new ChoiceData();
            recvdata.id = id;
            m_ChoiceData.Add(id, recvdata);
        }
        recvdata.choice = data;
    }
}
