/*
 * Keeps one player's quiz record: user id, name, and a correct/answered count pair for each
 * QuizGenre, indexed by the genre's numeric value. The table is sized from the enum, and Perse
 * fills it through two key arrays whose order must match the enum's order. ResultUnit_t turns a
 * pair into the number a chart shows for a ChartType, either a percentage or a raw count. The
 * ResultTbl property and the copy constructor hand out array copies, so callers cannot change the
 * stored counts through them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class QmaQuizRecordInstanceData
{
	/// <summary>ジャンル列挙型</summary>
	public enum QuizGenre
	{
		Anime = 0,
		Sports,
		Geinou,
		Lifestyle,
		Shakai,
		Bunkei,
		Rikei,
		Unison,
	}

	/// <summary>クイズ結果</summary>
	public struct ResultUnit_t
	{
		public int nCollect;
		public int nAnswer;

		public ResultUnit_t( int nC, int nR )
		{
			nCollect = nC;
			nAnswer = nR;
		}

		/// <summary>
		/// RATE gives correct over answered as a percentage; for example, 7 of 10 gives 70. With no
		/// answers it returns 0 instead of dividing by zero. CORRECT and ANSWER return the raw
		/// counts.
		/// </summary>
		public float GetRate( QmaQuizRecordInstanceData.ChartType t )
		{
			switch( t )
			{
			case QmaQuizRecordInstanceData.ChartType.RATE:
				{
					if( nAnswer == 0 )
					{
						return 0;
					}
					return ( float )nCollect / ( float )nAnswer * 100;
				}
			case QmaQuizRecordInstanceData.ChartType.CORRECT:
				return nCollect;
			case QmaQuizRecordInstanceData.ChartType.ANSWER:
				return nAnswer;
			}
			return 0;
		}

		public string GetRateStr( QmaQuizRecordInstanceData.ChartType t )
		{
			switch( t )
			{
			case QmaQuizRecordInstanceData.ChartType.RATE:
				// One decimal place, so 7 of 10 reads 70.0%.
				return String.Format( "{0:f1}%", GetRate( QmaQuizRecordInstanceData.ChartType.RATE ) );
			case QmaQuizRecordInstanceData.ChartType.CORRECT:
				return String.Format( "{0}問", nCollect );
			case QmaQuizRecordInstanceData.ChartType.ANSWER:
				return String.Format( "{0}問", nAnswer );
			}
			return "";
		}
	} ;

	/// <summary>レーダーチャート表示内容</summary>
	public enum ChartType
	{
		RATE = 0,
		CORRECT,// 正解数
		ANSWER, // 回答数
	}

	/// <summary>フィールド</summary>
	private uint m_UserId;
	private string m_Name;
	private ResultUnit_t[] m_ResultTbl;
	/// <summary>
	/// Indexed by QuizGenre value, so the entry order here must follow the enum: index 0 is Anime
	/// and index 7 is Unison.
	/// </summary>
	private readonly string[] key_collect =
	{
		"anime_collect_num",
		"sports_collect_num",
		"geinou_collect_num",
		"lifestyle_collect_num",
		"shakai_collect_num",
		"bunkei_collect_num",
		"rikei_collect_num",
		"unison_collect_num"
	};
	private readonly string[] key_total =
	{
		"anime_total_num",
		"sports_total_num",
		"geinou_total_num",
		"lifestyle_total_num",
		"shakai_total_num",
		"bunkei_total_num",
		"rikei_total_num",
		"unison_total_num"
	};
	
	/// <summary>コピーコンストラクタ</summary>
	public QmaQuizRecordInstanceData( QmaQuizRecordInstanceData s )
	{

		string debug = String.Format("copy QmaQuizRecordInstanceData {0}", m_Name).Clone() as string;

		m_UserId = s.m_UserId;
		m_Name = s.Name.Clone() as string;
		// ResultTbl already returns a copy; because ResultUnit_t is a struct, the copied entries
		// do not share state with the source.
		m_ResultTbl = s.ResultTbl.Clone() as ResultUnit_t[];
	}

	public QmaQuizRecordInstanceData() 
	{
		string debug = String.Format("QmaQuizRecordInstanceData()").Clone() as string;

		constract();
	}

	public QmaQuizRecordInstanceData( string name, int[] c, int[] a )
	{
		string debug = String.Format("QmaQuizRecordInstanceData() {0}", name).Clone() as string;

		constract();
		m_Name = name.Clone() as string;

		int i;

		// Copies only as many entries as both arrays hold, so short input arrays leave the
		// remaining genres at 0 and extra values are ignored.
		for( i = 0; i < m_ResultTbl.Length && i < c.Length; i++ )
		{
			m_ResultTbl[i].nCollect = c[i];
		}

		for( i = 0; i < m_ResultTbl.Length && i < a.Length; i++ )
		{
			m_ResultTbl[i].nAnswer = a[i];
		}
	}

	/// <summary>プロパティ</summary>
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
	
	public ResultUnit_t[] ResultTbl
	{
		get
		{
			return m_ResultTbl.Clone() as ResultUnit_t[]; ;
		}
	}

	/// <summary>初期化</summary>
	private void constract()
	{
		m_Name = String.Empty;
		m_ResultTbl = new ResultUnit_t[ System.Enum.GetValues( typeof(QuizGenre) ).Length ];	// ジャンル数を求める
	}

	/// <summary>Jsonからのパース</summary>
	public void Perse( object _obj )
	{
		Dictionary<string, object> obj = _obj as Dictionary<string, object>;

		object o;
		// Reads through the indexer, so every key, including each genre key, must be present or a
		// KeyNotFoundException is thrown; a null value only skips that field.
		o = obj["user_id"];
		if( o != null ) { m_UserId = uint.Parse( o.ToString() ); }
		o = obj["name"];
		if( o != null ) { m_Name = o.ToString(); }
		foreach( var i in System.Enum.GetValues( typeof (QuizGenre) ) )
		{
			int l = (int)i;

			o = obj[ key_collect[l] ];
			if( o != null ) { m_ResultTbl[l].nCollect = int.Parse( o.ToString() ); }

			o = obj[ key_total[l] ];
			if( o != null ) { m_ResultTbl[l].nAnswer = int.Parse( o.ToString() ); }
		}
	}

	/// <summary>クリア</summary>
	public void Clear()
	{
		foreach( var i in System.Enum.GetValues( typeof (QuizGenre) ) )
		{
			int l = (int)i;

			m_ResultTbl[l].nCollect = 0;
			m_ResultTbl[l].nAnswer = 0;
		}
	}

 
	/// <summary>デストラクタ</summary>
	~QmaQuizRecordInstanceData()
	{
		string debug = String.Format("~QmaQuizRecordInstanceData{0}", m_Name).Clone() as string;
	}
}
