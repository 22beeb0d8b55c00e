/*
 * Runs a deferred asset bundle append with no next button and no web view. Start keeps the device
 * awake, registers a back key entry and starts CoMain, which polls the setup each frame until it
 * ends. CoMain then destroys the setup, restores the sleep setting, sets isEnd and calls Exit.
 * Each use of the loading bar is null-checked, so the download runs even with no bar set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AssetDownloadSilent : SceneFlowBase
{
    AssetLoadingBar m_LoadingBar;

    string[] m_DlList;
    bool m_bDestroyOnEnd;
    bool m_bVerifyFull;
    AbSetup m_AbSetup;

    bool m_bEnd;
    public bool isEnd { get { return m_bEnd; } }

    /// <summary>
    /// This mode exits at the end and does not force a full verify.
    /// </summary>
    public void InitializeDefrredDownloadMode(
        string[] list
        )
    {
        m_DlList = list;
        m_bEnd = false;
        m_bDestroyOnEnd = true;
        m_bVerifyFull = false;
    }

    private void OnBackkey()
    {
    }

    static string bkkey = "AssetDownloadSilent";

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        if (m_LoadingBar != null)
        {
            m_LoadingBar.SetDownloadWorld(false);
        }

        BackKeyManager.Instance.Regist(bkkey, OnBackkey);

        StartCoroutine(CoMain());
    }

    IEnumerator CoMain()
    {
        m_AbSetup = AbSetup.AddComponentAppend(gameObject, BootScene.assetBundleSetupMode, m_DlList, false, m_bVerifyFull);

        // Setup
        do
            {
                if (m_LoadingBar != null)
                {
                    m_LoadingBar.SetStatusMessageAndProgress(m_AbSetup.stepMessage, m_AbSetup.progress);
                }
                yield return new WaitForEndOfFrame();
            } while (!m_AbSetup.end);

        if (m_LoadingBar != null)
        {
            m_LoadingBar.SetProgress(1.0f);
        }

        UnityEngine.GameObject.Destroy(m_AbSetup);
        m_AbSetup = null;

        BackKeyManager.Instance.Unregist(bkkey);

        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        m_bEnd = true;
        if (m_bDestroyOnEnd)
        {
            Exit();
        }
    }
}
