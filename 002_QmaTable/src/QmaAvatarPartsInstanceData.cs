/*
 * Holds one owned avatar part read from a response dictionary. At the end of Parse it attaches the
 * master record looked up by its id.
 */
using System;
using System.Collections.Generic;

public class QmaAvatarPartsInstanceData
{
	private uint				m_AvatarId;
	private QmaEnums.AvatarPos	m_AvatarPos = QmaEnums.AvatarPos.Head;
	private DateTime			m_getDate = DateTime.Now;
	/// <summary>
	/// Starts as an empty detail. Parse replaces it with whatever the master lookup returns for the
	/// id.
	/// </summary>
	private QmaTableTypes.AvatarItemDetail			m_detail = new QmaTableTypes.AvatarItemDetail();

	public QmaAvatarPartsInstanceData()
	{
	}

	/// <summary>
	/// m_AvatarIdのプロパティ
	/// </summary>
	public uint AvatarId {
		get { return m_AvatarId; }
	}

	/// <summary>
	/// m_AvatarPosのプロパティ
	/// </summary>
	public QmaEnums.AvatarPos AvatarPos {
		get { return m_AvatarPos; }
	}

	/// <summary>
	/// m_getDateのプロパティ
	/// </summary>
	public DateTime GetDate {
		get { return m_getDate; }
	}

	/// <summary>
	/// マスタ詳細のプロパティ
	/// </summary>
	public QmaTableTypes.AvatarItemDetail MasterDetail {
		get { return m_detail; }
	}

	public void Parse(System.Object _obj) 
	{
		Dictionary<String, System.Object>	dic	= _obj as Dictionary<String, System.Object>;

		if ( dic.ContainsKey("avatar_id") )
		{
			m_AvatarId = uint.Parse(dic["avatar_id"] + "");
		}
		if ( dic.ContainsKey("kind") )
		{
			m_AvatarPos = (QmaEnums.AvatarPos)Enum.Parse(typeof(QmaEnums.AvatarPos), dic["kind"]+"");
		}
		if ( dic.ContainsKey("get_date") )
		{
			m_getDate = System.DateTime.ParseExact(dic["get_date"] + "","yyyy-MM-dd HH:mm:ss",null);
		}

		// This runs even when avatar_id is absent, so the lookup then uses the id kept from
		// before, which is 0 for a new object.
		m_detail = Master.AvatarItemAccessor.Find( m_AvatarId );
	}
}
