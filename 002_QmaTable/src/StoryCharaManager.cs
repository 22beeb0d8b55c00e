/*
 * Gives scenario commands access to three fixed stage slots (left, right and center), chosen by
 * CharaPos. Awake tells each slot its position, which slots use to mirror effects. SetChara
 * rebuilds a slot with a new character, face and slot animation. TalkChara gives the speaker the
 * voice callback, clears it from the others, zooms the speaker in and zooms out any other slot
 * that is zoomed in. GetChara gives null for Invalid or unknown positions, and only IsAnimPlayEnd
 * guards against that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QScript.Function.ADV;

public class StoryCharaManager : MonoBehaviour
{
    [SerializeField]
    StoryCharaRoot m_charaLeft;      //左！
    [SerializeField]
    StoryCharaRoot m_charaRight; //右！
    [SerializeField]
    StoryCharaRoot m_charaCenter;    //センター！
    StoryCharaRoot[] m_charaList;   

    /// <summary>
    /// Built on first use from the serialized slots in the order left, right, center. Bulk
    /// operations and FindCharaPos lookups follow this order.
    /// </summary>
    StoryCharaRoot[] CharaList
    {
        get
        {
            if (null == m_charaList)
            {
                m_charaList = new StoryCharaRoot[] { m_charaLeft, m_charaRight, m_charaCenter };
            }
            return m_charaList;
        }
    }

    private void Awake()
    {
        m_charaLeft.SetStandPos(CharaPos.Left);
        m_charaCenter.SetStandPos(CharaPos.Center);
        m_charaRight.SetStandPos(CharaPos.Right);
    }

    public void SetChara(string charaName, FacePattern pattern, CharaPos position, CharaAnime anime)
    {
        var charaParent = GetChara(position);
        // Init resets the slot animator and destroys the old character before the new one is
        // created.
        charaParent.Init();
        charaParent.SetEnable(true);
        charaParent.SetChara(charaName);
        charaParent.PlayAnime(anime);
        charaParent.SetFace(pattern);

        if (CharaAnime.ZoomIn == anime)
        {
            // In UI, later siblings draw on top, so a zoomed-in character covers the others and a
            // zoomed-out one goes behind them.
            charaParent.transform.SetAsLastSibling();
            //グループないの最後に。
        }
        else if (CharaAnime.ZoomOut == anime)
        {
            charaParent.transform.SetAsFirstSibling();
        }
    }

    public bool IsAnimPlayEnd(CharaPos position)
    {
        var charaParent = GetChara(position);
        if(null != charaParent)
        {
            return charaParent.IsAnimPlayEnd();
        }
        // An unknown position counts as finished, so a caller waiting on it is not blocked.
        return true;
    }

    public void TalkChara(CharaPos position, StoryChara.QueryVoiceVolumeFunc _queryVoiceVolumeFunc)
    {
        var charaParent = GetChara(position);
        var charaParentOthers = GetCharaOthers(position);

        charaParent.SetTalkAnim(_queryVoiceVolumeFunc);
        for (int i = 0; i < charaParentOthers.Length; i++)
        {
            charaParentOthers[i].SetTalkAnim(null);
        }

        //すでに発言アニメ
        if (charaParent.IsAnimState(CharaAnime.ZoomIn))
        {
            return;
        }

        charaParent.PlayAnime(CharaAnime.ZoomIn);
        charaParent.transform.SetAsLastSibling();

        for (int i = 0; i < charaParentOthers.Length; i++)
        {
            // Only others that are zoomed in are zoomed out, so slots that are idle or sliding
            // keep their animation.
            if (charaParentOthers[i].IsAnimState(CharaAnime.ZoomIn))
            {
                charaParentOthers[i].PlayAnime(CharaAnime.ZoomOut);
            }
        }
    }

    public void TalkCharaClear()
    {
        for (int i = 0; i < CharaList.Length; i++)
        {
            CharaList[i].SetTalkAnim(null);
        }
    }

    public void SetEnable(CharaPos position, bool enable)
    {
        var charaParent = GetChara(position);
        charaParent.SetEnable(enable, 0f);
    }

    public void SetEnableAll(bool enable)
    {
        for (int i = 0; i < CharaList.Length; i++ )
        {
            // The hide fade lasts 0.08 seconds. Showing ignores the fade time and sets full alpha
            // at once.
            CharaList[i].SetEnable(enable, 0.08f);
        }
    }

    public IEnumerator CoWaitCharaFade()
    {
        for (int i = 0; i < CharaList.Length; i++)
        {
            // Waits slot by slot until none is fading. The lambda reads i only while this wait
            // runs, so it checks the current slot.
            yield return new WaitWhile(() =>
            {
                return CharaList[i].IsFadeNow();
            });
        }
    } 

    public void ClearChara(CharaPos position)
    {
        var charaParent = GetChara(position);
        charaParent.ClearChara();
    }

    public void ClearCharaAll()
    {
        for (int i = 0; i < CharaList.Length; i++)
        {
            CharaList[i].ClearChara();
        }
    }

    public void PlayAnim(CharaAnime anime, CharaPos position)
    {
        var charaParent = GetChara(position);
        charaParent.PlayAnime(anime);
    }

    public void PlayEffect(CharaEffect effect, CharaPos position, CharaEffectTarget target)
    {
        var charaParent = GetChara(position);
        charaParent.PlayEffect(effect, target);
    }

    public bool IsAnyCharaEffectPlaying()
    {
        for (int i = 0; i < CharaList.Length; i++)
        {
            if (CharaList[i].IsPlayEffect())
            {
                return true;
            }
        }
        return false;
    }

    ///指定されたキャラの表示している場所を検索します。
    /// 表示されてない・または指定されたキャラがいない場合は「Invalid」が帰ります。
    public CharaPos FindCharaPos(string charaName)
    {
        // Empty and null names never match, even if a slot is empty, because an empty slot's name
        // is string.Empty.
        if(charaName == string.Empty || charaName == null)
        {
            return CharaPos.Invalid;
        }

        // A slot matches only while it is fully shown and not fading, so a character in the middle
        // of hiding gives Invalid.
        if(m_charaLeft.IsDispEnable() && m_charaLeft.GetCharaname() == charaName)
        {
            return CharaPos.Left;
        }
        
        if(m_charaRight.IsDispEnable() && m_charaRight.GetCharaname() == charaName)
        {
            return CharaPos.Right;
        }

        if(m_charaCenter.IsDispEnable() && m_charaCenter.GetCharaname() == charaName)
        {
            return CharaPos.Center;
        }

        return CharaPos.Invalid;
    }

    /// <summary>
    /// 指定されたポジションのキャラを取ります！
    /// </summary>
    StoryCharaRoot GetChara(CharaPos position)
    {
        StoryCharaRoot chara = null;
        switch (position)
        {
            case CharaPos.Right:
                chara = m_charaRight;
            break;
            case CharaPos.Left:
                chara = m_charaLeft;
            break;
            case CharaPos.Center:
                chara = m_charaCenter;
            break;
        }
        return chara;
    }



    private StoryCharaRoot[] GetCharaOthers(CharaPos position)
    {
        var currentChara = GetChara(position);
        // Filters by reference. For Invalid, the current slot is null, so all three slots are
        // returned.
        var otherCharas = Array.FindAll(CharaList, item => item != currentChara);
        return otherCharas;
    } 
}
