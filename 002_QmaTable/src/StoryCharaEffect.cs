/*
 * A one-shot emote over a character. Create copies the shared effect prefab, Play fires the
 * animator trigger mapped to the effect, and Update destroys the object once the current state on
 * the first layer has run past its end. An effect that is not in the table is ignored, and the
 * animator is left as it was.
 */
using System.Collections.Generic;
using UnityEngine;
using QScript.Function.ADV;

public class StoryCharaEffect : MonoBehaviour
{
    Animator m_animator;
    bool m_bMirror;

    static readonly Dictionary<CharaEffect, string> m_triggerDic = new Dictionary<CharaEffect, string>{
        {CharaEffect.Exclamation, "bikkuri"},
        {CharaEffect.Question, "hatena"},
        {CharaEffect.Anger, "ikari"},
        {CharaEffect.Sweat, "ase"},
        {CharaEffect.Plesure, "kizuki"},
        {CharaEffect.Trouble, "komari"},
    };

    public static StoryCharaEffect Create()
    {
        var obj = AbUtil.CreateResourceDefault<GameObject>("Story/effect/StoryEffect.prefab");
        var newObj = Instantiate(obj);
        return newObj.GetComponent<StoryCharaEffect>();
    }

    void Awake()
    {
        m_animator = gameObject.GetComponent<Animator>();
    }

    public void Play(CharaEffect effect)
    {
        if(!m_triggerDic.ContainsKey(effect))
        {
            return;
        }

        // The animator is enabled first, because the self-destroy check in Update only runs while
        // it is enabled.
        m_animator.enabled = true;
        m_animator.SetTrigger(m_triggerDic[effect]);
        
        //反転するように見た目を調整
        if(m_bMirror && effect == CharaEffect.Question)
        {
            // Only the Question effect is turned 180° about the vertical axis for mirrored
            // characters. Every other effect keeps its orientation.
            transform.Rotate(Vector3.up,180);
        }
    }

    public void SetIsMirror(bool _bMirror)
    {
        m_bMirror = _bMirror;
    }


    void Update()
    {
        if (!m_animator.enabled)
        {
            return;
        }

        //全部再生終了。自殺！
        var currentStateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
        // The check is strictly greater than 1, so the object is destroyed on the frame after the
        // state passes its end.
        if (1.0f < currentStateInfo.normalizedTime)
        {
            GameObject.Destroy(gameObject);
        }
    }
}
