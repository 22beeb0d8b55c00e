/// <summary>
/// Holds one special mission data object created at initialization; Parse passes each response to
/// that same object, and info returns it directly, not a copy.
/// </summary>
public class SpecialMissionUpdateCache : ResponseCacheBase<SpecialMissionUpdateCache>
{
	#region メンバー変数
	private QmaSpecialMissionDataInstanceData m_info;
	#endregion
	public QmaSpecialMissionDataInstanceData info { get { return m_info; } }

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		m_info = new QmaSpecialMissionDataInstanceData();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse( object _obj )
	{
		m_info.Parse( _obj );
	}
}
