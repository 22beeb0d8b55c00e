/*
 * Read-only snapshot of one circle's basic settings; a new instance holds zeros and null strings
 * until Parse fills every field from a decoded dictionary.
 */
using System;
using System.Collections.Generic;
// サークル基本定義
public class QmaCircleInfo
{
	/// <summary>コンストラクタ</summary>
	public QmaCircleInfo() : base() { }

	// サークルID
	private int m_CircleId = 0;
	// サークル名
	private string m_CircleName;
	// サークル紹介文
	private string m_Description;
	// サークルタイプ
	private QmaEnums.CircleType m_CircleType;
	// 加入必要レベル
	private int m_NeedLevel = 0;
	// 状態
	private int m_Status = 0;
	// 人数
	private int m_MemberCount = 0;

	// サークルID
	public int circle_id {get{return m_CircleId;}}
	
	// サークル名
	public string circle_name {get{return m_CircleName;}}
	
	// サークル紹介文
	public string description {get{return m_Description;}}
	
	// サークルタイプ
	public QmaEnums.CircleType circle_type {get{return m_CircleType;}}
	
	// 加入必要レベル
	public int need_level {get{return m_NeedLevel;}}
	
	// 状態
	public int status {get{return m_Status;}}

	// 人数
	public int member_count {get{return m_MemberCount;}}

	/// <summary>
	/// All seven keys are required, and a missing or unparsable one throws partway through, leaving
	/// earlier fields already overwritten.
	/// </summary>
	public void Parse( object obj )
	{
		Dictionary<string,object> ht = obj as Dictionary<string,object>;
		
		m_CircleId = int.Parse( ht["circle_id"].ToString() );
		m_CircleName = ht["circle_name"].ToString();
		m_Description = ht["description"].ToString();
		// circle_type may be a member name or its numeric text, since Enum.Parse accepts both;
		// unknown names throw, while an undefined number is accepted as is.
		m_CircleType = (QmaEnums.CircleType)Enum.Parse(typeof(QmaEnums.CircleType), ht["circle_type"].ToString());
		m_NeedLevel = int.Parse( ht["need_level"].ToString() );
		m_Status = int.Parse( ht["status"].ToString() );
		// The payload key is member_cnt, not member_count.
		m_MemberCount = int.Parse( ht["member_cnt"].ToString() );
	}
}
