/*
 * Shows a menu of choice buttons copied from a template under a root. Clicking a button invokes
 * onChoiceEvent with that button's data and then hides the menu. PlayIn can start a timer; on
 * timeout, the button at the stored index is clicked as if by the player. The layout group is
 * turned on whenever a button is added and off again in OnPostRender.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QScript.Function.ADV;

public class StoryChoice : MonoBehaviour {

    GameTimerBase m_gameTimer;
    [SerializeField]
    Transform m_buttonRoot;
    [SerializeField]
    VerticalLayoutGroup m_layoutGroup;
    [SerializeField]
    GameObject m_srcChoiceButton;

    int m_timeoutChoiceIdx;
    OnChoiceEvent m_onChoiceEvent = new OnChoiceEvent();

    List<Button> m_buttons = new List<Button>();

    public OnChoiceEvent onChoiceEvent
    {
        get
        {
            return m_onChoiceEvent;
        }
    }

    public class OnChoiceEvent : UnityEvent<ChoiceData> { };
    public struct ChoiceData
    {
        public string name;
        public object userData;
    };

    void Awake()
    {
        // Each Awake adds its own timer component to this object.
        m_gameTimer = this.gameObject.AddComponent<GameTimerBase>();
        m_gameTimer.TimeoutEvent += () =>
        {
            // A timeout on a hidden menu is ignored.
            if(gameObject.activeInHierarchy)
            {
                // The stored index is clamped to the button range. Example: with 3 buttons, index
                // 5 clicks button 2.
                int idx = Mathf.Clamp(m_timeoutChoiceIdx, 0, m_buttons.Count - 1);
                m_buttons[idx].onClick.Invoke();
            }
        };
    }

    void AddButton(ChoiceData choiceData)
    {
        var buttonObj = Instantiate(m_srcChoiceButton);
        buttonObj.transform.SetParent(m_buttonRoot, false);
        buttonObj.SetActive(true);
        var text = buttonObj.GetComponentInChildren<Text>();
        text.text = choiceData.name;

        var button = buttonObj.GetComponentInChildren<Button>();
        // Each listener captures its own choiceData, so a button reports its own choice.
        button.onClick.AddListener(new UnityAction(()=>
        {
            m_onChoiceEvent.Invoke(choiceData);
            PlayOut();
        }));
        m_buttons.Add(button);

        //異常に見えない時があるので強制開始！

        m_layoutGroup.enabled = true;
    }

    void RemoveAllButton()
    {
        // The timeout index goes back to 0 along with the buttons.
        m_timeoutChoiceIdx = 0;
        m_buttons.Clear();
        for(int i = m_buttonRoot.childCount-1;0<=i;i--)
        {
            var child = m_buttonRoot.GetChild(i);
            // The template under the root is kept; every copy is destroyed from last to first.
            if (child != m_srcChoiceButton.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }

    void PlayIn(float limitTime = 0,int timeOutChoiceIdx = 0)
    {
        this.gameObject.SetActive(true);
        //Finish
        m_gameTimer.Stop();
        if(0 < limitTime)
        {
            m_gameTimer.Set(limitTime);
            m_gameTimer.Play();
            m_timeoutChoiceIdx = timeOutChoiceIdx;
        }
    }

    void PlayOut()
    {
        m_gameTimer.Stop();
        this.gameObject.SetActive(false);
    }

    void OnPostRender()
    {
        if (m_layoutGroup.enabled)
        {
            // Turns the layout off after a render, so it is on only from a button being added
            // until the next render.
            m_layoutGroup.enabled = false;
        }
    }
}
