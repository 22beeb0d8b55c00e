using UnityEngine;
using System.Text; // StringBuilder

using System.Text.RegularExpressions;
using System.Collections.Generic;

public static class StringUtil
{
	private const char FULLWIDTH_TILDE = '～';

	private class QMCRichTextReplaceTag
	{
		public string tag;
		public string replaceText;
	}

	private static QMCRichTextReplaceTag[] qmcRichTextReplaceTags = new QMCRichTextReplaceTag[]{
		new QMCRichTextReplaceTag() { tag = "<br>", replaceText = "\n" },
	};

	/// <summary>
	/// カスタムタグを展開する。
	/// </summary>
	/// <returns>The M rich text parse.</returns>
	/// <param name="src">Source.</param>
	public static string QMCRichTextParse(string src)
	{
		if(src == null){
			return string.Empty;
		}

		string dst = src;
		foreach(var tagParam in qmcRichTextReplaceTags){
			// Only all-lower and all-upper forms are replaced. A mixed form such as "<Br>" stays
			// in the text.
			dst = dst.Replace( tagParam.tag.ToLower(), tagParam.replaceText );
			dst = dst.Replace( tagParam.tag.ToUpper(), tagParam.replaceText );
		}
		return dst;
	}

	/// <summary>
	/// The time must be decimal digits. A value too large for int makes int.Parse throw.
	/// </summary>
	private static string WaitPatternStr = @"<wait=(?<time>\d{1,})>";

	/// <summary>
	/// 一時停止タグを除いた文字列と 除去後の位置ごとの待ち時間情報
	/// </summary>
	/// <param name="src">Source.</param>
	/// <param name="dst">Destination.</param>
	/// <param name="waitTagInfo">Wait tag info.</param>
	public static void QMCWaitTagCollectionAndRemove(string src, out string dst, out Dictionary<int, int> waitTagInfo)
	{
		waitTagInfo = new Dictionary<int, int>();
		MatchCollection matches = Regex.Matches(src, WaitPatternStr);
		int removeLength = 0;

		foreach( Match match in matches ){
			// 文字が除去された前提のインデックスを取りたい
			int index = match.Index - removeLength;
			int time = int.Parse( match.Groups["time"].Value );
			int prevTime;
			waitTagInfo[index] = waitTagInfo.TryGetValue( index, out prevTime ) ? prevTime + time : time;
			removeLength += match.Length;
		}

		dst = Regex.Replace(src, WaitPatternStr, string.Empty);
	}

	/// <summary>
	/// 欠片のステータス差分の表示用テキストを取得する
	/// </summary>
	/// <returns>The fragments status diff.</returns>
	/// <param name="_status">Status.</param>
	/// <param name="_from">Fragments data from.</param>
	/// <param name="_to">Fragments data to.</param>
	public static string GetFragmentsStatusDiffText(
		global::ResponseCacheUtil.Status _status,
		QmaFragmentsData _from,
		QmaFragmentsData _to
	)
	{
		// テキストフォーマットの取得
		string status_format_text = Master.StringAccessor.GetStatusFormat( _status );

		// 欠片のステータス取得
		uint status_from = 0;
		uint status_to = 0;

		if (_to != null) {
			status_to = global::ResponseCacheUtil.GetFragmentsStatus( _to.SerialId, _status );
		}

		// With no from item both values are equal, so the text is white.
		if (_from != null) {
			status_from = global::ResponseCacheUtil.GetFragmentsStatus( _from.SerialId, _status );
		} else {
			// 比較対象がない場合は差分なしにするため同値を入れる
			status_from = status_to;
		}

		return GetStatusRichText( status_format_text, status_from, status_to );
	}

	/// <summary>
	/// メインウェポンのステータス差分の表示用テキストを取得する
	/// </summary>
	/// <returns>The weapon status diff.</returns>
	/// <param name="_status">Status.</param>
	/// <param name="_defaultWeponCharaId">Default weapon chara id.</param>
	/// <param name="_from">Weapon data from.</param>
	/// <param name="_to">Weapon data to.</param>
	public static string GetWeaponStatusDiffText(
		global::ResponseCacheUtil.Status _status,
		QmaEnums.CharaId _defaultWeponCharaId,
		QmaWeaponInstanceData _from,
		QmaWeaponInstanceData _to
	)
	{
		// テキストフォーマットの取得
		string status_format_text = Master.StringAccessor.GetStatusFormat( _status );

		// 武器のステータス取得
		uint status_from = 0;
		uint status_to = 0;

		if (_to != null) {
			status_to = global::ResponseCacheUtil.GetWeaponStatus( _to.SerialId, _defaultWeponCharaId, _status );
		}

		if (_from != null) {
			status_from = global::ResponseCacheUtil.GetWeaponStatus( _from.SerialId, _defaultWeponCharaId, _status );
		} else {
			status_from = status_to;
		}

		return GetStatusRichText( status_format_text, status_from, status_to );
	}

	/// <summary>
	/// ステータスの増減から色を取得する
	/// </summary>
	/// <returns>The status color.</returns>
	/// <param name="_statusFrom">Status from.</param>
	/// <param name="_statusTo">Status to.</param>
	private static string GetStatusColor( uint _statusFrom, uint _statusTo )
	{
		// 差分の取得
		Color color = Color.white;
		// Equal values stay white.
		if (_statusFrom < _statusTo) {
			// プラス
			color = ColorDefine.Get("StatusPlus");
		} else if (_statusFrom > _statusTo) {
			color = ColorDefine.Get("StatusMinus");
		}

		// RGBA gives eight hex digits, prefixed with "#" for a color tag.
		return "#" + ColorUtility.ToHtmlStringRGBA( color );
	}

	/// <summary>
	/// リッチタグ付きのステータス表示用テキストを作成する
	/// </summary>
	/// <returns>The fragments status diff.</returns>
	/// <param name="_statusTextFormat">Status text format.</param>
	/// <param name="_statusFrom">From.</param>
	/// <param name="_statusTo">To.</param>
	public static string GetStatusRichText( string _statusTextFormat, uint _statusFrom, uint _statusTo )
	{
		string status_text = string.Empty;

		// ステータスの差分を取得
		if (_statusFrom == 0 && _statusTo == 0) {
			// Both zero shows "----" with no color tag.
			return string.Format( _statusTextFormat, "----" );
		} else {

			// 差分から色を取得
			string color = GetStatusColor( _statusFrom, _statusTo );

			// ステータスで整形
			status_text = string.Format( _statusTextFormat, _statusTo );

			// リッチテキストで整形
			return string.Format( "<color={0}>{1}</color>", color, status_text );
		}
	}

	/// <summary>
	/// 文字列を検証し、表示できない文字を取り除く
	/// </summary>
	/// <param name="_str"></param>
	/// <returns></returns>
	public static string ValidateString( string _str )
	{
		// _str must not be null. Characters missing from the font table are dropped.
		string ret = string.Empty;
		var len = _str.Length;
		for ( var i = 0 ; i < len ; ++i ) {
			var c = _str[ i ];
			var idx = findFontIndex_( c );
			if ( idx < 0 ) {
				// 抜かれた文字
				continue;
			}

			ret += c;
		}
		return ret;
	}

	//
	// 2分探索で文字を探す
	//
	private static int findFontIndex_( char key )
	{
		// Requires uiFontHeiSeiGothic sorted in ascending order. Returns -1 if the char is absent.
		int min = 0;
		int max = UIFont.uiFontHeiSeiGothic.Length - 1;

		while ( max >= min ) {
			int mid = ( min + max ) / 2;

			if ( UIFont.uiFontHeiSeiGothic[ mid ] < key ) {
				min = mid + 1;
			} else if ( UIFont.uiFontHeiSeiGothic[ mid ] > key ) {
				max = mid - 1;
			} else {
				return mid;
			}
		}
		return -1;
	}
    /// <summary>
    /// 全角半角で文字を判別する。全角ならTrue
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public static bool IsChar2Byte(char c)
    {
        bool bRet;
        // Codes 0 to 128 and the two listed ranges count as narrow. Every other char is wide.
        if (c >= 0 && c < 129 || // 半角英数字
            c >= 63728 && c < 63732 || // ダメ文字-開始 ～ ダメ文字-終了
            c >= 65377 && c < 65440) // 半角カナ
            bRet = true;
        else
            bRet = false;

        // 判定反転
        return !bRet;
    }

    /// <summary>
    /// 概算文字数を取得
    /// </summary>
    /// <returns>The count.</returns> 
    /// <param name="self">Self.</param>
    public static int GetByteCount(this string self)
    {
        // Wide chars count 2 and narrow chars count 1. Example: "aあ" gives 3.
        int count = 0;
        for (int i = 0; i < self.Length; i++)
        {
            if (IsChar2Byte(self[i]))
            {
                count++;
            }
            count++;
        }
        return count;
    }
}
