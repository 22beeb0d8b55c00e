/*
 * Keeps one badge count from a server response: Parse reads the "badge_num" entry of a
 * string-keyed dictionary and leaves the previous count untouched when the input is another type
 * or lacks that key.
 */
using System.Collections.Generic;

/// <summary>
/// 実績バッジデータ
/// </summary>
public class AchievementBadgeCache : ResponseCacheBase<AchievementBadgeCache>
{
	int m_badgeNum;

	public int BadgeNum
	{
		get { return this.m_badgeNum; }
	}


	public AchievementBadgeCache()
	{
	}




	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
	}


	/// <summary>
	/// _objの情報をキャッシュに登録する
	/// </summary>
	/// <param name="_obj"></param>
	public override void Parse( object _obj )
	{
		Dictionary<string, object> data = _obj as Dictionary<string, object>;
		if (data == null) 
		{
			return;
		}
		if( data.ContainsKey( "badge_num" ) )
		{
			this.m_badgeNum = int.Parse(data ["badge_num"] + string.Empty);
		}
	}
}
