/*
 * Holds a fixed table of playable characters, each row pairing an app enum ID with an asset-list
 * number, a gender-prefixed ID string, Japanese and English names, a short prefix and a voice
 * enum. Rows are built once in a static array. Get looks a row up by enum value, and two finders
 * search linearly on the gender ID or the Japanese name. Any lookup that finds nothing returns a
 * shared fallback row matching the first character instead of null or an exception, so callers
 * always receive an object.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;

public class CharaData
{
	/// <summary>
	/// アプリ内定数のキャラＩＤ
	/// </summary>
	private QmaEnums.CharaId	id;			//増やす時は、依存箇所が多いため相談しながら増やしてください
	/// <summary>
	/// キャラ性別含むキャラID
	/// </summary>
	private string genderIdName;
	/// <summary>
	/// 日本語名
	/// </summary>
	private string nameJp;
	/// <summary>
	/// 英語名
	/// </summary>
	private string nameEn;
	/// <summary>
	/// (Ex)swimsuit
	/// </summary>
	private string prefix;
	/// <summary>
	/// キャラ音声関係を参照するのに使用するID
	/// </summary>
	private SoundPlayer.CharaId voiceId;
	/// <summary>
	/// AssetListから参照するのに使用するID
	/// </summary>
	private int acId;


	/// <summary>
	/// テーブルからすぐ参照できる空間へ格納
	/// </summary>
	public CharaData( QmaEnums.CharaId _id, int _acId, string _genderIdName, string _nameJp, string _nameEn, string _prefix, SoundPlayer.CharaId _voiceId )
	{
		// The constructor only copies its arguments and checks nothing, so table rows must be kept
		// consistent by hand.
		id = _id;
		genderIdName = _genderIdName;
		nameJp = _nameJp;
		nameEn = _nameEn;
		prefix = _prefix;
		voiceId = _voiceId;
		// acId is not the row position: the table gives 0–8 for the rows whose gender ID starts
		// with b, and 100–111 for those starting with g.
		acId = _acId;
	}


	#region =========================================================================== getter
	/// <summary>
	/// idはQmaDefsのCharaIdやenum順や型と同義(デバッガで直感的に見やすくするために、idと型でenumを持っている)
	/// </summary>
	public QmaEnums.CharaId Id {get { return id; }}
	/// <summary>
	/// キャラ性別含むキャラID
	/// </summary>
	public string GenderIdName {get { return genderIdName; }}
	public string NameJp {get { return nameJp; }}
	public string NameEn {get { return nameEn; }}
	/// <summary>
	/// The upper- and lower-case English names are built anew on each read rather than stored.
	/// </summary>
	public string NameEnUpper {get { return nameEn.ToUpper (); }}
	public string NameEnLower {get { return nameEn.ToLower (); }}
	/// <summary>
	/// (Ex)swimsuit
	/// </summary>
	public string Prefix {get { return prefix; }}
	/// <summary>
	/// キャラ音声関係を参照するのに使用するID
	/// </summary>
	public SoundPlayer.CharaId VoiceId {get { return voiceId; }}
	/// <summary>
	/// AssetListから参照するのに使用するID
	/// </summary>
	public int AcId {get { return acId; }}

	#endregion =======================================================================



	/// <summary>
	/// 実際にデータを所持する空間
	/// </summary>
	private static readonly CharaData[] charaInfoTable = new CharaData[]
	{
		new CharaData( QmaEnums.CharaId.Leon,     0, "b00", "レオン",    "Leon",     "leo", 	SoundPlayer.CharaId.leon      ),
		new CharaData( QmaEnums.CharaId.Serious,  1, "b01", "セリオス",  "Serious",  "ser", 	SoundPlayer.CharaId.serious   ),
		new CharaData( QmaEnums.CharaId.Kaile,    2, "b02", "カイル",    "Kaile",    "kai", 	SoundPlayer.CharaId.kaile     ),
		new CharaData( QmaEnums.CharaId.Lask,     3, "b03", "ラスク",    "Lask",     "las", 	SoundPlayer.CharaId.lask      ),
		new CharaData( QmaEnums.CharaId.Thanders, 4, "b04", "サンダース","Thanders", "tha", 	SoundPlayer.CharaId.thanders  ),
		new CharaData( QmaEnums.CharaId.Taiga,    5, "b05", "タイガ",    "Taiga",    "tai", 	SoundPlayer.CharaId.taiga     ),
		new CharaData( QmaEnums.CharaId.Yu,       6, "b06", "ユウ",      "Yu",       "yuu", 	SoundPlayer.CharaId.yu        ),
		new CharaData( QmaEnums.CharaId.Hald,     7, "b07", "ハルト",    "Hald",     "hal", 	SoundPlayer.CharaId.hald      ),
		new CharaData( QmaEnums.CharaId.Rick,     8, "b08", "リック",    "Rick",     "ric", 	SoundPlayer.CharaId.rick      ),
		new CharaData( QmaEnums.CharaId.Ruquia,   100, "g00", "ルキア",  "Ruquia",   "ruq", 	SoundPlayer.CharaId.ruquia    ),
		new CharaData( QmaEnums.CharaId.Shalon,   101, "g01", "シャロン","Shalon",   "sha", 	SoundPlayer.CharaId.shalon    ),
		new CharaData( QmaEnums.CharaId.Clala,    102, "g02", "クララ",  "Clala",    "cla", 	SoundPlayer.CharaId.clala     ),
		new CharaData( QmaEnums.CharaId.Aloe,     103, "g03", "アロエ",  "Aloe",     "alo", 	SoundPlayer.CharaId.aloe      ),
		new CharaData( QmaEnums.CharaId.Malariya, 104, "g04", "マラリヤ",   "Malariya",    "mal", 	SoundPlayer.CharaId.malariya  ),
		new CharaData( QmaEnums.CharaId.Yuri,     105, "g05", "ユリ",       "Yuri",        "yur", 	SoundPlayer.CharaId.yuri      ),
		new CharaData( QmaEnums.CharaId.Yangyang, 106, "g06", "ヤンヤン", "Yangyang",    "yan", 	SoundPlayer.CharaId.yang      ),
		new CharaData( QmaEnums.CharaId.Riel,     107, "g07", "リエル",   "Riel",        "rie", 	SoundPlayer.CharaId.riel      ),
		new CharaData( QmaEnums.CharaId.Aiko,     108, "g08", "アイコ",   "Aiko",        "aik", 	SoundPlayer.CharaId.aiko      ),
		new CharaData( QmaEnums.CharaId.Media,    109, "g09", "メディア",   "Media",       "med", 	SoundPlayer.CharaId.media     ),
		new CharaData( QmaEnums.CharaId.Myu, 	  110, "g10", "ミュー",     "Myu",         "myu", 	SoundPlayer.CharaId.myu 	  ),
		new CharaData( QmaEnums.CharaId.Maya, 	  111, "g11", "マヤ",       "Maya",        "may", 	SoundPlayer.CharaId.maya 	  ),
	};
	/// <summary>
	/// Fallback row returned by every lookup that misses. It is a separate instance with the same
	/// values as the first table row, so comparing it by reference with Get(Leon) gives false.
	/// </summary>
	private static readonly CharaData charaInfoDummy = new CharaData( QmaEnums.CharaId.Leon,     0, "b00", "レオン",    "Leon",     "leo", 	SoundPlayer.CharaId.leon      );


	/// <summary>
	/// サーチ方法1
	/// </summary>
	public static CharaData Get( QmaEnums.CharaId id )
	{
		//テーブルに無ければ痕跡が残るように処理を落ちさせてない
		if( id < 0 || Enum.GetValues( typeof(QmaEnums.CharaId) ).Length <= (int)id ) return charaInfoDummy;

		// Indexing by the enum's integer value means row order must follow the enum's numeric
		// order: value 9 reads the tenth row, Ruquia. The guard above returns the fallback row for
		// negative values and for values at or past the enum's member count.
		return charaInfoTable[ (int)id ];
	}


	/// <summary>
	/// サーチ方法2
	///  SonarQube対応で、if文conditionにあるの`nullness check`の排除
	/// </summary>
	public static CharaData FindByGenderIdName( string genderIdName )
	{
		// Linear search that returns the first row whose gender ID equals the argument by ordinal
		// string comparison, so "g01" gives Shalon. FirstOrDefault yields null when nothing
		// matches, and the next line turns that into the fallback row.
		CharaData result = charaInfoTable.FirstOrDefault((value) =>{ return (value.genderIdName == genderIdName)? true : false; } );
		
		if( result == null ) return charaInfoDummy;
		return result;
	}


	/// <summary>
	/// サーチ方法3
	/// </summary>
	public static CharaData FindByNameJp( string name )
	{
		// Same first-match search on the Japanese name. A name absent from the table, or null,
		// yields the fallback row, since no stored name is null.
		CharaData result = charaInfoTable.FirstOrDefault((value) =>{ return (value.nameJp == name)? true : false; } );
		
		if( result == null ) return charaInfoDummy;
		return result;
	}
}
