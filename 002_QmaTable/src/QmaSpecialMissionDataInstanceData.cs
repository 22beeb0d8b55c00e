/*
 * Holds the receivable mission reward count and the latest time from a response; each value keeps
 * its earlier state when its key is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class QmaSpecialMissionDataInstanceData
{
	private int m_receivableReword = 0;
	private DateTime m_latestTime = DateTime.MinValue;

	public int ReceivableReword
	{
		get
		{
			return m_receivableReword;
		}
	}
	
	public DateTime LatestTime
	{
		get
		{
			return m_latestTime;
		}
	}
	
    public void Parse(object _obj)
    {
        Dictionary<string, object> obj = _obj as Dictionary<string, object>;

        if (obj.ContainsKey("receivable_reward"))
        {
            m_receivableReword = int.Parse(obj["receivable_reward"] + string.Empty);
        }
        
        if (obj.ContainsKey("latest_time"))
        {
            // ParseExact throws FormatException on text not in yyyy-MM-dd HH:mm:ss form.
            m_latestTime = DateTime.ParseExact((string)(obj["latest_time"] + string.Empty), "yyyy-MM-dd HH:mm:ss", null);
        }
    }
}
