/*
 * Holds one tutorial record: the quiz type, readable raw or as QmaEnums.QuizType, and the clear
 * date kept as text.
 */
using System.Collections.Generic;

//***************************************
// チュートリアルアイテム
//***************************************
public class QmaQuizTutorialInstanceData
{
	private uint m_QuizType;		//クイズ種類
	private string m_ClearData;		//クリア日

	/// <summary>クイズ種類</summary>
	public uint quize_type
	{
		get { return m_QuizType; }
	}

	/// <summary>クリア日</summary>
	public string clear_data
	{
		get { return m_ClearData; }
	}

	/// <summary>クイズ種類 キャストなしで使えるようにしておく</summary>
	public QmaEnums.QuizType QuizeType
	{
		get {
			return (QmaEnums.QuizType)m_QuizType;
		}
	}

	/// <summary>パース</summary>
	public void Parse(object _obj)
	{
	    // Both quiz_type and clear_date must be present; a missing key throws
	    // KeyNotFoundException, and non-numeric quiz_type text throws from uint.Parse.
	    Dictionary<string, object> obj = _obj as Dictionary<string, object>;

		// クイズ種類
		m_QuizType = uint.Parse( obj["quiz_type"].ToString() );

		// クリア日
		m_ClearData = obj["clear_date"].ToString();
	}
}
