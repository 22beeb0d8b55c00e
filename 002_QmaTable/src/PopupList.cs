/*
 * Animated popup list. Start removes the dummy item and wires the close button to PlayOut, PlayIn
 * activates the object and triggers "in", and items are parented under m_content.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PopupList : MonoBehaviour
{
    public enum State
    {
        In,
        Out,
    }

    public Animator m_animator;
    public Transform m_content;
    public Button m_buttonClose;
    public Text m_textTitle;
    public Text m_textCloseButton;
    public GameObject m_dummyItem;

    /// <summary>
    /// The state changes as soon as a trigger is set, not when the animation ends.
    /// </summary>
    private State m_state = State.Out;

    public State state
    {
        get { return m_state; }
    }

    void Start()
    {
        Destroy(m_dummyItem);
        m_buttonClose.onClick.AddListener(() => { PlayOut(); });
    }

    void Update()
    {
    }

    public void SetTitle(string title)
    {
        m_textTitle.text = title;
    }

    public void SetCloseButtonText(string text)
    {
        m_textCloseButton.text = text;
    }

    public void PlayIn()
    {
        gameObject.SetActive(true);
        m_animator.SetTrigger("in");
        m_state = State.In;
    }

    public void PlayOut()
    {
        m_animator.SetTrigger("out");
        m_state = State.Out;
    }

    public void AddItem(GameObject go)
    {
        go.transform.SetParent(m_content, false);
    }

    public void ClearItemAll()
    {
        // Destroy is deferred, so the children remain until the end of the frame.
        foreach (Transform n in m_content.transform)
        {
            Destroy(n.gameObject);
        }
    }

    public void AddActionOnClose(UnityAction action)
    {
        // Listeners added here run when the close button is clicked, alongside PlayOut.
        m_buttonClose.onClick.AddListener(action);
    }

    public void ForEachComponents<T>(UnityAction<T> action) where T : Component
    {
        // Includes components on m_content itself; inactive children are not visited.
        var components = m_content.GetComponentsInChildren<T>();
        foreach (var component in components)
        {
            action(component);
        }
    }
}
