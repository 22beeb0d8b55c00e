/*
 * One row of the backlog. The name and message properties write straight to their text components.
 * The sound button stays hidden from Awake until a listener is attached.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class StoryBackLogNode : MonoBehaviour
{
    public TextMeshProUGUI m_textName;
    public Text m_textMessage;
    public Button m_buttonSound;

    public string name
    {
        get
        {
            return m_textName.text;
        }

        set
        {
            m_textName.text = value;
        }
    }

    public string message
    {
        get
        {
            return m_textMessage.text;
        }

        set
        {
            m_textMessage.text = value;
        }
    }

    public void Awake()
    {
        m_buttonSound.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each call shows the button and adds one more listener. Earlier listeners are kept, so
    /// calling this twice makes a click run both.
    /// </summary>
    public void AddSoundButtonEventListerner(UnityAction action)
    {
        m_buttonSound.gameObject.SetActive(true);
        m_buttonSound.onClick.AddListener(action);
    }
}
