/*
 * First-run asset download screen. Start runs as a coroutine that keeps the device awake, starts
 * the asset bundle setup and copies its message and progress to the loading bar each frame. It
 * then shows the next button and waits. Once OnNext or the back key is pressed, it plays a sound,
 * disables the button, restores the sleep setting and sets isEnd for the caller to poll.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AssetDownloadFirst : SceneFlowBase
{
    [SerializeField]
    private AssetLoadingBar m_LoadingBar;
    [SerializeField]
    private GameObject m_ObjNext;

    string[] m_DlList;
    bool m_bEnd;
    
    bool m_bGoNext;

    public bool isEnd { get { return m_bEnd; } }

    public void InitializeBootMode()
    {
        m_DlList = null;
        m_bEnd = false;
    }

    private void OnBackkey()
    {
        m_bGoNext = true;
    }

    public void OnNext()
    {
        m_bGoNext = true;
    }

    static string bkkey = "AssetDownloadFirst";

    IEnumerator Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        m_LoadingBar.SetDownloadWorld(true);
        m_ObjNext.SetActive(false);

        BackKeyManager.Instance.Regist(bkkey, OnBackkey);

        // Setup
        var abSetup = AbSetup.AddComponentBoot(gameObject, BootScene.assetBundleSetupMode, false, false, true);
        do
        {
            m_LoadingBar.SetStatusMessageAndProgress(abSetup.stepMessage, abSetup.progress);
            yield return new WaitForEndOfFrame();
        } while (!abSetup.end);

        m_LoadingBar.SetProgress(1.0f);
        UnityEngine.GameObject.Destroy(abSetup);
        m_LoadingBar.gameObject.SetActive(false);
        m_ObjNext.SetActive(true);
        m_bGoNext = false;
        // m_bGoNext is cleared just before the wait, so a back key press made during the download
        // does not skip the next button.
        yield return new WaitWhile(() => { return !m_bGoNext; });
        SoundPlayer.PlaySe("SD_YES1");
        m_ObjNext.GetComponentInChildren<Button>().interactable = false;

        BackKeyManager.Instance.Unregist(bkkey);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        m_bEnd = true;
    }
}
