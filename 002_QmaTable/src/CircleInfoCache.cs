/// <summary>
/// サークル情報キャッシュ
/// </summary>
public class CircleInfoCache : ResponseCacheBase<CircleInfoCache>
{
	QmaCircleInfoInstanceData m_info;

	public QmaCircleInfoInstanceData info
	{
		get {return this.m_info;}
	}


	public CircleInfoCache()
	{
	}




	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		this.m_info = new QmaCircleInfoInstanceData();
	}


	/// <summary>
	/// _objの情報をキャッシュに登録する
	/// </summary>
	/// <param name="_obj"></param>
	public override void Parse(object _obj)
	{
		// The whole response object goes to the info instance; there are no refresh or update
		// sections here.
		this.m_info.Parse(_obj);
	}
}
