/*
 * Holds one special mission's state: schedule and mission ids, period, current and required
 * counts, reward id, whether the reward was taken, and the start and end times kept as unparsed
 * strings. Unlike the ContainsKey checks used elsewhere, Parse reads every field through the
 * indexer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//***************************************
// 日替わりミッションアイテム
//***************************************
public class QmaSpecialMissionData
{
	private uint m_ScheduleId;			//対象ID
	private uint m_MissionId;			//日替わりミッションID
	private QmaEnums.SpecialMissionPeriod m_Period;		//日替わりミッション種類
	private uint m_Cnt;					//現在回数
	private uint m_NeedCnt;				//必要回数
	private uint m_RewardId;			//報酬ID
	private bool m_GetReward;			//報酬取得済みかどうか
	/// <summary>
	/// Kept as the response text; nothing here turns either date into a DateTime.
	/// </summary>
	private string m_StartDate;			//開始日時
	private string m_EndDate;			//終了日時

	/// <summary>対象ID</summary>
	public uint schedule_id
	{
		get { return m_ScheduleId; }
	}

	/// <summary>日替わりミッションID</summary>
	public uint mission_id
	{
		get { return m_MissionId; }
	}

	/// <summary>日替わりミッション種類</summary>
	public QmaEnums.SpecialMissionPeriod period
	{
		get { return m_Period; }
	}

	/// <summary>現在回数</summary>
	public uint cnt
	{
		get { return m_Cnt; }
	}

	/// <summary>必要回数</summary>
	public uint need_cnt
	{
		get { return m_NeedCnt; }
	}

	/// <summary>報酬ID</summary>
	public uint reward_id
	{
		get { return m_RewardId; }
	}

	/// <summary>報酬取得済みかどうか</summary>
	public bool get_reward
	{
		get { return m_GetReward; }
	}

	/// <summary>開始日時</summary>
	public string start_date
	{
		get { return m_StartDate; }
	}

	/// <summary>終了日時</summary>
	public string end_date
	{
		get { return m_EndDate; }
	}

	/// <summary>パース</summary>
	public void Parse(object _obj)
	{
	    // Every key must be present: a missing key throws KeyNotFoundException and a null value
	    // throws on ToString, leaving the fields already set in this call in place. period accepts
	    // a member name or its number as text, and get_reward counts any nonzero number as taken.
	    Dictionary<string, object> obj = _obj as Dictionary<string, object>;

		// 対象ID
		m_ScheduleId = uint.Parse( obj["schedule_id"].ToString() );

		// 日替わりミッションID
		m_MissionId = uint.Parse( obj["mission_id"].ToString() );

		// 日替わりミッション種類
		m_Period = (QmaEnums.SpecialMissionPeriod)Enum.Parse( typeof(QmaEnums.SpecialMissionPeriod), obj["period"].ToString() );

		// 現在回数
		m_Cnt = uint.Parse( obj["cnt"].ToString() );

		// 必要回数
		m_NeedCnt = uint.Parse( obj["need_cnt"].ToString() );

		// 報酬ID
		m_RewardId = uint.Parse( obj["reward_id"].ToString() );

		// 報酬取得済みかどうか
		m_GetReward = uint.Parse( obj["get_reward"].ToString() ) != 0 ? true : false;

		// 開始日時
		m_StartDate = obj["start_date"].ToString();

		// 終了日時
		m_EndDate = obj["end_date"].ToString();
	}
}
