/*
 * Holds two server-driven flags read from the refresh section of a response. Both flags stay false
 * until a response sets them, and DownCallMypageApi lets other code clear the mypage flag.
 */
using System.Collections.Generic;

public class GameFlagsCache : ResponseCacheBase<GameFlagsCache> {
	#region プロパティ
	private bool callMypageApi = false;
	public bool CallMypageApi { get { return callMypageApi; } }

	private bool freeGachaAvailable = false;
	public bool FreeGachaAvailable { get { return freeGachaAvailable; } }
	#endregion

	/// <summary>　ゲーム用ソケットからのレスポンスでmypageが不要になったとき、フラグを下げる</summary>
	public void DownCallMypageApi() {
		callMypageApi = false;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize() {
		base.Initialize();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse( object _obj ) {
		Dictionary<string, object> dic = _obj as Dictionary<string, object>;
		if( dic == null ) return;
		// リフレッシュ
		if ( dic.ContainsKey( "refresh" ) ) {
			Dictionary<string, object> refreshDic = dic["refresh"] as Dictionary<string, object>;
			if ( refreshDic.ContainsKey("call_mypage_api")) {
				// The value is turned to text and parsed as an integer, so both 1 and "1" become
				// true and 0 becomes false; a missing key keeps the previous value.
				callMypageApi = int.Parse(refreshDic["call_mypage_api"] + "") != 0;
			}
			if ( refreshDic.ContainsKey("free_gacha_available")) {
				freeGachaAvailable = int.Parse(refreshDic["free_gacha_available"] + "") != 0;
			}
		}
    }
}
