/*
 * Holds per-difficulty values read from unison_quiz_difficulty_detail_data XML, with separate
 * chotato64 and chotato96 fields for each kind of value.
 */
using System;
using System.Xml.Serialization;

namespace QmaTableTypes {
	/// <summary>
	/// ユニゾンクイズ難易度別詳細
	/// </summary>
	[XmlRoot("unison_quiz_difficulty_detail_data")]
	[Serializable]
	public struct UnisonQuizDifficultyDetail {
		[XmlElement("difficulty")]          public uint difficulty;
		/// <summary>
		/// The add_time fields are signed ints and may be negative, while the dec_norma fields are
		/// unsigned.
		/// </summary>
		[XmlElement("add_time_chotato64")]  public int  add_time_chotato64;
		[XmlElement("add_time_chotato96")]  public int  add_time_chotato96;
		[XmlElement("dec_norma_chotato64")] public uint dec_norma_chotato64;
		[XmlElement("dec_norma_chotato96")] public uint dec_norma_chotato96;
	}
}
