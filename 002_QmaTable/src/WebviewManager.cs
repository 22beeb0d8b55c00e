/*
 * Keeps the current WebviewWindow in the window field and opens it in one of three forms: a URL
 * dialog, a full-screen notice list, or a pickup dialog shown before the notices. Public open and
 * close calls go through the checkWindow coroutine, which destroys the existing window one frame
 * later and then runs the next step, so the old window is gone before the new one is built. Close
 * buttons and the device back key share one path, because closeWebviewWindow fires the Close
 * button's click. Each window kind registers a back-key entry that its close handler unregisters.
 * Whether the pickup appears depends on a "url;ticks" string kept in QmaSettingFile.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// WebView表示処理
/// </summary>
public class WebviewManager : SingletonBehaviour<WebviewManager>
{
	/// <summary>
	/// WebView表示タイプ
	/// </summary>
	public enum WindowType
	{
		Dialog,			// ポップアップ
		FullScreen,		// 全画面
	}

	//--------------------------
	// 定数
	//--------------------------
	private const string BACK_KEY_MANAGER_PICKUP = "WebviewManager_Pickup";
	/// <summary>
	/// Back-key entry for the plain URL window and the notice list. The pickup dialog uses its own
	/// key, so closing it can remove only that entry while the list that follows registers this
	/// one.
	/// </summary>
	private const string BACK_KEY_MANAGER_WEBVIEW = "WebviewManager";

	/// <summary>
	/// Settings key whose value is the pickup URL and a DateTime tick count joined by ';'.
	/// getSettingData builds it and canOpenPickup reads it.
	/// </summary>
	private const string PICKUP_SAVE_KEY = "notice_pickup_key";	// セーブキー
	//-------------------------

	[SerializeField]
	private WebviewWindow dialogWindowPrefab;	// ポップアッププレハブ

	[SerializeField]
	private WebviewWindow fullScreenPrefab;		// 全画面プレハブ

	[SerializeField]
	private Camera viewCamera;					// WebView表示用カメラ

	/// <summary>
	/// The current window, or null. checkWindow destroys it and sets it back to null before each
	/// new window is created.
	/// </summary>
	private WebviewWindow window;				// WebView表示クラス


	protected override void initialize()
	{
		base.initialize();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// お知らせを開く
	/// </summary>
	public void OpenNotice()
	{
		this.OpenNotice(null);
	}

	/// <summary>
	/// お知らせを開く
	/// </summary>
	/// <param name="_close"></param>
	public void OpenNotice(UnityAction _close)
	{
		//------------------------------
		// ウィンドウチェック、生成
		//------------------------------
		StartCoroutine(this.checkWindow(() =>
		{
			this.openNotice(_close);
		}));
	}

	/// <summary>
	/// お知らせを開く
	/// </summary>
	/// <param name="_close"></param>
	private void openNotice(UnityAction _close)
	{
		// The pickup comes first when it is due, and its close handler saves the toggle choice and
		// then opens the notice list. When it is not due, the list opens directly.
		bool isOpenPickup = this.canOpenPickup();
		if (isOpenPickup)
		{
			this.window = this.createPickupWindow();

			// 閉じるボタンにコールバックを設定
			this.window.Close.onClick.AddListener(() => { this.closePickup(_close); });
			this.window.CloseCorner.onClick.AddListener(() => { this.closePickup(_close); });

			// 端末側の戻るボタンにコールバックを登録
			SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY_MANAGER_PICKUP, closeWebviewWindow);
		}
		else
		{
			// window is already null here because openNotice runs after checkWindow, so this
			// checkWindow call invokes its callback at once without waiting a frame.
			StartCoroutine(this.checkWindow(() =>
			{
				this.openNoticeList(_close);
			}));
		}
	}

	public void OpenPickup()
	{
		this.OpenPickup(null);
	}

	/// <summary>
	/// おすすめ情報を開く
	/// </summary>
	/// <param name="_close"></param>
	public void OpenPickup(UnityAction _close)
	{
		//------------------------------
		// ウィンドウチェック、生成
		//------------------------------
		StartCoroutine(this.checkWindow(() =>
		{
			this.openPickup(_close);
		}));
	}

	/// <summary>
	/// おすすめ情報を開く
	/// </summary>
	/// <param name="_close"></param>
	private void openPickup(UnityAction _close)
	{
		bool isOpenPickup = this.canOpenPickup();
		if (isOpenPickup)
		{
			this.window = this.createPickupWindow();

			// 閉じるボタンにコールバックを設定
			this.window.Close.onClick.AddListener(() => { this.closePickupOnly(_close); });
			this.window.CloseCorner.onClick.AddListener(() => { this.closePickupOnly(_close); });

			// 端末側の戻るボタンにコールバックを登録
			SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY_MANAGER_PICKUP, closeWebviewWindow);
		}
		else
		{
			// When the pickup is not due, the caller's close callback still runs so the caller can
			// carry on. It is skipped when it has no target, or when the target compares equal to
			// null, as a destroyed Unity object does.
			if (null != _close && null != _close.Target && !_close.Target.Equals(null))
			{
				_close.Invoke();
			}
		}
	}

	/// <summary>
	/// チュートリアルを開く
	/// </summary>
	/// <param name="_uri"></param>
	/// <param name="_windowTitle"></param>
	public void OpenTutorial(string _uri, string _windowTitle)
	{
		this.OpenTutorial(_uri, _windowTitle, null);
	}

	/// <summary>
	/// チュートリアルを開く
	/// </summary>
	/// <param name="_uri"></param>
	/// <param name="_windowTitle"></param>
	/// <param name="_close"></param>
	public void OpenTutorial(string _uri, string _windowTitle, UnityAction _close)
	{
		//------------------------------
		// ウィンドウ生成
		//------------------------------
		this.Open(_uri, _windowTitle, _close);
	}

	/// <summary>
	/// 指定のURLを開く
	/// </summary>
	/// <param name="_uri"></param>
	/// <param name="_windowTitle"></param>
	public void Open(string _uri, string _windowTitle)
	{
		this.Open(_uri, _windowTitle, null);
	}

	/// <summary>
	/// 指定のURLを開く
	/// </summary>
	/// <param name="_uri"></param>
	/// <param name="_windowTitle"></param>
	/// <param name="_close"></param>
	public void Open(string _uri, string _windowTitle, UnityAction _close)
	{
		// Windows opened without a type default to the dialog prefab.
		this.Open(_uri, _windowTitle, WindowType.Dialog, _close);
	}

	/// <summary>
	/// 指定のURLを開く
	/// </summary>
	/// <param name="_uri"></param>
	/// <param name="_windowTitle"></param>
	/// <param name="_windowType"></param>
	/// <param name="_close"></param>
	public void Open(string _uri, string _windowTitle, WindowType _windowType, UnityAction _close)
	{
		//------------------------------
		// ウィンドウチェック、生成
		//------------------------------
		StartCoroutine(this.checkWindow(() =>
		{
			this.open(_uri, _windowTitle, _windowType, _close, null);
		}));
	}

	public void Open(string _uri, string _windowTitle, WindowType _windowType, UnityAction _close, UnityAction<string> _loadedCallback)
	{
		//------------------------------
		// ウィンドウチェック、生成
		//------------------------------
		StartCoroutine(this.checkWindow(() =>
		{
			this.open(_uri, _windowTitle, _windowType, _close, _loadedCallback);
		}));
	}

	/// <summary>
	/// 指定のURLを開く
	/// </summary>
	/// <param name="_uri"></param>
	/// <param name="_windowTitle"></param>
	/// <param name="_windowType"></param>
	/// <param name="_close"></param>
	private void open(string _uri, string _windowTitle, WindowType _windowType, UnityAction _close, UnityAction<string> _loadedCallback)
	{
		string animatorTrg = null;
		// Only the full-screen prefab has an opening animation. The dialog therefore passes a null
		// trigger, and WebviewWindow.Open then leaves the Animator alone.
		if (_windowType == WindowType.FullScreen)
		{
			animatorTrg = "in"; // アニメが付いているのは全画面のみ
		}

		// ウィンドウを読み込む
		this.window = this.loadWindow(_windowType);

		// 画面に表示するタイトルを設定する
		this.window.Title = _windowTitle;

		// ウィンドウの初期化処理
		this.window.Initialize(this.viewCamera);
		// _loadedCallback may be null, in which case WebviewWindow.onLoaded skips it.
		this.window.SetLoadedCallback(_loadedCallback);

		// タブ切り替え、閉じるを非表示にする
		this.window.SetActiveTab = false;
		this.window.SetActiveCheck = false;

		// 閉じるボタンにコールバックを設定
		this.window.Close.onClick.AddListener(() => { this.CloseWindow(_close); });
		this.window.CloseCorner.onClick.AddListener(() => { this.CloseWindow(_close); });

		// 端末側の戻るボタンにコールバックを登録
		SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY_MANAGER_WEBVIEW, closeWebviewWindow);

		// URLを開く
		this.window.Open(_uri, animatorTrg);
	}

	/// <summary>
	/// お知らせを開く
	/// </summary>
	/// <param name="_close"></param>
	private void openNoticeList(UnityAction _close)
	{
		this.window = this.cerateNoticeList();

		// 閉じるボタンにコールバックを設定
		this.window.Close.onClick.AddListener(() => { this.CloseWindow(_close); } );
		this.window.CloseCorner.onClick.AddListener(() => { this.CloseWindow(_close); });

		// The tab buttons reload the same window with another URL instead of creating a new one.
		// this.window is read when the click happens, not when the listener is added.
		this.window.Info.onClick.AddListener(() => {
			this.window.Open(this.getNoticeListUrl());
		});
		this.window.Bug.onClick.AddListener(() => {
			this.window.Open(this.getBugListUrl());
		});

		// 端末側の戻るボタンにコールバックを登録
		SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY_MANAGER_WEBVIEW, closeWebviewWindow);
	}

	/// <summary>
	/// お知らせをポップアップで開く
	/// </summary>
	/// <returns></returns>
	private WebviewWindow createPickupWindow()
	{
		var window = this.loadWindow(WindowType.Dialog);
		window.Initialize(this.viewCamera);
		window.Title = "オススメ情報";
		window.SetActiveTab = false;
		// The corner close is hidden. The Check toggle stays visible because closePickup and
		// closePickupOnly read it to decide how long the pickup stays suppressed.
		window.SetActiveCloseCorner = false;
		window.Open(this.getPickupUrl());
		return window;
	}

	/// <summary>
	/// お知らせ(全画面)
	/// </summary>
	/// <returns></returns>
	private WebviewWindow cerateNoticeList()
	{
		var animatorTrg = "in";

		var window = this.loadWindow(WindowType.FullScreen);
		window.Initialize(this.viewCamera);
		window.Title = "お知らせ";
		window.SetActiveCheck = false;
		window.SetActiveTab = true;
		window.SetActiveCloseCorner = false;
		window.Open(this.getNoticeListUrl(), animatorTrg);
		return window;
	}

	/// <summary>
	/// WebViewウィンドウを生成
	/// </summary>
	/// <param name="_windowType"></param>
	/// <returns></returns>
	private WebviewWindow loadWindow(WindowType _windowType)
	{
		WebviewWindow window = null;
		// The window is instantiated as a child of the manager. A WindowType not listed here
		// returns null.
		switch (_windowType)
		{
			case WindowType.Dialog:
				window = Instantiate(this.dialogWindowPrefab, this.transform);
				break;
			case WindowType.FullScreen:
				window = Instantiate(this.fullScreenPrefab, this.transform);
				break;
		}
		return window;
	}

	/// <summary>
	/// ピックアップを開くことができるか
	/// </summary>
	/// <returns></returns>
	private bool canOpenPickup()
	{
		var url = this.getPickupUrl();
		if (url.Length <= 0) return false; // URLが無ければだめ

		// URLと次の次の週の予定日のシリアライズ値を読み込む
		var data = QmaSettingFile.GetInstance().GetSaveData(PICKUP_SAVE_KEY);
		// The saved value is expected to look like "A;T". Example: if the current pickup URL is
		// "B", the pickup shows. If the URL is "A" and the server time is later than T, it also
		// shows. If the URL is "A" and the time is not later than T, it stays hidden.
		if (null == data) return true; // データが無ければOK

		// データから次の週の予定日とURLを取得する
		var splitedData = ((string)data).Split(';');
		var url_ = splitedData[0];
		var separationDate = new System.DateTime(long.Parse(splitedData[1]));

		// URLが同一ではなければOK
		if (url_ != url) return true;

		// 次の次の週を過ぎているか
		var time = ServerTime.GetDateTime;
		if (separationDate < time)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// ピックアップを閉じる
	/// </summary>
	/// <param name="_close"></param>
	private void closePickup(UnityAction _close)
	{
		if (null == this.window) return;

		var url = this.getPickupUrl();
		// The toggle state decides the stored date. Checked stores a far-future date and unchecked
		// stores Utils.NextSeparationDate(); see getSettingData.
		var check = this.window.Check.isOn;
		QmaSettingFile.GetInstance().SetSaveData(PICKUP_SAVE_KEY, this.getSettingData(url, check));
		QmaSettingFile.GetInstance().Save();

		// バックキー登録解除
		SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY_MANAGER_PICKUP);

		// Unlike closePickupOnly, this path continues to the notice list. checkWindow destroys the
		// pickup window one frame later and then builds the list.
		StartCoroutine(this.checkWindow(() =>
		{
			this.openNoticeList(_close);
		}));
	}

	/// <summary>
	/// ピックアップを閉じるだけ
	/// </summary>
	/// <param name="_close"></param>
	private void closePickupOnly(UnityAction _close)
	{
		if (null == this.window) return;

		var url = this.getPickupUrl();
		var check = this.window.Check.isOn;
		QmaSettingFile.GetInstance().SetSaveData(PICKUP_SAVE_KEY, this.getSettingData(url, check));
		QmaSettingFile.GetInstance().Save();

		// バックキー登録解除
		SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY_MANAGER_PICKUP);

		// WebViewウィンドウを閉じる
		this.CloseWindow(_close);
	}

	/// <summary>
	/// WebViewウィンドウを閉じる
	/// </summary>
	/// <param name="_close"></param>
	public void CloseWindow(UnityAction _close = null)
	{
		// The sound, _close and the back-key removal all run after the window is destroyed, or at
		// once when no window exists.
		StartCoroutine(this.checkWindow(() =>
		{
			// 遷移音再生
			SoundPlayer.PlaySe("SD_TEACHER2");

			if (null != _close && null != _close.Target && !_close.Target.Equals(null))
			{
				_close.Invoke();
			}

			// バックキー登録解除
			SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY_MANAGER_WEBVIEW);
		}));
	}

	/// <summary>
	/// お知らせピックアップのURLを取得する
	/// </summary>
	/// <returns></returns>
	private string getPickupUrl()
	{
		var url = ResponseCacheBase<ServerURLCache>.Instance.Get().NewsPickup;
		return url;
	}

	/// <summary>
	/// お知らせのリストURLを取得する
	/// </summary>
	/// <returns></returns>
	private string getNoticeListUrl()
	{
		var url = ResponseCacheBase<ServerURLCache>.Instance.Get().NewsList;
		return url;
	}

	/// <summary>
	/// 運営のリストURLを取得する
	/// </summary>
	/// <returns></returns>
	private string getBugListUrl()
	{
		var url = ResponseCacheBase<ServerURLCache>.Instance.Get().NoticeList;
		return url;
	}

	/// <summary>
	/// 保存するためのデータ文字列を取得する
	/// </summary>
	/// <param name="_url"></param>
	/// <param name="_check"></param>
	/// <returns></returns>
	private string getSettingData(string _url, bool _check)
	{
		var data = _url;
		// Either branch below replaces this starting value. Example: URL "U" with the toggle
		// unchecked gives "U;" followed by the ticks of Utils.NextSeparationDate().
		var separationDate = ServerTime.GetDateTime;
		if (_check)
		{
			separationDate = new System.DateTime(3000, 1, 1);
		}
		else
		{
			separationDate = Utils.NextSeparationDate();
		}
		// Ticks is the DateTime tick count, which canOpenPickup turns back into a DateTime through
		// new DateTime(long).
		data += ";" + separationDate.Ticks;
		return data;
	}

	/// <summary>
	/// Clears the current window and then runs _end. With no window, _end runs in the same frame
	/// StartCoroutine is called. Otherwise the coroutine waits one frame, destroys the window's
	/// GameObject, nulls the field and then runs _end. _end is skipped when it has no target or
	/// when the target compares equal to null.
	/// </summary>
	private IEnumerator checkWindow(UnityAction _end)
	{
		//------------------------------
		// ウィンドウを閉じる
		//------------------------------
		if (null == this.window)
		{
			if (null != _end && null != _end.Target && !_end.Target.Equals(null))
			{
				_end.Invoke();
			}
			yield break;
		}

		yield return null;

		Object.DestroyObject(this.window.gameObject);
		this.window = null;

		if (null != _end && null != _end.Target && !_end.Target.Equals(null))
		{
			_end.Invoke();
		}
	}

	/// <summary>
	/// WebViewウィンドウを閉じる
	/// </summary>
	void closeWebviewWindow()
	{
		// Back-key handler. It invokes the Close button's click so the back key follows whichever
		// close listener the window was given, pickup or plain.
		this.window.Close.onClick.Invoke();
	}
}
