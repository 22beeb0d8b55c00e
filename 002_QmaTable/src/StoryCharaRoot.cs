/*
 * A single stage slot. It owns the root animator for slot-level moves such as slide, zoom and hop,
 * and at most one StoryChara created under its parent object. Most methods pass through to that
 * character and do nothing, or return false or empty, while the slot is empty. The stand position
 * set by the manager decides whether effects are mirrored.
 */
using System.Collections.Generic;
using UnityEngine;
using QScript.Function.ADV;

public class StoryCharaRoot : MonoBehaviour
{
    /// <summary>
    /// CharaAnime.None is not listed. PlayAnime skips it, but IsAnimState throws for it.
    /// </summary>
    private static readonly Dictionary<CharaAnime, string> m_charaAnimDic = new Dictionary<CharaAnime, string>{
        {CharaAnime.Idle,"idle"},
        {CharaAnime.SlideIn,"slide_in"},
        {CharaAnime.SlideOut,"slide_out"},
        {CharaAnime.ZoomIn,"zoom_in"},
        {CharaAnime.ZoomOut,"zoom_out"},
        {CharaAnime.Hop,"action_Pyon"},
        {CharaAnime.Surprise,"action_Biku"},
    };

    [SerializeField]
    GameObject m_rootObj;
    [SerializeField]
    Animator m_rootAnimator;
    [SerializeField]
    GameObject m_prefabParentObj;

    StoryChara m_standChara;
    QScript.Function.ADV.CharaPos m_standPos = QScript.Function.ADV.CharaPos.Invalid;

	public void Init ()
    {
        // Turning an initialized animator off and on restarts it from its default state before the
        // new character arrives.
        if(m_rootAnimator.isInitialized)
        {
            m_rootAnimator.enabled = false;
            m_rootAnimator.enabled = true;
        }
        ClearChara();
    }

    public void SetStandPos(QScript.Function.ADV.CharaPos _pos)
    {
        m_standPos = _pos;
    }

    public void SetEnable(bool enable, float fadeTime = 0.0f)
    {
        if (null == m_standChara)
        {
            return;
        }
        m_standChara.SetDispEnable(enable, fadeTime);
    }

	public void SetChara(string charaName)
    {
        ClearChara();

        m_standChara = StoryChara.Create(charaName);
        // Renames the GameObject only. CurrentCharaName still holds the scenario name used by
        // FindCharaPos.
        m_standChara.name = "Image";
        m_standChara.transform.SetParent(m_prefabParentObj.transform, false);
    }

    public void ClearChara()
    {
        // Destroy is deferred to the end of the frame. The reference is dropped at once, so the
        // slot counts as empty right away.
        foreach(Transform child in m_prefabParentObj.transform)
        {
            Destroy(child.gameObject);
        }

        if(null != m_standChara)
        {
            Destroy(m_standChara.gameObject);
        }
        m_standChara = null;
    }

    public void SetFace(FacePattern pattern)
    {
        if (null == m_standChara)
        {
            return;
        }

        m_standChara.SetFace(pattern);
    }

    public void SetTalkAnim(StoryChara.QueryVoiceVolumeFunc _queryVoiceVolumeFunc)
    {
        if(null == m_standChara)
        {
            return;
        }

        m_standChara.SetTalkVolumeQueryFunc(_queryVoiceVolumeFunc);
    }

	public void PlayAnime(CharaAnime anime)
    {
        if (m_charaAnimDic.ContainsKey(anime))
        {
            m_rootAnimator.SetTrigger(m_charaAnimDic[anime]);
        }

        switch(anime)
        {
            case CharaAnime.None:
                break;
            case CharaAnime.Idle:
            case CharaAnime.SlideIn:
            case CharaAnime.SlideOut:
            case CharaAnime.ZoomIn:
            case CharaAnime.ZoomOut:
            default:
                break;
        }
	}

    public bool IsAnimState(CharaAnime anime)
    {
        // Compares the state name with the trigger string, so it relies on animator states having
        // the same names as their triggers.
        return m_rootAnimator.GetCurrentAnimatorStateInfo(0).IsName(m_charaAnimDic[anime]);
    }

    public bool IsAnimPlayEnd()
    {
        var currentStateInfo = m_rootAnimator.GetCurrentAnimatorStateInfo(0);
        // A normalized time of 1 or more means the current state has reached its end at least
        // once.
        return 1.0f <= currentStateInfo.normalizedTime;
    }

    /// <summary>
    /// An empty slot is never fading.
    /// </summary>
    public bool IsFadeNow()
    {
        if(null == m_standChara)
        {
            return false;
        }
        return m_standChara.IsFadeNow() ;
    }

    //エフェクトを再生するぞ！
    public void PlayEffect(CharaEffect effect, CharaEffectTarget target)
    {
        if(null == m_standChara)
        {
            return;
        }

        bool bMirror = false;
        //右側表示のみMirror(反転)
        if( m_standPos == CharaPos.Right)
        {
            bMirror = true;
        }
        m_standChara.PlayEffect(effect, target,bMirror);
    }

    public bool IsPlayEffect()
    {
        if(null == m_standChara)
        {
            return false;
        }
        return m_standChara.IsPlayEffect();
    }

    public string GetCharaname()
    {
        if(m_standChara == null)
        {
            return string.Empty;
        }
        return m_standChara.CurrentCharaName;
    }

    public bool IsDispEnable()
    {
        if(m_standChara == null)
        {
            return false;
        }
        return m_standChara.GetDispEnable();

    }
}
