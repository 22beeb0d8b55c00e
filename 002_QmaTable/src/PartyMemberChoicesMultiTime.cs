/*
 * Collects repeated choices from party members under one tag. SetChoices sends local data through
 * the party data queue. GetChoices and IsChoiceAligned first drain received data into a record per
 * member that keeps every value and the latest one. Setup must run first, because it sets the
 * connection and the tag.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyMemberChoicesMultiTime
{
    public class ChoiceData
    {
        public string id;
        public object last_choice;
        public List<object> history = new List<object>();
    }

    private QmaWsGameControl m_WsGameControl;
    private string m_TagName;
    private readonly string TAG = "choices_multi_time";

    private Dictionary<string, ChoiceData> m_ChoiceData = new Dictionary<string, ChoiceData>();

    public void Setup(QmaWsGameControl wsGameControl, string tagName)
    {
        m_WsGameControl = wsGameControl;
        // For example, tagName "x" gives "choices_multi_time@x".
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

    public bool IsChoiceAligned()
    {
        bool ret = true;
        m_WsGameControl.partyDataQueue.DequeueRecvData(m_TagName, RecvQueue);
        for (int i = 0; i < m_WsGameControl.channel.memberList.memberList.Count; ++i)
        {
            var m = m_WsGameControl.channel.memberList.memberList[i];
            // Members with bAlive false are skipped, so if every member is gone the result is
            // true.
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
        // Every received value is kept in arrival order, and last_choice follows the newest one.
        recvdata.history.Add(data);
        recvdata.last_choice = data;
    }
}
