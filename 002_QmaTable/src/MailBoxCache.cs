/// <summary>
/// Holds one mail box object created at initialization; Parse passes each response to that same
/// object, and info returns it directly, not a copy.
/// </summary>
public class MailBoxCache : ResponseCacheBase<MailBoxCache>
{
	#region メンバー変数
	private QmaMailBoxInstanceData m_info;
	#endregion
	public QmaMailBoxInstanceData info { get { return m_info; } }

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		m_info = new QmaMailBoxInstanceData();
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
