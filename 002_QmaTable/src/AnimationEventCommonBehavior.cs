/*
 * Turns string animation events from every AnimationEvent below this object into camera and effect
 * actions. Awake subscribes to those components and finds the stage camera and shake objects by
 * name. CbAnimationEvent then dispatches on the first parameter part, and effect placement uses an
 * attach-point lookup that can be replaced.
 */
using UnityEngine;

public class AnimationEventCommonBehavior : MonoBehaviour
{
    private GamePlayCamera                          m_StageCamera;
    private Animator                                m_AnimStageCamera;
    public delegate Transform GETATTACHPOINTCALLBACK( string name );

    private GETATTACHPOINTCALLBACK     m_CbGetAttachPoint;
    /// <summary>
    /// Set through IgnoreEffect. Suppresses only eff and atk events, not camera events.
    /// </summary>
    bool m_IgnoreEffect;

    public bool IgnoreEffect
    {
        set { m_IgnoreEffect = value; }
    }

    private void Awake()
    {
        // Passing true includes inactive children; AnimationEvent components added after Awake are
        // not subscribed.
        AnimationEvent[] list = transform.GetComponentsInChildren<AnimationEvent>(true);
        foreach(var anime in list)
        {
            anime.AddEventCallback(new AnimationEvent.EventCallback(CbAnimationEvent));
        }

        GameObject go = GameObject.Find("StageCameraRoot");
        if(go!=null)
        {
            m_StageCamera = go.GetComponent<GamePlayCamera>();
        }

        go = GameObject.Find("StageCameraShake");
        if(go!=null)
        {
            m_AnimStageCamera = go.GetComponent<Animator>();
        }

        m_CbGetAttachPoint = new GETATTACHPOINTCALLBACK(CbGetAttachPointDefault);


    }

    /// <summary>
    /// Dispatches on part 0. "cam_shake" sets the animator trigger named in part 1. "cam_mode"
    /// switches the camera for "quiz", "player" or "enemy" and ignores other values. "eff" and
    /// "atk" spawn the effect named in part 1 on this transform; for example, "eff:E:hand" attaches
    /// E to the transform found for "hand". A missing camera object makes its camera events do
    /// nothing.
    /// </summary>
    private void CbAnimationEvent(AnimationEvent ae, string[] param)
    {
        if (0 == param[0].CompareTo("cam_shake"))
        {
            if(m_AnimStageCamera!=null && param.Length>=2)
            {
                m_AnimStageCamera.SetTrigger(param[1]);
            }
        }
        else if (0 == param[0].CompareTo("cam_mode"))
        {
            if(m_StageCamera!=null && param.Length>=2)
            {
                if (0 == param[1].CompareTo("quiz"))
                {
                    m_StageCamera.SetCameraModeQuiz();
                }
                else
                {
                    if (0 == param[1].CompareTo("player"))
                    {
                        m_StageCamera.SetCameraModeNormalPlayer();
                    }
                    else
                    {
                        if (0 == param[1].CompareTo("enemy"))
                        {
                            m_StageCamera.SetCameraModeNormalEnemy();
                        }
                        else
                        {
                        }
                    }
                }
            }
        }
        else 
        {
            if (0 == param[0].CompareTo("eff") || 0 == param[0].CompareTo("atk"))
            {
                if (m_IgnoreEffect) return;

                Transform attach = null;
                if (param.Length >= 3)
                {
                    attach = m_CbGetAttachPoint(param[2]);
                }
                GameEffect.CreateSingle(param[1], this.transform, attach);
            }
        }
    }

    /// <summary>
    /// Returns the first transform under this object, itself included, whose name matches exactly,
    /// or null when none match. Inactive transforms are skipped because includeInactive is not
    /// passed.
    /// </summary>
    public Transform    CbGetAttachPointDefault( string name )
    {
        Transform ret = null;

        Transform[] list = transform.GetComponentsInChildren<Transform>();
        foreach( var trans in list )
        {
            if( 0 == trans.name.CompareTo( name ) )
            {
                ret = trans.transform;
                return( ret );
            }
        }

        return( null );
    }

    /// <summary>
    /// Replaces the default lookup for callers that locate attach points differently.
    /// </summary>
    public void SetAttachPointCallback( GETATTACHPOINTCALLBACK cb )
    {
        m_CbGetAttachPoint = cb;
    }

}
