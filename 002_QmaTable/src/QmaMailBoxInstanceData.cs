/*
 * Holds the unread mail counts for two mailbox kinds, filled by Parse from a response dictionary;
 * a missing key leaves the previous count, which starts at 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class QmaMailBoxInstanceData
{
	private int m_unreadVendorNum = 0;
	private int m_unreadCircleNum = 0;

	public int UnreadVendorNum
	{
		get
		{
			return m_unreadVendorNum;
		}
	}
	
	public int UnreadCircleNum
	{
		get
		{
			return m_unreadCircleNum;
		}
	}
	
    public void Parse(object _obj)
    {
        Dictionary<string, object> obj = _obj as Dictionary<string, object>;
        
        if (obj.ContainsKey("vendor_num"))
        {
            m_unreadVendorNum = int.Parse(obj["vendor_num"] + string.Empty);
        }
        
        if (obj.ContainsKey("circle_num"))
        {
            m_unreadCircleNum = int.Parse(obj["circle_num"] + string.Empty);
        }
    }
}
