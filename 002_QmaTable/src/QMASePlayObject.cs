/*
 * Plays a sound effect when the Button on the same GameObject is clicked. The label is looked up
 * once in Awake from the shared settings asset by group name; Start then hooks the click listener.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// CanvasGroup配下のUIにアタッチするクラス
/// </summary>
public class QMASePlayObject : MonoBehaviour
{
    public string SeGroupName
    {
        get
        {
            return m_seGroupName;
        }
        set
        {
            m_seGroupName = value;
        }
    }

    [SerializeField] private string m_seGroupName = string.Empty;
    private string m_seLabel;

    /// <summary>
    /// awake
    /// </summary>
    void Awake()
    {
        // The label is resolved only here, so changing SeGroupName after Awake does not change
        // which sound plays.
        m_seLabel = QMASePlayObjectSettings.Instance.GetLabel(m_seGroupName);
    }

    /// <summary>
    /// start
    /// </summary>
    void Start()
    {
        SettingEvents();
    }

    public void SettingEvents()
    {
        var button = GetComponent<Button>();
        if(button != null)
        {
            // Removing before adding keeps the listener registered at most once, even if
            // SettingEvents is called repeatedly.
            button.onClick.RemoveListener(OnButtonClick);
            button.onClick.AddListener(OnButtonClick);
        }
    }

    /// <summary>
    /// ボタンクリックされた時
    /// </summary>
    private void OnButtonClick()
    {
        if(m_seLabel == null)
        {
            return;
        }
        SoundPlayer.PlaySe(m_seLabel);
    }
}
