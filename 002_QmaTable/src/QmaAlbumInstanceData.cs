/*
 * Holds one album entry built from a response dictionary. Parse copies whichever keys are present
 * into the fields, and IsReceivable later compares the collected count with its maximum. Any field
 * whose key is absent keeps its default or its previous value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QmaAlbumInstanceData
{
	private uint				m_albumId;
	private uint				m_fragmentsId;
	private bool				m_getFlag;
	private uint				m_level;
	private uint				m_multiCount;
	private uint				m_maxCount;
	private uint				m_bonusTotal1;
	private uint				m_bonusAll1;
	private uint				m_bonusTotal2;
	private uint				m_bonusAll2;
	/// <summary>
	/// Both bonus types start as Hp, so an entry with no bonus_type key still reports Hp.
	/// </summary>
	private QmaEnums.BonusStatusParam	m_bonusType1 = QmaEnums.BonusStatusParam.Hp;
	private QmaEnums.BonusStatusParam	m_bonusType2 = QmaEnums.BonusStatusParam.Hp;
	/// <summary>
	/// Starts as the time the object is built, so an entry with no get_date reports its creation
	/// time.
	/// </summary>
	private DateTime			m_getDate = DateTime.Now;

	public QmaAlbumInstanceData()
	{
	}

	/// <summary>
	/// m_albumIdのプロパティ
	/// </summary>
	public uint AlbumId {
		get { return m_albumId; }
	}
	
	/// <summary>
	/// m_fragmentsIdのプロパティ
	/// </summary>
	public uint FragmentsId {
		get { return m_fragmentsId; }
	}
	
	/// <summary>
	/// m_getFlagのプロパティ
	/// </summary>
	public bool GetFlag {
		get { return m_getFlag; }
	}
	
	/// <summary>
	/// m_levelのプロパティ
	/// </summary>
	public uint Level {
		get { return m_level; }
	}
	
	/// <summary>
	/// m_multiCountのプロパティ
	/// </summary>
	public uint MultiCount {
		get { return m_multiCount; }
	}
	
	/// <summary>
	/// m_maxCountのプロパティ
	/// </summary>
	public uint MaxCount {
		get { return m_maxCount; }
	}
	
	/// <summary>
	/// m_bonusType1のプロパティ
	/// </summary>
	public QmaEnums.BonusStatusParam BonusType1 {
		get { return m_bonusType1; }
	}
	/// <summary>
	/// m_bonusTotal1のプロパティ
	/// </summary>
	public uint BonusTotal1 {
		get { return m_bonusTotal1; }
	}
	
	/// <summary>
	/// m_bonusAll1のプロパティ
	/// </summary>
	public uint BonusAll1 {
		get { return m_bonusAll1; }
	}
	/// <summary>
	/// m_bonusType2のプロパティ
	/// </summary>
	public QmaEnums.BonusStatusParam BonusType2 {
		get { return m_bonusType2; }
	}
	/// <summary>
	/// m_bonusTotal2のプロパティ
	/// </summary>
	public uint BonusTotal2 {
		get { return m_bonusTotal2; }
	}
	/// <summary>
	/// m_bonusAll2のプロパティ
	/// </summary>
	public uint BonusAll2 {
		get { return m_bonusAll2; }
	}

	/// <summary>
	/// m_getDateのプロパティ
	/// </summary>
	public DateTime GetDate {
		get { return m_getDate; }
	}
	
	public void Parse(System.Object _obj) 
	{
		Dictionary<String, System.Object>	dic	= _obj as Dictionary<String, System.Object>;

		if( dic.ContainsKey("album_id" ) )
		{
			m_albumId = uint.Parse(dic["album_id"] + "");
		}
		if( dic.ContainsKey("fragments_id" ) )
		{
			m_fragmentsId = uint.Parse(dic["fragments_id"] + "");
		}
		if( dic.ContainsKey("get_flag" ) )
		{
			// Any nonzero number counts as got. The achievement's received flag, by contrast,
			// needs exactly 1.
			m_getFlag = int.Parse(dic["get_flag"] + "") == 0 ? false : true;
		}
		if( dic.ContainsKey("level" ) )
		{
			m_level = uint.Parse(dic["level"] + "");
		}
		if( dic.ContainsKey("multi_count" ) )
		{
			m_multiCount = uint.Parse(dic["multi_count"] + "");
		}
		if( dic.ContainsKey("max_count" ) )
		{
			m_maxCount = uint.Parse(dic["max_count"] + "");
		}
		if( dic.ContainsKey("bonus_type1" ) )
		{
			// Enum.Parse accepts either a member name or its number as text. A name that is not a
			// member throws.
			m_bonusType1 = (QmaEnums.BonusStatusParam)Enum.Parse(typeof(QmaEnums.BonusStatusParam), dic["bonus_type1"]+"");
		}
		if( dic.ContainsKey("bonus_total1" ) )
		{
			m_bonusTotal1 = uint.Parse(dic["bonus_total1"] + "");
		}
		if( dic.ContainsKey("bonus_all1" ) )
		{
			m_bonusAll1 = uint.Parse(dic["bonus_all1"] + "");
		}
		if( dic.ContainsKey("bonus_type2" ) )
		{
			m_bonusType2 = (QmaEnums.BonusStatusParam)Enum.Parse(typeof(QmaEnums.BonusStatusParam), dic["bonus_type2"]+"");
		}
		if( dic.ContainsKey("bonus_total2" ) )
		{
			m_bonusTotal2 = uint.Parse(dic["bonus_total2"] + "");
		}
		if( dic.ContainsKey("bonus_all2" ) )
		{
			m_bonusAll2 = uint.Parse(dic["bonus_all2"] + "");
		}
		if( dic.ContainsKey("get_date" ) )
		{
			// The text must match yyyy-MM-dd HH:mm:ss exactly, with two-digit month, day, hour,
			// minute and second. A null provider means the current culture's format info is used.
			m_getDate = System.DateTime.ParseExact(dic["get_date"] + "","yyyy-MM-dd HH:mm:ss",null);
		}
	}

	/// <summary>
	/// True once the count has reached its maximum, unless both are 0. Example: 3 of 3 or 4 of 3
	/// gives true, 2 of 3 gives false, and 0 of 0 gives false. Both values are uint, so the &lt;= 0
	/// tests hold only at exactly 0.
	/// </summary>
	public bool IsReceivable()
	{
		bool ret = false;
		if (MultiCount >= MaxCount) {
			ret = true;
			if( MultiCount <= 0 && MaxCount <= 0 ){
				ret = false;
			}
		}
		return ret;
	}

}
