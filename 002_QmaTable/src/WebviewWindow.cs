/*
 * Wraps one WebViewObject inside a prefab that has a title, tab buttons, close buttons and a check
 * toggle. WebviewManager instantiates it, calls Initialize with the camera, sets the title and
 * visibility switches, adds close listeners and then calls Open with a URL. Initialize has to come
 * first, because Open loads nothing while the web view is null. Update turns the viewArea
 * rectangle into margins for the native view every frame, and the view is made visible only when a
 * page finishes loading.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Assertions;
using TMPro;
using GameObjectExtensions;

/// <summary>
/// WebView表示クラス
/// </summary>
public class WebviewWindow : MonoBehaviour
{
	//----------------
	// カメラ
	//----------------
	Camera camera;

	// Webビュー表示元はこのクラスが持つ
	WebViewObject view;

	//---------------------
	// 位置決め用
	//---------------------
	[SerializeField, ObjNullChecker.NotNull, Header("GameObjects")]
	private RectTransform viewArea;

	// タブエリア不要な場合非表示にする
	[SerializeField, ObjNullChecker.NotNull]
	private GameObject tabRoot;

	[SerializeField]
	private TextMeshProUGUI title;				// タイトル

	//---------------------
	// アニメーション
	//---------------------
	[SerializeField, ObjNullChecker.NotNull]
	private Animator animator;					// Animator


	//---------------------
	// 画面遷移用ボタン
	//---------------------
	[SerializeField, ObjNullChecker.NotNull, Header("Buttons")]
	private Button info;						// お知らせボタン

	[SerializeField, ObjNullChecker.NotNull]
	private Button bug;							// 運営事務局ボタン

	[SerializeField, ObjNullChecker.NotNull]
	private Button close;						// 閉じるボタン

	[SerializeField, ObjNullChecker.NotNull]
	private Button closeCorner;					// 閉じる(隅)ボタン

	[SerializeField, ObjNullChecker.NotNull]
	private Toggle check;

	//-------------------------
	// 読み込み完了コールバック
	//-------------------------
	private UnityAction<string> loadedCallback;

	/// <summary>
	/// タブを表示するかどうか
	/// </summary>
	public bool SetActiveTab
	{
		set
		{
			this.tabRoot.SetActive(value);
		}
	}

	/// <summary>
	/// 表示するタイトル
	/// </summary>
	public string Title
	{
		set
		{
			if (null != this.title)
			{
				this.title.text = value;
			}
		}
	}

	/// <summary>
	/// ボタン取得
	/// </summary>
	public Button Info
	{
		get
		{
			return this.info;
		}
	}

	/// <summary>
	/// ボタン取得
	/// </summary>
	public Button Bug
	{
		get
		{
			return this.bug;
		}
	}

	/// <summary>
	/// ボタン取得
	/// </summary>
	public Button Close
	{
		get
		{
			return this.close;
		}
	}

	/// <summary>
	/// ボタン取得
	/// </summary>
	public Button CloseCorner
	{
		get
		{
			return this.closeCorner;
		}
	}

	/// <summary>
	/// ボタン表示切替
	/// </summary>
	public bool SetActiveCloseCorner
	{
		set
		{
			// Toggles the button's parent object, so anything else under that parent is shown or
			// hidden with it.
			this.closeCorner.transform.parent.gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// トグル取得
	/// </summary>
	public Toggle Check
	{
		get
		{
			return this.check;
		}
	}

	/// <summary>
	/// トグル表示切替
	/// </summary>
	public bool SetActiveCheck
	{
		set
		{
			this.check.transform.parent.gameObject.SetActive(value);
		}
	}

	void Awake()
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="_camera"></param>
	public void Initialize(Camera _camera)
	{
		this.camera = _camera;

		// Each call adds another WebViewObject component, so Initialize is meant to run once per
		// window instance.
		this.view = this.gameObject.AddComponent<WebViewObject>();
		// The three lambdas route messages, errors and page-loaded events to this class's
		// handlers. Of these, only onLoaded does any work.
		this.view.Init((msg) =>
	    {
			this.callback(msg);
		}, false, string.Empty, (msg) =>
	    {
			this.callbackError(msg);
		}, (msg) =>
	    {
			this.onLoaded(msg);
	    }, true);

		// Tab clicks only move the cursor marker. The page change comes from WebviewManager's own
		// listeners on the same buttons.
		this.info.onClick.AddListener(() =>
		{
			this.activeCursol(true);
		});
		this.bug.onClick.AddListener(() =>
		{
			this.activeCursol(false);
		});
	}

	public void SetLoadedCallback(UnityAction<string> _callback)
	{
		this.loadedCallback = _callback;
	}

	/// <summary>
	/// 開く
	/// </summary>
	/// <param name="_uri"></param>
	/// <param name="_animatorTrg"></param>
	public void Open(string _uri, string _animatorTrg = null)
	{
		// The animation trigger fires even when the web view is missing, so the opening animation
		// still plays.
		if (null != _animatorTrg)
		{
			// WebViewウィンドウを開くアニメーション実行
			this.animator.SetTrigger(_animatorTrg);
		}

		if (null == this.view)
		{
			return;
		}

		this.view.LoadURL(_uri);
	}

	/// <summary>
	/// Webビューからメッセージを受け取ったときのコールバック
	/// </summary>
	/// <param name="_message"></param>
	void callback(string _message)
	{
	}

	/// <summary>
	/// Webビューにエラーがあったときのコールバック
	/// </summary>
	/// <param name="_message"></param>
	private void callbackError(string _message)
	{
	}

	/// <summary>
	/// WebViewのページ読み込み完了時のコールバック
	/// 呼ばれ方によっては２回呼ばれことがあるので注意
	/// </summary>
	/// <param name="_message"></param>
	private void onLoaded(string _message)
	{
		if (null == this.view)
		{
			return;
		}

		// 見えるようにする
		this.view.SetVisibility(true);

		// 読み込み完了コールバック同期化
		if (null != this.loadedCallback && null != this.loadedCallback.Target && !this.loadedCallback.Target.Equals(null))
		{
			this.loadedCallback.Invoke(_message);
		}
	}

	/// <summary>
	/// カーソルの切り替え
	/// </summary>
	private void activeCursol(bool _isInfo)
	{
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

		// Both cursors are hidden first. Then only the child named "Cursol" under the chosen tab
		// is shown again.
		this.info.gameObject.FindChild("Cursol").SetActive(false);
		this.bug.gameObject.FindChild("Cursol").SetActive(false);
		if (_isInfo)
		{
			this.info.gameObject.FindChild("Cursol").SetActive(true);
		}
		else
		{
			this.bug.gameObject.FindChild("Cursol").SetActive(true);
		}
	}

	/// <summary>
	/// Webビューのサイズを変更
	/// </summary>
	/// <param name="_rectTransform"></param>
	private void updateMargins(RectTransform _rectTransform)
	{
		// Maps the viewArea corners to margins for the native web view. corners[1] and corners[3]
		// from GetWorldCorners are converted to camera viewport fractions and then to fractions of
		// the full screen.
		var info = AspectRatioKeeperManager.GetInfo();
		var corners = new Vector3[ 4 ];
		_rectTransform.GetWorldCorners(corners);
		Vector3 bottomleft = corners[ 1 ];
		Vector3 topright = corners[ 3 ];

		// ビューポート座標系に変換する
		Vector3 bottomleftvp3 = this.camera.WorldToViewportPoint(bottomleft);
		Vector3 toprightvp3 = this.camera.WorldToViewportPoint(topright);
		var bottomleftvp = new Vector2(bottomleftvp3.x, bottomleftvp3.y);
		var toprightvp = new Vector2(toprightvp3.x, toprightvp3.y);

		// リソース(コード中単位 U) への変換
		bottomleftvp.x = (info.screenX + info.screenW * bottomleftvp.x) / Screen.width;
		bottomleftvp.y = (info.screenY + info.screenH * bottomleftvp.y) / Screen.height;
		toprightvp.x = (info.screenX + info.screenW * toprightvp.x) / Screen.width;
		toprightvp.y = (info.screenY + info.screenH * toprightvp.y) / Screen.height;

		var orgInfo = ResoUtil.GetOrgInfo();
		// The fractions are scaled to ResoUtil's original size. l is x*w, r is w-x*w, b is h-y*h
		// and t is y*h. Example: w 800 and x 0.25 give l = 200.
		var l = (int)(bottomleftvp.x * orgInfo.w);
		var b = (int)(orgInfo.h - bottomleftvp.y * orgInfo.h);
		var r = (int)(orgInfo.w - toprightvp.x * orgInfo.w);
		var t = (int)(toprightvp.y * orgInfo.h);

		// The margins are computed before this check, but SetMargins is only sent once the view
		// exists.
		if (null == this.view) return;
		this.view.SetMargins(l, b, r, t);
	}

	/// <summary>
	/// Update.
	/// </summary>
	private void Update()
	{
		// Recomputed every frame so the native view follows viewArea when it moves or when the
		// screen changes.
		this.updateMargins(this.viewArea);
	}
}
