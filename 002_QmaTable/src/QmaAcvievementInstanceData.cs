/*
 * Holds one achievement's progress read from a response dictionary and decides whether its reward
 * can be claimed. IsReceivable reads the fields that Parse fills, so it should be called after
 * Parse.
 */
using System;
using System.Collections.Generic;

public class QmaAcvievementInstanceData
{
	private int m_achievementId;
	private string m_missionName = string.Empty;
	private int m_num;
	private int m_totalNum;
	private bool m_bReceived;

	public QmaAcvievementInstanceData()
	{
	}

	public int AchievementID { get { return m_achievementId; } }
	public string MissionName { get { return m_missionName; } }
	public int CountNum { get { return m_num; } }
	public int NeedCountNum { get { return m_totalNum; } }
	public bool ReceivedReward { get { return m_bReceived; } }

	/// <summary>
	/// Only keys that are present are read, so a missing key leaves its field at its previous
	/// value. Each value is turned into text and parsed, so a non-numeric value throws.
	/// </summary>
	public void Parse(System.Object _obj) 
	{
		Dictionary<String, System.Object>	dic	= _obj as Dictionary<String, System.Object>;
		
		if ( dic.ContainsKey("achievement_id") )
		{
			m_achievementId = int.Parse(dic["achievement_id"] + "");
		}
		if ( dic.ContainsKey("mission_name") )
		{
			m_missionName = dic["mission_name"] + "";
		}
		if ( dic.ContainsKey("num") )
		{
			m_num = int.Parse(dic["num"] + "");
		}
		if ( dic.ContainsKey("total_num") )
		{
			m_totalNum = int.Parse(dic["total_num"] + "");
		}
		if ( dic.ContainsKey("is_received") )
		{
			// Only the value 1 marks the reward as received; 0, 2 or any other number leaves it
			// false.
			m_bReceived = uint.Parse(dic["is_received"] + "") == 1 ? true : false;
		}
	}

	/// <summary>
	/// Example: id 5, not received, count 3 of 3 gives true, while count 2 of 3 gives false. An id
	/// of 0 always gives false.
	/// </summary>
	public bool IsReceivable()
	{
		if( AchievementID == 0 )
		{
			return false;
		}
		if( ReceivedReward == true )
		{
			return false;
		}
		if( CountNum < NeedCountNum )
		{
			return false;
		}
		return true;
	}
}
