/*
 * Turns story effect commands into Animator triggers and bools. Two animators are used: one drives
 * whole-screen fades, flashes and illustration camera moves, the other drives background fades,
 * flashes and shakes. IsPlaying and CoWaitPlayEnd look only at the whole-screen animator, so
 * callers can wait for its effects to finish. Background effects are not waited on.
 */
using System.Collections;
using UnityEngine;

public class StoryStageEffectManager : MonoBehaviour
{
    [SerializeField]
    private Animator m_effectAnimatorAll;
    [SerializeField]
    private Animator m_effectAnimatorBG;

    /// <summary>
    /// A shake loop is controlled by the "shake_loop" bool rather than a trigger. The one-shot
    /// Shake and BGShakeS commands clear that bool, so they also end a running loop. BGShakeL fires
    /// its trigger but leaves the bool as it is.
    /// </summary>
    public void Play(QScript.Function.ADV.Effect effect)
    {
        switch (effect)
        {
            case QScript.Function.ADV.Effect.BlackIn:
                m_effectAnimatorAll.SetTrigger("black_in");
                break;
            case QScript.Function.ADV.Effect.BlackOut:
                m_effectAnimatorAll.SetTrigger("black_out");
                break;
            case QScript.Function.ADV.Effect.WhiteIn:
                m_effectAnimatorAll.SetTrigger("white_in");
                break;
            case QScript.Function.ADV.Effect.WhiteOut:
                m_effectAnimatorAll.SetTrigger("white_out");
                break;
            case QScript.Function.ADV.Effect.Flash:
                m_effectAnimatorAll.SetTrigger("flash");
                break;

            case QScript.Function.ADV.Effect.BGShakeS:
            case QScript.Function.ADV.Effect.Shake:
                m_effectAnimatorBG.SetTrigger("shake_LV1");
                m_effectAnimatorBG.SetBool("shake_loop", false);
                break;
            case QScript.Function.ADV.Effect.BGShakeLoop:
            case QScript.Function.ADV.Effect.ShakeLoop:
                m_effectAnimatorBG.SetBool("shake_loop", true);
                break;
            case QScript.Function.ADV.Effect.BGShakeL:
                m_effectAnimatorBG.SetTrigger("shake_LV2");
                break;
            case QScript.Function.ADV.Effect.BGFadeInBlack:
                m_effectAnimatorBG.SetTrigger("black_in");
                break;
            case QScript.Function.ADV.Effect.BGFadeOutBlack:
                m_effectAnimatorBG.SetTrigger("black_out");
                break;
            case QScript.Function.ADV.Effect.BGFadeInWhite:
                m_effectAnimatorBG.SetTrigger("white_in");
                break;
            case QScript.Function.ADV.Effect.BGFadeOutWhite:
                m_effectAnimatorBG.SetTrigger("white_out");
                break;
            case QScript.Function.ADV.Effect.BGFlash:
                m_effectAnimatorBG.SetTrigger("flash");
                break;
            
            case QScript.Function.ADV.Effect.BGBlurIn:
                break;
            case QScript.Function.ADV.Effect.BGBlurOut:
                break;

            case QScript.Function.ADV.Effect.ZoomIn:
                m_effectAnimatorAll.SetTrigger("ev_zoomIN");
                break;
            case QScript.Function.ADV.Effect.PanUp:
                m_effectAnimatorAll.SetTrigger("ev_panUP");
                break;
            case QScript.Function.ADV.Effect.PanDown:
                m_effectAnimatorAll.SetTrigger("ev_panDOWN");
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Ends only a background shake loop; fades and flashes already triggered keep playing.
    /// </summary>
    public void Stop()
    {
        m_effectAnimatorBG.SetBool("shake_loop", false);
    }

    /// <summary>
    /// Reports false while the Base Layer is in its "New State" state, or once normalizedTime
    /// reaches 1. A looping state therefore counts as finished after its first cycle.
    /// </summary>
    public bool IsPlaying()
    {
        //プレイ中はTrueを返します
        int layerIndex = m_effectAnimatorAll.GetLayerIndex("Base Layer");
        AnimatorStateInfo animatorState = m_effectAnimatorAll.GetCurrentAnimatorStateInfo(layerIndex);

        //animatorStateがNewStateの場合は動作していないので、処理を抜け出す
        if (animatorState.IsName("New State"))
        {
            return false;
        }
        //動作しているけど、アニメーションは止まっている
        if (1.0f <= animatorState.normalizedTime)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Looks at layer 0 of the whole-screen animator and returns true only while it is in one of
    /// the three illustration camera states.
    /// </summary>
    public bool IsPlayIllustDisp()
    {
        string[] animations = new string[]{"ev_zoomIN",
                                           "ev_panUP",
                                           "ev_panDOWN"};

        AnimatorStateInfo animatorState = m_effectAnimatorAll.GetCurrentAnimatorStateInfo(0);
        for (int i = 0; i < animations.Length; ++i)
        {
            if (animatorState.IsName( animations[i] ) == true)
            {
                return true;
            }
        }
        return false;
    }

    // 演出が終わるまで待つ
    public IEnumerator CoWaitPlayEnd()
    {
        while (true)
        {
            if (!IsPlaying()) { break; }
            yield return null;
        }

        yield return null;
    }


}
