/*
 * Holds one event's id, first-access flag and its start, end and shop-end times, all parsed from a
 * dictionary, and answers whether the event's quest or shop is still open at a given time. Every
 * key is optional and an absent one keeps its default, so a missing date falls back to the moment
 * the object was constructed.
 */
using UnityEngine;
using System.Collections.Generic;

#region フラグメンツデータ
/// <summary>
/// イベント情報
/// </summary>
public class QmaEventListInstanceData
{
	uint m_eventId = 0;
	System.DateTime m_StartDate = System.DateTime.Now;
	System.DateTime m_EndDate = System.DateTime.Now;
	System.DateTime m_ShopEndDate = System.DateTime.Now;
	bool m_isFirstAccess = false;


	//ゲッター
	public uint EventId { get { return m_eventId; } }
	public bool IsFirstAccess{ get { return m_isFirstAccess; } }
	public System.DateTime StartDate{ get { return m_StartDate; } }
	public System.DateTime EndDate{ get { return m_EndDate; } }
	public System.DateTime ShopEndDate{ get { return m_ShopEndDate; } }

	public bool IsOpenQuest(System.DateTime now)
	{
		if(this.EventId == 0)
		{
			return false;
		}
		
		// Only the end time is compared, never StartDate: with an EndDate of 12:00, a now of 11:59
		// is open and 12:00 is closed.
		if(this.EndDate <= now)	//終了時間チェック
		{
			return false;
		}
		
		return true;
	}

	public bool IsOpenShop(System.DateTime now)
	{
		if(this.EventId == 0)
		{
			return false;
		}
		
		if(this.ShopEndDate <= now)	//終了時間チェック
		{
			return false;
		}

		return true;
	}

	//解析
	public void Parse(object _obj)
	{
		Dictionary<string, object> block = _obj as Dictionary<string, object>;

		if (block.ContainsKey("event_id"))
		{
			m_eventId = uint.Parse(block["event_id"] + "");
		}

		if (block.ContainsKey("is_first_access"))
		{
			m_isFirstAccess = (int.Parse(block["is_first_access"] + "") != 0);
		}

		if (block.ContainsKey("start_date"))
		{
			// ParseExact with a null provider uses the current culture, and the text must match
			// the pattern exactly.
			m_StartDate = System.DateTime.ParseExact(block["start_date"] + "", "yyyy-MM-dd HH:mm:ss", null);
		}

		if (block.ContainsKey("end_date"))
		{
			m_EndDate = System.DateTime.ParseExact(block["end_date"] + "", "yyyy-MM-dd HH:mm:ss", null);
		}

		if (block.ContainsKey("shop_end_date"))
		{
			m_ShopEndDate = System.DateTime.ParseExact(block["shop_end_date"] + "", "yyyy-MM-dd HH:mm:ss", null);
		}
	}
}
#endregion フラグメンツデータ
