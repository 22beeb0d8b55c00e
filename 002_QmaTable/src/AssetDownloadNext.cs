/*
 * Asset update screen that runs an asset bundle setup while a web view of server notice pages is
 * shown beside the loading bar. One of the two initializers sets the mode. Start registers the
 * back key, opens the notice page and launches CoMain, which polls the setup each frame, waits for
 * a next press in boot mode, then sets isEnd and can call Exit. Each frame, Update recomputes the
 * web view's margins from viewArea and sets its visibility.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AssetDownloadNext : SceneFlowBase
{
    [SerializeField]
    [ObjNullChecker.NotNull]
    private AssetLoadingBar m_LoadingBar;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject m_ObjNext;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject m_ObjCursorNotice;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject m_ObjCursorFromAdmin;

    [Header("GameObjects")]
    [SerializeField]
    [ObjNullChecker.NotNull]
    private RectTransform viewArea;
    [Header("GameObjects")]
    [SerializeField]
    [ObjNullChecker.NotNull]
    private Canvas canvas;

    public enum Mode
    {
        Boot = 1,           // 起動時におけるアセットの更新確認
        DeferredDownload,   // 遅延更新のアセットの更新確認
    }

    enum UrlMode
    {
        Invalid = 0,
        Notice,
        FromAdmin,
    }

    Mode m_Mode;
    string[] m_DlList;

    bool m_bDownloadFull ;
    bool m_bDestroyOnEnd;
    bool m_bVerifyFull;
    
    bool m_bGoNext;

    /// <summary>
    /// Set by onLoaded and cleared on each new load. Together with m_bEnd and the setup's dialog
    /// state, it decides whether the web view is visible.
    /// </summary>
    bool m_bWebViewVisibility;

    WebViewObject view;
    Camera m_Camera;

    AbSetup m_AbSetup;

    UrlMode m_UrlMode;

    bool m_bEnd;
    public bool isEnd { get { return m_bEnd; } }

    public void InitializeBootMode(
        bool bDownloadFull,
        bool bDestroyOnEnd,
        bool bVerifyFull
        )
    {
        m_Mode = Mode.Boot;
        m_DlList = null;

        m_bDownloadFull = bDownloadFull;

        m_bEnd = false;

        m_bDestroyOnEnd = bDestroyOnEnd;
        m_bVerifyFull = bVerifyFull;
    }

    public void InitializeDefrredDownloadMode(
        string[] list
        )
    {
        m_Mode = Mode.DeferredDownload;
        m_DlList = list;

        m_bDownloadFull = false;

        m_bEnd = false;

        m_bDestroyOnEnd = true;

        m_bVerifyFull = false;
    }

    private void OnBackkey()
    {
        m_bGoNext = true;
    }

    public void OnNext()
    {
        m_bGoNext = true;
    }

    static string bkkey = "AssetDownloadNext";

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        m_LoadingBar.SetDownloadWorld(false);
        m_ObjNext.SetActive(false);

        BackKeyManager.Instance.Regist(bkkey, OnBackkey);
        
        m_UrlMode = UrlMode.Invalid;

        OpenUrl( UrlMode.Notice);
        // Setup

        StartCoroutine(CoMain());
    }

    public void OnViewNotice()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        OpenUrl( UrlMode.Notice);
    }
    public void OnViewFromAdmin()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        OpenUrl( UrlMode.FromAdmin);
    }

    void OpenUrl( UrlMode urlMode)
    {
        if (m_UrlMode == urlMode)
        {
            // 押しっぱなし can't repeat
            return;
        }

        m_UrlMode = urlMode;

        string url;
        switch (urlMode)
        {
            case UrlMode.Notice:
                // The Notice tab loads the cached NewsList URL and the FromAdmin tab loads
                // NoticeList. The two cursor objects mark the active tab.
                url = ResponseCacheBase<ServerURLCache>.Instance.Get().NewsList;
                m_ObjCursorNotice.SetActive( true);
                m_ObjCursorFromAdmin.SetActive( false);
                break;

            case UrlMode.FromAdmin:
                url = ResponseCacheBase<ServerURLCache>.Instance.Get().NoticeList;
                m_ObjCursorNotice.SetActive( false);
                m_ObjCursorFromAdmin.SetActive( true);
                break;

            default:
                throw new System.ArgumentException();
        }

        // The web view is created on first use with onLoaded registered, and later calls reuse it.
        // Each load then hides the view until onLoaded sets the flag again.
        if (view == null)
        {
            view = gameObject.AddComponent<WebViewObject>();
            view.Init(
                null,
                false,
                string.Empty,
                null,
                onLoaded,
                true
                );
        }

        view.LoadURL(url);
        m_bWebViewVisibility = false;
        view.SetVisibility(false);
    }

    void onLoaded(string _message)
    {
        if (view == null)
        {
            return;
        }
        m_bWebViewVisibility = true;
    }


    IEnumerator CoMain()
    {
        // If neither initializer ran, m_Mode is 0, which is not Boot, so the append path runs with
        // a null list.
        if (m_Mode == Mode.Boot)
        {
            m_AbSetup = AbSetup.AddComponentBoot(gameObject, BootScene.assetBundleSetupMode, true, m_bDownloadFull, m_bVerifyFull);
        }
        else
        {
            m_AbSetup = AbSetup.AddComponentAppend(gameObject, BootScene.assetBundleSetupMode, m_DlList, false, m_bVerifyFull);
        }

        // Setup
        do
            {
                m_LoadingBar.SetStatusMessageAndProgress(m_AbSetup.stepMessage, m_AbSetup.progress);
                yield return new WaitForEndOfFrame();
            } while (!m_AbSetup.end);

        m_LoadingBar.SetProgress(1.0f);
        UnityEngine.GameObject.Destroy(m_AbSetup);
        // Clearing m_AbSetup stops SetWevViewVisibility from reading the dialog flag of the
        // destroyed component.
        m_AbSetup = null;

        if (m_Mode == Mode.Boot)
        {
            m_LoadingBar.gameObject.SetActive( false);
            m_ObjNext.SetActive(true);
            // Cleared before the wait, so a back key press made during the download does not skip
            // the next button.
            m_bGoNext = false;
            yield return new WaitWhile(() => { return !m_bGoNext; });
            SoundPlayer.PlaySe("SD_YES1");
            m_ObjNext.GetComponentInChildren<Button>().interactable = false;
        }

        BackKeyManager.Instance.Unregist(bkkey);

        // m_bEnd is still false at this point. Visibility requires !m_bEnd, so later calls hide
        // the view once m_bEnd is set below.
        SetWevViewVisibility();

        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        m_bEnd = true;
        if (m_bDestroyOnEnd)
        {
            Exit();
        }
    }

    void Update()
    {
        base.Update();

        SetWevViewVisibility();
    }

    /// <summary>
    /// Called from Update and once at the end of CoMain. It calls SetVisibility only when the
    /// wanted state differs from the current one.
    /// </summary>
    void SetWevViewVisibility()
    {
        if (null == m_Camera)
        {
            m_Camera = canvas.worldCamera;
        }

        if (view != null)
        {
            updateMargins(viewArea);

            // The view is shown only after onLoaded has run and before the download ends. It is
            // forced hidden while the setup reports isDispDialog.
            bool bVisibility = m_bWebViewVisibility && !m_bEnd;
            if (m_AbSetup != null && m_AbSetup.isDispDialog)
            {
                bVisibility = false;
            }

            if ((view.GetVisibility() && !bVisibility) ||
                (!view.GetVisibility() && bVisibility))
            {
                view.SetVisibility(bVisibility);
            }
        }
    }

    private void updateMargins(RectTransform _rectTransform)
    {
        if (null == m_Camera)
        {
            return;
        }

        AspectRatioKeeperManager.Info ri = AspectRatioKeeperManager.GetInfo();

        var worldCorners = new Vector3[4];
        _rectTransform.GetWorldCorners(worldCorners);
        // GetWorldCorners fills in the order bottom-left, top-left, top-right, bottom-right, so
        // index 1 is top-left and index 3 is bottom-right.
        Vector3 leftTop = worldCorners[1];
        Vector3 rightBottom = worldCorners[3];

        // WorldPosition to screenPosition
        Vector2 viewportPointLT = m_Camera.WorldToViewportPoint(leftTop);
        Vector2 viewportPointRB = m_Camera.WorldToViewportPoint(rightBottom);

        // Maps the camera viewport fraction into the screen area from AspectRatioKeeperManager,
        // then divides by the full screen size. For example, screenX 0, screenW 1920, Screen.width
        // 1920 and x 0.25 give 0.25.
        viewportPointLT.x = (ri.screenX + (ri.screenW * viewportPointLT.x)) / Screen.width;// 16:9
        viewportPointLT.y = (ri.screenY + (ri.screenH * viewportPointLT.y)) / Screen.height;// 16:9

        viewportPointRB.x = (ri.screenX + (ri.screenW * viewportPointRB.x)) / Screen.width;// 16:9
        viewportPointRB.y = (ri.screenY + (ri.screenH * viewportPointRB.y)) / Screen.height;// 16:9

        // orgSize
        int w = ResoUtil.GetOrgInfo().w;
        int h = ResoUtil.GetOrgInfo().h;

        // WebViewObject position and size
        int left = (int)(viewportPointLT.x * w);
        int bottom = (int)(h - viewportPointLT.y * h);
        int right = (int)(w - viewportPointRB.x * w);
        int top = (int)(viewportPointRB.y * h);

        if (null == view)
        {
            return;
        }
        view.SetMargins(left, bottom, right, top);
    }
}
