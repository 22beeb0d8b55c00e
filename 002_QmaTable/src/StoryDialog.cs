/*
 * Shows a message with an item image until its button is clicked. Open shows it, sets the wait
 * flag and plays "in". Close clears the flag and hides it. CoWaitEnd lets a coroutine yield once
 * per frame until the dialog is closed.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class StoryDialog : MonoBehaviour
{
    [SerializeField]
    Text m_message;

    [SerializeField]
    Button m_button;

    [SerializeField]
    Image m_itemImage;

    [SerializeField]
    Animator m_animator;

    bool m_dialogWait;

	// Use this for initialization
	void Awake ()
    {
        m_button.onClick.AddListener(() => {
            Close();
        });
	}

    public void Open(string message,Sprite sprite)
    {
        this.gameObject.SetActive(true);
        m_message.text = message;
        m_dialogWait = true;
        m_itemImage.sprite = sprite;
        m_animator.SetTrigger("in");
    }
    public void Close()
    {
        // The dialog is hidden at once, with no closing animation, so CoWaitEnd ends on its next
        // check.
        m_dialogWait = false;

        this.gameObject.SetActive(false);
    }

    public bool IsWait()
    {
        return m_dialogWait;
    }

    public IEnumerator CoWaitEnd()
    {
        for( ;;)
        {
            if (!IsWait())
            {
                break;
            }
            yield return null;
        }
    }
}
