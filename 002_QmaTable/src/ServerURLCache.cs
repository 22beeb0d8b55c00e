/*
 * Stores the server endpoint strings from a response in one inner object. The cache's Parse passes
 * the response to ServerURLInstanceData.Parse, which copies each known key into its field, and Get
 * returns that same object for callers to read. Fields start as empty strings and keep their last
 * value when a later response omits the key.
 */
using System.Collections.Generic;

public class ServerURLCache : ResponseCacheBase<ServerURLCache>
{
	private ServerURLInstanceData serverURLInstance;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		serverURLInstance = new ServerURLInstanceData();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse( object _obj )
	{
		serverURLInstance.Parse( _obj );
	}

	/// <summary>
	/// データを取得する
	/// </summary>
	public ServerURLInstanceData Get()
	{
		return serverURLInstance;
	}

	/// <summary>
	/// サーバーURL内部クラス
	/// </summary>
	public class ServerURLInstanceData
	{
		/// <summary>
		/// Each field begins as an empty string, so a property read before any Parse returns empty
		/// text, not null.
		/// </summary>
		private string m_Env = string.Empty;
		public string env { get { return m_Env; } }

		private string m_Api = string.Empty;
		public string api { get { return m_Api; } }

		private string m_Socket = string.Empty;
		public string socket { get { return m_Socket; } }

		private string m_Asset = string.Empty;
		public string asset { get { return m_Asset; } }

		private string m_Webview = string.Empty;
		public string webview { get { return m_Webview; } }

		private string m_NewsList = string.Empty;
		public string NewsList { get { return m_NewsList; } }

		private string m_NewsPickup = string.Empty;
		public string NewsPickup { get { return m_NewsPickup; } }

		private string m_NoticeList = string.Empty;
		public string NoticeList { get { return m_NoticeList; } }

		private string m_Img = string.Empty;
		public string ImgPath { get { return m_Img; } }

		/// <summary>
		/// レスポンスをパースする
		/// </summary>
		/// <param name="_obj">パーサー</param>
		public void Parse( object _obj )
		{
			// The response is read as a string-keyed dictionary, and only the keys checked below
			// are looked at.
			Dictionary<string, object> dic = _obj as Dictionary<string, object>;
			if( dic.ContainsKey("env") )
			{
				// The as cast yields null when the value is present but not a string, so the
				// earlier text is replaced with null.
				m_Env = dic["env"] as string;
			}

			if( dic.ContainsKey("api") )
			{
				m_Api = dic["api"] as string;
			}

			if( dic.ContainsKey("socket") )
			{
				m_Socket = dic["socket"] as string;
			}

			if( dic.ContainsKey("asset") )
			{
				m_Asset = dic["asset"] as string;
			}

			if( dic.ContainsKey("webview") )
			{
				m_Webview = dic["webview"] as string;
			}

			if( dic.ContainsKey("img") )
			{
				// The img key fills the field exposed as ImgPath.
				m_Img = dic["img"] as string;
			}

			if( dic.ContainsKey("news_list") )
			{
				m_NewsList = dic["news_list"] as string;
			}

			if( dic.ContainsKey("news_pickup") )
			{
				m_NewsPickup = dic["news_pickup"] as string;
			}

			if( dic.ContainsKey("notice_list") )
			{
				m_NoticeList = dic["notice_list"] as string;
			}
		}
	}
}
