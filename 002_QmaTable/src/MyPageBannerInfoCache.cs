/// <summary>
/// Holds one banner info object that Parse fills from each response. GetIndexByPathName scans that
/// object's Info entries in order and returns the position of the first one whose PathName equals
/// the given string, or -1 when none matches.
/// </summary>
public class MyPageBannerInfoCache : ResponseCacheBase<MyPageBannerInfoCache>
{
	#region メンバー変数
	private QmaMyPageBannerInfoInstanceData m_info;
	#endregion
	public QmaMyPageBannerInfoInstanceData Info { get { return m_info; } }

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		m_info = new QmaMyPageBannerInfoInstanceData();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse( object _obj )
	{
		m_info.Parse( _obj );
	}

	/// <summary>
	/// 指定のパス名から、配列番号を取得する
	/// </summary>
	public int GetIndexByPathName(string _path_name)
	{
		int ret = -1;
		for(int i = 0; i < m_info.Info.Count; i++)
		{
			if( _path_name == m_info.Info[i].PathName)
			{
				ret = i;
				break;
			}
		}

		return ret;
	}
}
