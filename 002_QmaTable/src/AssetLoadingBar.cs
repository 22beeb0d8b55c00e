/*
 * Loading bar view. The setters store a status message and a progress fraction, and Setup redraws
 * both, filling the image by the fraction and showing the message followed by the percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AssetLoadingBar : MonoBehaviour
{
    [SerializeField]
    private GameObject m_ObjDownloadWorld;
    [SerializeField]
    private Image m_ImageProgress;
    [SerializeField]
    private TMP_Text m_TextStatus;

    private string m_Message;
    private float m_Progress;

    /// <param name="isEnable"> true:専用DL画面ON, false:インゲーム内DL</param>
    public void SetDownloadWorld(bool isEnable)
    {
        m_ObjDownloadWorld.SetActive(isEnable);
    }

    public void SetStatusMessage(string message)
    {
        m_Message = message;
        Setup();
    }

    public void SetProgress(float progress)
    {
        m_Progress = progress;
        Setup();
    }

    public void SetStatusMessageAndProgress(string message, float progress)
    {
        m_Message = message;
        m_Progress = progress;
        Setup();
    }

    void Setup()
    {
        // An empty message clears the text. Otherwise, the message Loading with progress 0.5 shows
        // Loading 50.00%.
        if (m_Message != string.Empty)
        {
            m_TextStatus.text = m_Message + " " + (m_Progress * 100f).ToString("0.00") + "%";
        }
        else
        {
            m_TextStatus.text = string.Empty;
        }
        m_ImageProgress.fillAmount = m_Progress;
    }
}
