/*
 * Runs a banner carousel. Start hides all graphics, turns off the layout and queues a download for
 * each banner whose time window contains the server time. Update polls those downloads; once all
 * finish, setUp builds one frame per loaded sprite and graphics are shown, after which Update
 * auto-advances to the next page every m_waitTime seconds without movement. Scroll changes find
 * the new centre frame and fire OnCenterChange, which updates the page dots. Pages are matched by
 * GameObject name throughout, so the "FrameNN" names from setUp must stay unique.
 */
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;
using TMPro;
using GameObjectExtensions;
using ScrollRectExtensions;

/// <summary>
/// プロモーションバナー
/// </summary>
public class PromotionBanner : MonoBehaviour
{
	#region class

	[System.Serializable]
	public class OnCenterChangeEvent : UnityEngine.Events.UnityEvent<Transform /*fromTarget*/, Transform /*ToTarget*/> { }

	#endregion

	#region Serialized variable

	[SerializeField, NotNull]
	private GameObject m_objBannerFrame = null;

	[SerializeField, NotNull]
	private GameObject m_objContent = null;

	[SerializeField]
	private HorizontalLayoutGroup m_layoutHoriz = null;

	/// <summary>
	/// 切り替え時間.
	/// </summary>
	[SerializeField]
	private float m_waitTime = 5.0f;

	[SerializeField, NotNull]
	private TextMeshProUGUI m_textPageDot = null;
	[SerializeField, NotNull]
	private TextMeshProUGUI m_textPageDotBG = null;

	[SerializeField, NotNull]
	private ScrollRectConveyorEx m_scrollConvetor = null;

	#endregion Serialized variable

	#region Private variable

	Transform m_currentTransform = null;
	Vector3 m_prevPosition = Vector3.zero;
	bool m_download_complete = false;
	bool m_setup_complete = false;
	float m_wait = 0.0f;
	/// <summary>
	/// Tracks one banner download; done latches once the manager reports finished, and distination
	/// is later copied to the banner's PromotionItem.
	/// </summary>
	private class download_buffer
	{
		public bool done = false;
		public QmaNetDownloadRawImage manager = null;
		public QmaEnums.TransitionTarget distination = QmaEnums.TransitionTarget.None;
	}
	System.Collections.Generic.List<download_buffer> m_listDownload = new System.Collections.Generic.List<download_buffer>();
	UnityEngine.UI.ScrollRect m_scrollView = null;
	#endregion

	#region Property
	public UnityEngine.UI.ScrollRect ScrollView
	{ get { if (null == m_scrollView) { m_scrollView = this.GetComponentInChildren<UnityEngine.UI.ScrollRect>(); }; return m_scrollView; } }

	private System.Collections.Generic.List<PromotionItem> m_listPages = new System.Collections.Generic.List<PromotionItem>();

	#endregion

	#region Event

	[SerializeField, NotNull]
	private OnCenterChangeEvent m_onCenterChange = new OnCenterChangeEvent();
	public OnCenterChangeEvent OnCenterChange
	{ get { return m_onCenterChange; } }

	#endregion Event

	#region MonoBehaviour

	void Start()
	{
		// 最初にダウンロードしたものは描画しない.
		this.gameObject.SetGraphicsEnableRecursively(false);

		// 一時オフ：要素を追加後にオン.
		m_layoutHoriz.enabled = false;

		// OnEnabled後とShow前.
		downloadInfo();
	}

	void Update()
	{
		if(!m_download_complete)
		{
			// A download found finished this frame is only marked done and counted on the next
			// frame, so completion is noticed at least one frame after the last finish.
			int num = 0;
			for(int i = 0;i < m_listDownload.Count;i++)			{
				if(m_listDownload[i].done)				{
					num++;
					if(num == m_listDownload.Count)					{
						m_download_complete = true;
					}
				}else				{
					if(m_listDownload[i].manager.IsFinish())					{
						m_listDownload[i].done = true;
					}
				}
			}
			if(m_download_complete)
			{
				setUp();
				// 全部ダウンロードしたのでタイミングをみて描画して良い.
				this.gameObject.SetGraphicsEnableRecursively(true);
				// With a single page the dots are hidden; setUp already hides them for zero or one
				// page.
				if(1 == m_listPages.Count)
				{
					enablePageDot(false);
				}
			}
		}else
		{
			if(1 < m_listPages.Count)
			{
				// 移動中はカウントを進めない.
				if(m_prevPosition != m_currentTransform.position) { m_wait = 0.0f; }
				m_wait += Time.deltaTime;
				if(m_waitTime < m_wait)
				{
					moveNextPage();
					m_wait = 0.0f;
				}
				m_prevPosition = m_currentTransform.position;
			}
		}
	}
	#endregion

	private void downloadInfo()
	{

		string path = ResponseCacheBase<ServerURLCache>.Instance.Get().ImgPath;

		// サーバーファイルから取得.
		var cacheInfo = ResponseCacheBase<MyPageBannerInfoCache>.Instance.Info;
		System.DateTime currentTime = ServerTime.GetDateTime;

		for(int i = 0;i < cacheInfo.Info.Count;i++)		{
			// Both ends of the StartTime to EndTime window are inclusive.
			if(currentTime >= cacheInfo.Info[i].StartTime && currentTime <= cacheInfo.Info[i].EndTime)			{
				download_buffer download = new download_buffer();
				download.manager = QmaNetDownloadRawImage.CreatePath(path, cacheInfo.Info[i].PathName);
				download.distination = cacheInfo.Info[i].Distination;
				m_listDownload.Add(download);
			}
		}
		// With no banner in its window the carousel counts as complete at once, and setUp returns
		// without building anything.
		if(0 == m_listDownload.Count)
		{
			m_download_complete = true;
		}
	}

	private void setUp()
	{
		if(0 == m_listDownload.Count)
		{
			return;
		}
		for(int i = 0;i < m_listDownload.Count;i++)
		{
			// A banner whose sprite failed is skipped but keeps its index in the name, e.g.
			// Frame00 and Frame02 with Frame01 missing.
			if(null == m_listDownload[i].manager.GetSprite())			{
				continue;
			}
			GameObject objBanner = Instantiate<GameObject>(this.m_objBannerFrame.gameObject, this.m_objContent.transform);
			objBanner.name = string.Format("Frame{0:D2}", i);
			objBanner.GetComponentInChildren<Image>().sprite = m_listDownload[i].manager.GetSprite();
			PromotionItem butItem = objBanner.GetComponent<PromotionItem>();
			butItem.Distination = m_listDownload[i].distination;
			objBanner.SetActive(true);
			m_listPages.Add(butItem);
		}
		// 一航目しかなかったら特になし
		if(1 >= m_listPages.Count)
		{
			// Zero or one page disables scrolling and hides the dots.
			ScrollView.enabled = false;
			enablePageDot(false);
		} else
		{
			// 一番初めに表示されるbannerの状態にする
			m_currentTransform = ScrollView.FindCenterObject(true);
			m_prevPosition = m_currentTransform.position;

			// コンベアを設置
			this.m_scrollConvetor.SetUp();

			// inspectorでセットできないので
			ScrollView.onValueChanged.RemoveAllListeners();
			// The listener is added in code, and removing all listeners first avoids duplicates if
			// setUp runs again.
			ScrollView.onValueChanged.AddListener(this.CheckNearestChange);

			// 画像切り替えされた時に発生するフック
			this.OnCenterChange.RemoveAllListeners();
			this.OnCenterChange.AddListener(
					(_fromTarget, _toTraget) =>
					{
						this.EnablePageDotByName(_toTraget.name);
					});

			// 一番上のpageを表示する.
			this.EnablePageDot(0);
		}

	}

	/// <summary>
	/// currentTransformに専用の操作を行う.
	/// </summary>
	/// <param name="position"></param>
	private void CheckNearestChange(Vector2 position)
	{
		// scrollview中央に最も近いobjを見つける
		var nearestTransform = this.ScrollView.FindCenterObject(true);

		// 一番近い物が見つかっていれば
		if (nearestTransform != null)
		{
			// 現在、一番中央にいるobjを見つける
			Transform centerObject = this.ScrollView.FindCenterObject(true);

			// 中央位置変更時呼び出し処理を追加
			if (this.m_currentTransform != centerObject)
			{
				// The event fires only on a real change, and m_currentTransform is updated
				// afterwards so listeners receive both the old and the new centre.
				m_onCenterChange.Invoke(this.m_currentTransform, centerObject);
			}

			// 現在の表示objに一番近いobjを更新する（先に格納するとΔが0になってしまうため）
			this.m_currentTransform = centerObject;

		}
	}

	private void moveNextPage()
	{
		// Only x is taken from the next page; after the last page it wraps to the first. If the
		// current name matches no page, the target stays at the current position.
		Vector3 targetPosition = m_currentTransform.position;

		// 現在のobjが何番目なのかわからんので確認
		for(int i = 0;i < m_listPages.Count;i++)		{
			if(m_currentTransform.name == m_listPages[i].name)			{
				int targetPage = i +1;
				if(m_listPages.Count <= targetPage)
				{
					targetPage = 0;
				}
				targetPosition.x = m_listPages[targetPage].transform.position.x;
				break;
			}
		}
		StartCoroutine(ScrollView.CoStartScroll(targetPosition, AnimationCurve.Linear(0.0f, 0.0f, 0.2f, 1.0f)));

	}

	///	<summary>
	/// Dotを表示する.
	///	</summary>
	///	<param name="_pageIdx">表示Index.</param>
	public void EnablePageDot(int _pageIdx)
	{
		// Wraps any index into range, e.g. 5 with 3 pages gives 2 and -1 gives 1; needs at least
		// one page.
		int pageIdx = System.Math.Abs(_pageIdx % m_listPages.Count);
		setCurrentPageDot(pageIdx, m_listPages.Count);
	}

	public void EnablePageDotByName(string _name)
	{
		for(int i = 0;i < m_listPages.Count;i++)
		{
			if(_name == m_listPages[i].name)
			{
				EnablePageDot(i);
				break;
			}
		}
	}

	/// <summary>
	/// ページドットのセット.
	/// </summary>
	/// <param name="_idx">今いるページ.</param>
	/// <param name="_numPages">ページ数.</param>
	private void setCurrentPageDot(int _idx, int _numPages)
	{
		// Builds the dots as text: filled for the current page, hollow for the others, over a
		// background of all filled dots, e.g. index 1 of 3 gives " ○ ● ○ " over " ● ● ● ".
		m_textPageDot.text = " ";
		m_textPageDotBG.text = " ";

		for(int i = 0;i < _numPages;i++)
		{
			if(i == _idx)
			{
				m_textPageDot.text += "● ";
			} else
			{
				m_textPageDot.text += "○ ";
			}
			m_textPageDotBG.text += "● ";
		}
	}

	/// <summary>
	/// textPageDotのvisibleを管理.
	/// </summary>
	/// <param name="_bVisible">表示非表示値.</param>
	private void enablePageDot(bool _bVisible)
	{
		m_textPageDot.enabled = _bVisible;
		m_textPageDotBG.enabled = _bVisible;
	}

}
