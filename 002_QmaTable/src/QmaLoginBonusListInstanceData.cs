/*
 * Holds one login bonus entry read from a server response dictionary. Parse copies the id, title,
 * step and item list. The start and end dates are looked up in master data by the parsed id on
 * every read rather than taken from the response.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class QmaLoginBonusListInstanceData
{
	private uint m_loginBonusID;
	private string m_title = string.Empty;
	private uint m_step;
	private IList m_GetItemData;
	private DateTime m_startDate = DateTime.Now;
	private DateTime m_endDate = DateTime.Now;
	
	public uint LoginBonusID
	{
		get
		{
			return m_loginBonusID;
		}
	}
	
	public string LoginBonusTitle
	{
		get
		{
			return m_title;
		}
	}
	
	public uint Step
	{
		get
		{
			return m_step;
		}
	}
	
	public IList Bonus
	{
		get
		{
			return m_GetItemData;
		}
	}
	
	/// <summary>
	/// Reads through Master.LoginBonusAccessor on each call, so the value follows the master record
	/// for the current LoginBonusID.
	/// </summary>
	public DateTime StartDate
	{
		get
		{
			return Master.LoginBonusAccessor.Find( LoginBonusID ).start_date;
		}
	}

	public DateTime EndDate
	{
		get
		{
			return Master.LoginBonusAccessor.Find( LoginBonusID ).end_date;
		}
	}
	
	public void Parse(object _obj)
	{
		Dictionary<string, object> obj = _obj as Dictionary<string, object>;
		
		if (obj.ContainsKey("login_bonus_id"))
		{
			// Appending string.Empty turns any value into text before uint.Parse.
			m_loginBonusID = uint.Parse(obj["login_bonus_id"] + string.Empty);
		}
		
		if (obj.ContainsKey("title"))
		{
			m_title = obj["title"] + string.Empty;
		}
		
		if (obj.ContainsKey("step"))
		{
			m_step = uint.Parse(obj["step"] + string.Empty);
		}
		
		if (obj.ContainsKey("get_item"))
		{
			m_GetItemData = obj["get_item"] as IList;
		}
	}
}
