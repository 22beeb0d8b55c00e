/*
 * Routes animation events from child AnimationEvent components to battle units. With no custom
 * callback registered, every event goes to each BattleUnitPlayer found in Awake, together with
 * this behaviour so that receivers can read its target. Registered callbacks replace that
 * broadcast.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class AnimationEventPropBehavior : MonoBehaviour
{
    /// <summary>
    /// Flags can be combined: Unit1 to Unit4 are bits 1, 2, 4 and 8, so All is 15.
    /// </summary>
    [System.Flags]
    public enum Target 
    {
        None    = 0,
        Unit1   = 1 << 0,
        Unit2   = 1 << 1,
        Unit3   = 1 << 2,
        Unit4   = 1 << 3,
        All     = Unit1 | Unit2 | Unit3 | Unit4,
    }

    public delegate void AnimationEventCallback(AnimationEvent ae, string[] param);

    [SerializeField] private Target m_Target;
    private AnimationEventCallback  m_Callback;
    private BattlePropReceiver[] m_Receivers;

    public Target target { get { return m_Target; } set { m_Target = value; } }

    public void AddCallback(AnimationEventCallback cb)
    {
        if (m_Callback == null) { m_Callback = cb; }
        else { m_Callback += cb; }
    }

    /// <summary>
    /// Removing the last callback leaves the delegate null, which restores the default broadcast.
    /// </summary>
    public void RemoveCallback(AnimationEventCallback cb)
    {
        if (m_Callback != null) { m_Callback -= cb; }
    }

    private void Awake()
    {
        var list = transform.GetComponentsInChildren<AnimationEvent>( true );
        foreach( var anime in list )
        {
            anime.AddEventCallback( new AnimationEvent.EventCallback( CbAnimationEvent ) );
        }
        // Units created after Awake, or inactive at that time, are not included.
        m_Receivers = FindObjectsOfType<BattleUnitPlayer>();
    }

    private void CbAnimationEvent( AnimationEvent ae, string[] param )
    {
        if (m_Callback != null)
        {
            m_Callback(ae, param);
        }
        else
        {
            CbDefaultAnimationEvent(ae, param);
        }
    }

    public void CbDefaultAnimationEvent(AnimationEvent ae, string[] param)
    {
        foreach (var receiver in m_Receivers)
        {
            receiver.RevieveAnimationEvent(ae, param, this);
        }
    }
}
