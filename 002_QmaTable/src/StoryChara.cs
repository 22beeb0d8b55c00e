/*
 * Shows a standing character portrait. Create loads its prefab by name, and Init records the name
 * and gets a CanvasGroup used for visibility. SetFace picks a base animator trigger. Each frame,
 * Update polls an optional voice-volume callback and switches between the base trigger and its
 * "_talk" variant, firing a trigger only when the choice changes. Hiding can fade the alpha out in
 * a coroutine whose handle drives IsFadeNow. Spawned effects are tracked until they destroy
 * themselves, so IsPlayEffect can report them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using QScript.Function.ADV;

public class StoryChara : MonoBehaviour {

    /// <summary>
    /// Gives the base face trigger for each pattern. The indexer in SetFace throws for any pattern
    /// that is not listed here.
    /// </summary>
    static readonly Dictionary<FacePattern, string> m_faceAnimDic = new Dictionary<FacePattern, string>{
        {FacePattern.Normal,   "normal"},
        {FacePattern.Joy,      "joy"},
        {FacePattern.Happy,    "happy"},
        {FacePattern.Laugh,    "laugh"},
        {FacePattern.Angry,    "angry"},
        {FacePattern.Sad,      "sad"},
        {FacePattern.Bashful,  "bashful"},
        {FacePattern.Serious,  "serious"},
        {FacePattern.Finish,   "finish"},
        {FacePattern.Surprise, "surprise"},
        {FacePattern.BitterSmile, "bitterSmile"},
    };

    [SerializeField]
    Animator m_animator;

    bool m_bTalkAnim;

    FacePattern m_currentFacePattern;
    /// <summary>
    /// The base name set by SetFace, and the exact trigger last fired. While the base name is
    /// empty, no face has been chosen and UpdateTalk does nothing.
    /// </summary>
    string m_lastFaceTriggerBaseName = string.Empty;
    string m_lastFaceTriggerName = string.Empty;
    string m_charaName = string.Empty;

    public delegate int QueryVoiceVolumeFunc();

    CanvasGroup m_canvasGroup;
    Coroutine m_fadeCoroutine;
    QueryVoiceVolumeFunc m_queryVoiceVolume;

    List<StoryCharaEffect> m_activeStoryEffects = new List<StoryCharaEffect>();

    public string CurrentCharaName
    {
        get
        {
            return m_charaName;
        }
    }

    public static StoryChara Create(string charaName)
    {
        string path = "Story/"+Master.ScenarioSceneAssetsAccessor.Find(QmaEnums.ScenarioAssetKind.Character, charaName).asset;
        var assetPrefab = AbUtil.CreateResourceDefault<GameObject>(path);
        if (assetPrefab == null)
        {
            // When the prefab does not load, the fallback character is created instead. Its
            // CurrentCharaName is then the fallback name, not the requested one.
            return Create("村人（男）");
        }

        var standObj = Instantiate(assetPrefab);
        var standChara = standObj.GetComponent<StoryChara>();
        standChara.Init(charaName);
        return standChara;
    }

	void Update ()
    {
        // Effects destroy themselves, and Unity's overloaded null check then matches them. Walking
        // backwards keeps the indices valid while RemoveAt shifts the list.
        for(int i=m_activeStoryEffects.Count-1;0<=i;i--)
        {
            if(null == m_activeStoryEffects[i])
            {
                m_activeStoryEffects.RemoveAt(i);
            }
        }

        if (null != m_queryVoiceVolume)
        {
            int volume = m_queryVoiceVolume();
            // A volume of 1 or more counts as talking; 0 or a negative value shows the
            // closed-mouth face. Example: readings of 0, 3, 5, 0 fire "joy", "joy_talk", nothing,
            // then "joy".
            if (1 <= volume)
            {
                UpdateTalk(true);
            }
            else if (volume < 1)
            {
                UpdateTalk(false);
            }
        }
        else
        {
            // With no callback, the character never shows the talking variant.
            UpdateTalk(false);
        }
    }

    void Init(string charaName)
    {
        m_charaName = charaName;
        m_canvasGroup =
            gameObject.AddComponent<CanvasGroup>() ??
            gameObject.GetComponent<CanvasGroup>();

        // Stops any running fade and drops its handle, so IsFadeNow reports false for the newly
        // set up character.
        this.StopAllCoroutines();
        m_fadeCoroutine = null;
    }


    public void SetFace(FacePattern pattern)
    {
        m_currentFacePattern = pattern;
        m_lastFaceTriggerBaseName = m_faceAnimDic[m_currentFacePattern];
        UpdateTalk(false);
    }

    void UpdateTalk(bool enable)
    {
        if (m_lastFaceTriggerBaseName == null || m_lastFaceTriggerBaseName == string.Empty)
        {
            return;
        }

        string triggerStr = m_lastFaceTriggerBaseName;
        if (enable)
        {
            triggerStr = m_lastFaceTriggerBaseName + "_talk";
        }

        // Triggers are fired only on a change, because Update calls this every frame and would
        // otherwise fire the same trigger again and again.
        if (m_lastFaceTriggerName != triggerStr)
        {
            m_animator.SetTrigger(triggerStr);
        }
        m_lastFaceTriggerName = triggerStr;
    }

    public void SetTalkVolumeQueryFunc(QueryVoiceVolumeFunc _queryVoiceVolume)
    {
        m_queryVoiceVolume = _queryVoiceVolume;
    }


    //表示！
    public void SetDispEnable(bool enable, float fadeTime = 0.0f)
    {
        if (enable)
        {
            m_canvasGroup.alpha = 1.0f;
        }
        else
        {
            if (0 < fadeTime)
            {
                // The handle is kept until the coroutine clears it, so during the fade IsFadeNow
                // is true and GetDispEnable is false.
                m_fadeCoroutine = StartCoroutine(CoFadeOut(fadeTime));
            }
            else
            {
                m_canvasGroup.alpha = 0.0f;
            }
        }
    }

    public bool GetDispEnable()
    {
        if (IsFadeNow())
        {
            return false;
        }
        // Only full opacity counts as shown. A partly faded portrait reports as hidden.
        return 1.0f <= m_canvasGroup.alpha;
    }

    public void PlayEffect(CharaEffect effect, CharaEffectTarget target,bool bMirror)
    {
        // A target with no matching child gives null, and then no effect is spawned.
        Transform targetTransform = GetEffectTargetTransform(target);

        if (null != targetTransform)
        {
            var storyEffect = StoryCharaEffect.Create();
            storyEffect.transform.SetParent(targetTransform,false);
            // The mirror flag must be set before Play, because Play reads it.
            storyEffect.SetIsMirror(bMirror);
            storyEffect.Play(effect);
            m_activeStoryEffects.Add(storyEffect);
        }
    }

    public bool IsPlayEffect()
    {
        return !(0 == m_activeStoryEffects.Count);
    }

    public bool IsFadeNow()
    {
        return !(null == m_fadeCoroutine);
    }

    //PSDから、有効なEFFのTranformを探す。
    public Transform GetEffectTargetTransform(CharaEffectTarget target)
    {
        Transform transform = null;

        switch(target)
        {
            case CharaEffectTarget.HeadOver:
            // Finds a child of the portrait by name, so the prefab must contain these marker
            // objects.
            transform = this.transform.Find("eff_pos_head_over");
            break;
            case CharaEffectTarget.Head:
            transform = this.transform.Find("eff_pos_head");
            break;
            case CharaEffectTarget.Breast:
            transform = this.transform.Find("eff_pos_body");
            break;
        }

        return transform;
    }

    IEnumerator CoFadeOut(float _time)
    {
        // A portrait that is already invisible ends at once and clears its handle.
        if (m_canvasGroup.alpha == 0.0f)
        {
            m_fadeCoroutine = null;
            yield break;
        }

        float startTime = Time.time;
        // The curve is keyed on absolute time, so Evaluate(Time.time) moves from 1 to 0 over
        // [start, start + _time]. Example: started at 10 with a time of 0.5, the alpha is 0.5 at
        // 10.25.
        var curve = AnimationCurve.EaseInOut(startTime, 1.0f, startTime + _time, 0.0f);

        yield return new WaitWhile(() =>
        {
            float currentTime = Time.time - startTime;
            float per = currentTime / _time; //100%にするには時間を何でわればいいか。
            float alpha = curve.Evaluate(Time.time);
            m_canvasGroup.alpha = alpha;

            // Once the elapsed fraction reaches 1, the alpha is forced to exactly 0 and the wait
            // ends.
            if (per >= 1.0f)
            {
                m_canvasGroup.alpha = 0.0f;
                return false;
            }
            return true;
        });
        // One more frame passes before the handle is cleared, so IsFadeNow stays true through it.
        yield return null;
        m_fadeCoroutine = null;
    }
}
