/*
 * Holds the present count and last update time from a response; Parse leaves either value alone
 * when its key is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class QmaPresentBoxInstanceData
{
	private int m_presentNum = 0;
	private DateTime m_lastUpdate = new DateTime();

	public int PresentNum
	{
		get
		{
			return m_presentNum;
		}
	}

	public DateTime LastUpdate
	{
		get
		{
			return m_lastUpdate;
		}
	}

    public void Parse(object _obj)
    {
        Dictionary<string, object> obj = _obj as Dictionary<string, object>;
        
        if (obj.ContainsKey("cnt"))
        {
            m_presentNum = int.Parse(obj["cnt"] + string.Empty);
        }

        // A last_update value not in yyyy-MM-dd HH:mm:ss form sets the time to DateTime.MinValue
        // instead of throwing.
        if (obj.ContainsKey("last_update") && !DateTime.TryParseExact(obj["last_update"] + string.Empty, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out m_lastUpdate))
        {
            m_lastUpdate = DateTime.MinValue;
        }
    }
}
