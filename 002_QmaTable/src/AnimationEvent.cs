/*
 * Receives Unity animation events through TriggerEvent, splits each event's string parameter on
 * ':' and passes the parts to every registered callback. The first part names the event kind, and
 * mute options attached to the Animator can drop kinds per state.
 */
using UnityEngine;

public class AnimationEvent : MonoBehaviour
{
    public delegate void EventCallback(AnimationEvent ae, string[] param);

    private EventCallback   m_CbEvent;
    private AnimationEventMuteOption[] m_AnimationEventMuteOption;
    public UnityEngine.AnimationEvent m_UnityAnimationEvent;
    public UnityEngine.AnimationEvent unityAnimationEvent
    {
        get { return (m_UnityAnimationEvent); }
    }

    /// <summary>
    /// Requires an Animator on the same object; the mute options are read only once, here.
    /// </summary>
    private void Awake()
    {
        var anim = GetComponent<Animator>();
        m_AnimationEventMuteOption = anim.GetBehaviours<AnimationEventMuteOption>();
    }

    public void AddEventCallback( EventCallback cb)
    {
        m_CbEvent+=cb;
    }
    public void RemoveEventCallback( EventCallback cb)
    {
        m_CbEvent-=cb;
    }

    /// <summary>
    /// For example, "eff:A:B" becomes ["eff","A","B"], and an empty parameter still yields one
    /// empty part. If the current state's short-name hash matches an option whose mute list
    /// contains part 0, no callback runs.
    /// </summary>
    public void TriggerEvent(UnityEngine.AnimationEvent e)
    {
        string[] param = e.stringParameter.Split(':');

        AnimationEventMuteOption option = null;

        int hash = e.animatorStateInfo.shortNameHash;
        for (int i = 0; i < m_AnimationEventMuteOption.Length; i++)
        {
            if (m_AnimationEventMuteOption[i].CompareHash(hash))
            {
                option = m_AnimationEventMuteOption[i];


                for (int j=0;j<option.muteList.Length;j++)
                {
                    if (0 == param[0].CompareTo(option.muteList[j]))
                    {
                        return;
                    }
                }
            }
        }


        // The raw event is exposed through unityAnimationEvent only while the callbacks run.
        m_UnityAnimationEvent = e;
        if(m_CbEvent!=null)
        {
            m_CbEvent.Invoke(this, param);
        }
        m_UnityAnimationEvent = null;
    }


}
