using QScript.Function.ADV;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialPopWindowButton : MonoBehaviour
{
    public TextMeshProUGUI m_text = null;
    TutorialPopWindow m_tutorialPopWindow;

    [SerializeField]
    [ObjNullChecker.NotNull]
    public QmaEnums.TutorialInterruptType m_help_id= QmaEnums.TutorialInterruptType.MainStory;

    /// <summary>
    /// 開始処理
    /// </summary>
    void Start()
    {
        // Each button has its own window object, so the one-open-at-a-time check applies per
        // button, not across buttons.
        m_tutorialPopWindow = new TutorialPopWindow();
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
    }

    private void callbacktest()
    {
    }


    /// <summary>
    /// ボタンを押して、説明画面を表示。
    /// </summary>
    public void Push()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        // The return value is ignored, so a press while this button's page is open only plays the
        // sound.
        m_tutorialPopWindow.OpenWindow(m_help_id, null);
    }
}
