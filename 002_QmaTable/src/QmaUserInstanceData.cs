/*
 * Holds the player's profile, currencies, stamina and storage sizes parsed from a response, with
 * Parse overwriting only fields whose keys are present. Stamina is not stored as a live value. The
 * getter adds one point for every 180 seconds since the stamina update time, measured against
 * ServerTime, and caps the sum at the maximum. StaminaRecoverTime uses the same rate to give the
 * seconds left until the stored value would be full.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class QmaUserInstanceData
{
	private uint m_UserId;
	private string m_Name;
	private string m_Comment;
	private uint m_StoneFree;
	private uint m_StoneBuy;
	private uint m_Kiseki;
	private uint m_Magica;
	private uint m_Stamina;
	private uint m_StaminaMax;
	private uint m_PaidStamina;
	private DateTime m_StaminaUpdateTime = DateTime.Now;
	private uint m_fragmentsTrunkSize;
	private uint m_weaponTrunkSize;
	private uint m_charaMaxLevel;
	private DateTime m_RegistDatetime = DateTime.Now;
	private DateTime m_Modified = DateTime.Now;
	private bool m_ArcadeLinked = false;
	
	public uint UserId
	{
		get
		{
			return m_UserId;
		}
	}
	
	public string Name
	{
		get
		{
			return m_Name;
		}
	}
	
	public string Comment
	{
		get
		{
			return m_Comment;
		}
	}
	
	public uint StoneFree
	{
		get
		{
			return m_StoneFree;
		}
	}
	
	public uint StoneBuy
	{
		get
		{
			return m_StoneBuy;
		}
	}
	
	public uint Stone
	{
		get
		{
			// Sum of the free and bought amounts, parsed from vm_amounts_free and vm_amounts.
			return StoneFree + StoneBuy;
		}
	}
	
	public uint Kiseki
	{
		get
		{
			return m_Kiseki;
		}
	}
	
	public uint Magica
	{
		get
		{
			return m_Magica;
		}
	}
	
	public uint Stamina
	{
		get
		{
			// Example: ap 10, max_ap 50 and 600 seconds elapsed give 10 + 600/180 = 13; after
			// three hours, 10 + 60 is capped at 50.
			return (uint)Mathf.Clamp(m_Stamina + addStamina(), 0, m_StaminaMax);
		}
	}
	
	public uint StaminaMax
	{
		get
		{
			return m_StaminaMax;
		}
	}
	
	public uint PaidStamina
	{
		get
		{
			return m_PaidStamina;
		}
	}
	
	public DateTime StaminaUpdateTime
	{
		get
		{
			return m_StaminaUpdateTime;
		}
	}
	
	public uint FragmentsTrunkSize
	{
		get
		{
			return m_fragmentsTrunkSize;
		}
	}
	
	public uint WeaponTrunkSize
	{
		get
		{
			return m_weaponTrunkSize;
		}
	}
	
	public DateTime RegistDatetime
	{
		get
		{
			return m_RegistDatetime;
		}
	}
	
	public DateTime Modified
	{
		get
		{
			return m_Modified;
		}
	}
	
	public uint CharaMaxLevel
	{
		get
		{
			return m_charaMaxLevel;
		}
	}
	
	public bool ArcadeLinked
	{
		get
		{
			return m_ArcadeLinked;
		}
	}

	public void Parse(object _obj)
	{
	    Dictionary<string, object> obj = _obj as Dictionary<string, object>;
	    
	    if (obj.ContainsKey("user_id"))
	    {
	        m_UserId = uint.Parse(obj["user_id"] + string.Empty);
	   	}

	    if (obj.ContainsKey("name"))
	    {
	        m_Name = obj["name"] + string.Empty;
	   	}

	    if (obj.ContainsKey("comment"))
	    {
	        m_Comment = obj["comment"] + string.Empty;
	   	}
	    if (obj.ContainsKey("magica"))
	    {
	        m_Magica = uint.Parse(obj["magica"] + string.Empty);
	   	}
	    if (obj.ContainsKey("vm_amounts"))
	    {
	        m_StoneBuy = uint.Parse(obj["vm_amounts"] + string.Empty);
	   	}
	    if (obj.ContainsKey("vm_amounts_free"))
	    {
	        m_StoneFree = uint.Parse(obj["vm_amounts_free"] + string.Empty);
	   	}
	    if (obj.ContainsKey("kiseki"))
	    {
	        m_Kiseki = uint.Parse(obj["kiseki"] + string.Empty);
	   	}
	    // ap is the count stored as of ap_update_time; read Stamina for the current value.
	    if (obj.ContainsKey("ap"))
	    {
	        m_Stamina = uint.Parse(obj["ap"] + string.Empty);
	   	}
	    if (obj.ContainsKey("max_ap"))
	    {
	        m_StaminaMax = uint.Parse(obj["max_ap"] + string.Empty);
	   	}
	    if (obj.ContainsKey("paid_ap"))
	    {
	        m_PaidStamina = uint.Parse(obj["paid_ap"] + string.Empty);
	   	}
		if (obj.ContainsKey("ap_update_time"))
		{
			// All three timestamps use ParseExact with yyyy-MM-dd HH:mm:ss and throw
			// FormatException on other text.
			m_StaminaUpdateTime = DateTime.ParseExact((string)(obj["ap_update_time"] + string.Empty), "yyyy-MM-dd HH:mm:ss", null);
		}
		if (obj.ContainsKey("chara_max_level"))
		{
			m_charaMaxLevel = uint.Parse(obj["chara_max_level"] + string.Empty);
		}
		if (obj.ContainsKey("fragments_trunk"))
		{
			m_fragmentsTrunkSize = uint.Parse(obj["fragments_trunk"] + string.Empty);
		}
		if (obj.ContainsKey("weapon_trunk"))
		{
			m_weaponTrunkSize = uint.Parse(obj["weapon_trunk"] + string.Empty);
		}
		if (obj.ContainsKey("regist_datetime"))
		{
			m_RegistDatetime = DateTime.ParseExact((string)(obj["regist_datetime"] + string.Empty), "yyyy-MM-dd HH:mm:ss", null);
		}
		if (obj.ContainsKey("modified"))
		{
			m_Modified = DateTime.ParseExact((string)(obj["modified"] + string.Empty), "yyyy-MM-dd HH:mm:ss", null);
		}
		if (obj.ContainsKey("ac_linked"))
		{
			// bool.Parse needs the text True or False, in any letter case.
			m_ArcadeLinked = bool.Parse(obj["ac_linked"] + string.Empty);
		}
	}
	
	private uint addStamina()
	{
		uint addStamina = 0;
		
		long tmpTime = (long)(ServerTime.GetDateTime - StaminaUpdateTime).TotalSeconds;
		// Integer division drops partial intervals, so 359 seconds count as one point.
		addStamina = (uint)(tmpTime / 180);
		
		return addStamina;
	}

	public long StaminaRecoverTime()
	{
		// The stored value is already full, so no wait is reported.
		if (m_StaminaMax <= m_Stamina)
		{
			return 0;
		}

		// Example: max_ap 50, ap 40 and 300 seconds elapsed give 10 * 180 - 300 = 1500 seconds;
		// the result keeps falling with time and goes below zero once the points would have
		// refilled.
		long time = (m_StaminaMax - m_Stamina) * 180u;
		time -= (long)(ServerTime.GetDateTime - StaminaUpdateTime).TotalSeconds;

		return time;
	}
}
