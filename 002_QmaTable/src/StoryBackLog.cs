/*
 * Keeps a scrollable history of story lines and opens and closes it as a panel. Each AddLog copies
 * a hidden template node under the node root and remembers it, so GetLastLog can reach the newest
 * entry. PlayIn registers a back-key handler that clicks the end button. The end button plays a
 * sound and calls PlayOut, which unregisters the handler, fires OnClose and hides the panel once
 * the "out" animation has finished. IsOpen is the panel's own active flag, so PlayIn on an open
 * panel and PlayOut on a closed one do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Awake starts the panel hidden and destroys any nodes left under the root, so every node comes
/// from AddLog.
/// </summary>
public class StoryBackLog : MonoBehaviour
{
    public class Log
    {
        public string name;
        public string message;
        public UnityAction onVoiceButton;
    }

    private const string BACK_KEY_REGIST_NAME = "StoryBackLog";
    public Button m_buttonLogEnd;
    public Transform m_backLogNodeRoot;
    public GameObject m_backLogNodeSrc;
    public Animator m_animator;
    public ScrollRect m_scroll;

    public UnityEvent OnClose
    {
        get
        {
            return m_onClose;
        }
    }

    private UnityEvent m_onClose = new UnityEvent();
    private List<StoryBackLogNode> m_logList = new List<StoryBackLogNode>();

    private void Awake()
    {
        m_backLogNodeSrc.SetActive(false);
        gameObject.SetActive(false);
        Clear();
    }

    // Use this for initialization
    private void Start()
    {
        m_buttonLogEnd.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe("SD_TEACHER2");
            PlayOut();
        });
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void AddLog(Log log)
    {
        var newNodeObj = Instantiate(m_backLogNodeSrc);
        var newNode = newNodeObj.GetComponent<StoryBackLogNode>();
        // The copy of the inactive template starts inactive. Activating it here runs the node's
        // Awake, which hides its sound button, before the voice listener below shows the button
        // again.
        newNodeObj.SetActive(true);

        newNode.name = log.name;
        newNode.message = log.message;

        if (log.onVoiceButton != null)
        {
            newNode.AddSoundButtonEventListerner(log.onVoiceButton);
        }

        // Passing false keeps the template's local layout instead of its world position under the
        // new parent.
        newNode.transform.SetParent(m_backLogNodeRoot, false);
        m_logList.Add(newNode);
    }

    public StoryBackLogNode GetLastLog()
    {
        if (0 == m_logList.Count)
        {
            // An empty log gives null, so callers must check before use.
            return null;
        }
        return m_logList[m_logList.Count - 1];
    }

    public void Clear()
    {
        m_logList.Clear();
        // The template can sit under the same root as the copies, so it is kept by comparing
        // instance IDs. Every other child is destroyed.
        foreach (Transform node in m_backLogNodeRoot)
        {
            if (m_backLogNodeSrc.GetInstanceID() != node.gameObject.GetInstanceID())
            {
                Destroy(node.gameObject);
            }
        }
    }

    public void PlayIn()
    {
        if (!IsOpen())
        {
            // The back key clicks the end button instead of calling PlayOut directly, so it also
            // plays the sound and runs every listener added through AddLogEndEventListener.
            SingletonBehaviour<BackKeyManager>.Instance.Regist(
                BACK_KEY_REGIST_NAME,
                () => { m_buttonLogEnd.onClick.Invoke(); });
            gameObject.SetActive(true);
            // 0 is the bottom end of the scroll range.
            m_scroll.verticalNormalizedPosition = 0.0f;
            m_animator.SetTrigger("in");
        }
    }

    public void PlayOut()
    {
        StartCoroutine(CoPlayOut());
    }

    private IEnumerator CoPlayOut()
    {
        // A panel that is already closed does not unregister again and fires no OnClose.
        if (!IsOpen())
        {
            yield break;
        }
        SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY_REGIST_NAME);
        m_onClose.Invoke();
        m_animator.SetTrigger("out");
        // Waits a frame for the trigger to be taken up, then for the first animator layer to finish
        // its transition and reach the end of its new state before hiding.
        yield return null;
        yield return new WaitWhile(() => m_animator.IsInTransition(0) || m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);
        this.gameObject.SetActive(false);
    }

    public bool IsOpen()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Added listeners run next to the one from Start, both on a click and on the back key.
    /// </summary>
    public void AddLogEndEventListener(UnityAction action)
    {
        m_buttonLogEnd.onClick.AddListener(action);
    }
}
