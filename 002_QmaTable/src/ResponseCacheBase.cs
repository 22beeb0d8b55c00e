/// <summary>
/// One lazily created shared instance per concrete T; T must derive from this class and have a
/// parameterless constructor.
/// </summary>
public class ResponseCacheBase<T> where T : ResponseCacheBase<T>, new()
{
	private static T instance;

	/// <summary>
	/// インスタンスを取得
	/// </summary>
	public static T Instance
	{
		get { return init(); }
	}

	/// <summary>
	/// クリーン
	/// </summary>
	public static void Clean()
	{
		// The next Instance access builds a new instance and runs Initialize again.
		instance = null;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private static T init()
	{
		// Not locked, so first access from two threads at once may create two instances.
		if( instance == null )
		{
			instance = new T();
			instance.Initialize();
		}
		return instance;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected virtual void Initialize()
	{}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public virtual void Parse( object _obj )
	{}
}
