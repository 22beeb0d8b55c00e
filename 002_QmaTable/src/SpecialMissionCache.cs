/*
 * Holds the special mission entries from a response list. Each list response replaces the cached
 * entries entirely, and the List property hands out a new list with the same entries.
 */
using System.Collections;
using System.Collections.Generic;

public class SpecialMissionCache : ResponseCacheBase<SpecialMissionCache> {
	#region メンバー変数
	private List<QmaSpecialMissionData> list;
	#endregion

	public List<QmaSpecialMissionData> List { get {return new List<QmaSpecialMissionData>(list); } }

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize() {
		base.Initialize();
		list = new List<QmaSpecialMissionData>();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse( object _obj ) {
		IList dic = _obj as IList;
		// A response that is not a list returns early and keeps the previous entries.
		if( dic == null ) return;
		// リフレッシュ
		{
			list.Clear();
			for ( int i = 0; i < dic.Count; i++ ) {
				QmaSpecialMissionData p = new QmaSpecialMissionData();
				p.Parse( dic[i] );
				list.Add( p );
			}
		}
    }
}
