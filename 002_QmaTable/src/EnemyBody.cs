/*
 * Drives one on-screen enemy. CoLoadEnemy replaces the children of prefabRoot with a freshly
 * loaded EnemyDispAep display. Play then starts a motion on that display and adds the matching
 * animator triggers, sounds, particle effects and material fades. Update polls IsPlayEnd each
 * frame to send finished motions back to Loop, to resume the motion that preceded a CutIn, or to
 * hide the display after Destroy, DestroyMulti or Escape. Play sets bChangeAnimeCurrentFrame and
 * LateUpdate clears it, so a motion started this frame is not reported finished within that frame.
 * Play, PlayEffect and PlayEffectLoop all read m_enemyobj, so a display must be loaded first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Anima2D;
using System;

public class EnemyBody : MonoBehaviour
{
    /// <summary>
    /// Motions passed to Play. Update handles CutIn, Loop, the destroy kinds and Escape specially;
    /// every other value falls back to Loop once its motion ends.
    /// </summary>
    public enum Anime
    {
        CutIn = 0,

        In,
        InMulti,

        Loop,

        Attack,
        Change,

        Damage,
        Destroy,
        DestroyMulti,
        Escape,
    }

    /// <summary>
    /// Effects callers ask for. PlayEffect maps each one to a OneShotEffectInner key by kind, and
    /// for Appear also by rarity.
    /// </summary>
    public enum OneShotEffect
    {
        Appear,
        Destroy,
        DestroyMulti,
        Escape,
        CounterInvalid,
        Anticipation,
    };

    public enum Kind
    {
        Zako = 0,
        Boss,
    };

    /// <summary>
    /// Rarity is read only when choosing the Appear effect.
    /// </summary>
    public enum Rarity
    {
        Normal = 0,
        Rare,
    };

    public enum LoopEffect
    {
        Anger,
    };

    /// <summary>
    /// Both start at Loop. Play shifts currentAnime into prevAnime, and Update replays prevAnime
    /// when a CutIn ends.
    /// </summary>
    private Anime currentAnime = Anime.Loop;
    private Anime prevAnime = Anime.Loop;

    private EnemyDispBase m_enemyobj;
    /// <summary>
    /// True only between a Play call and the next LateUpdate; IsPlayEnd returns false while it is
    /// set.
    /// </summary>
    private bool bChangeAnimeCurrentFrame = false;

    private Kind m_kind;
    private Rarity m_rarity;

    /// <summary>
    /// Position of the destroy locator, captured when Play starts Destroy, DestroyMulti or Escape.
    /// GetDestroyEffectPosition returns it when no display is loaded, and it stays Vector3.zero
    /// until the first capture.
    /// </summary>
    private Vector3 m_destroyPos = Vector3.zero;

    /// <summary>
    /// Resource path for each inner one-shot effect. Invalid is only the unset starting value in
    /// PlayEffect and has no path here.
    /// </summary>
    private static readonly Dictionary<OneShotEffectInner, string> m_dictOneShotEffect =
        new Dictionary<OneShotEffectInner, string>()
        {
            {OneShotEffectInner.AppearZako, "Prefab/ef/ef_enemyIn" },
            {OneShotEffectInner.AppearZakoRare, "Prefab/ef/ef_enemyIn_rare"},
            {OneShotEffectInner.AppearBoss, "Prefab/ef/ef_enemyIn_boss"},
            {OneShotEffectInner.AppearBossRare, "Prefab/ef/ef_enemyIn_boss_rare"},
            {OneShotEffectInner.DestroyZako, "Prefab/ef/ef_enemyDestroy"},
            {OneShotEffectInner.DestroyBoss, "Prefab/ef/ef_enemyDestroy_boss"},
            {OneShotEffectInner.DestroyEnemyMulti, "SceneData/GamePlay/Multi/prefab/Multi_destroy.prefab"},
            {OneShotEffectInner.Escape, "SceneData/GamePlay/Multi/prefab/Multi_escape.prefab"},
            {OneShotEffectInner.CounterInvalidZako, "Prefab/sk/sk_chainStop"},
            {OneShotEffectInner.CounterInvalidBoss, "Prefab/sk/sk_chainStop_boss"},
            {OneShotEffectInner.AnticipationZako, "Prefab/ef/ef_anticipation"},
            {OneShotEffectInner.AnticipationBoss, "Prefab/ef/ef_anticipation_boss"},
        };
    /// <summary>
    /// The Continue variants are chosen when an Anger object already exists, so a replay swaps in
    /// the looping version instead of the starting one.
    /// </summary>
    private static readonly Dictionary<LoopEffectInner, string> m_dictLoopEffect =
        new Dictionary<LoopEffectInner, string>()
        {
            {LoopEffectInner.AngerZako, "Prefab/ef/ef_enemyAnger" },
            {LoopEffectInner.AngerZakoContinue, "Prefab/ef/ef_enemyAnger_loop" },
            {LoopEffectInner.AngerBoss, "Prefab/ef/ef_enemyAnger_boss" },
            {LoopEffectInner.AngerBossContinue, "Prefab/ef/ef_enemyAnger_boss_loop" },
        };

    enum LoopEffectInner
    {
        Invalid = -1,
        AngerZako,
        AngerZakoContinue,
        AngerBoss,
        AngerBossContinue,
    };

    enum OneShotEffectInner
    {
        Invalid = -1,
        AppearZako,
        AppearZakoRare,
        AppearBoss,
        AppearBossRare,
        DestroyZako,
        DestroyBoss,
        DestroyEnemyMulti,
        Escape,
        CounterInvalidZako,
        CounterInvalidBoss,
        AnticipationZako,
        AnticipationBoss,
    };

    /// <summary>
    /// Holds at most one live loop object per LoopEffect. An entry may exist with a null value,
    /// which IsEffectLoopExist treats as absent.
    /// </summary>
    private Dictionary<LoopEffect, GameEffectLoop> m_dictLoopEffectObj = new Dictionary<LoopEffect, GameEffectLoop>();

    [SerializeField, ObjNullChecker.NotNull, Header("GameObjects")] private Canvas canvas;
    [SerializeField, ObjNullChecker.NotNull] private Transform prefabRoot;
    [SerializeField, ObjNullChecker.NotNull] private Transform effectRoot;
    [SerializeField, ObjNullChecker.NotNull] private Animator rootAnimator;
    [SerializeField, ObjNullChecker.NotNull] private Animator prefabRootAnimator;
    [SerializeField, ObjNullChecker.NotNull, Header("Assets")] private Material flashableMaterial;

    public Kind kind {
        get {
            return m_kind;
        }
        set {
            m_kind = value;
        }
    }

    public bool isBoss
    {
        get
        {
            return m_kind == Kind.Boss;
        }
    }

    public Rarity rarity
    {
        get
        {
            return m_rarity;
        }
        set
        {
            m_rarity = value;
        }
    }

    /// <summary>
    /// Removes placeholder children named Dummy at start. Unity carries out Destroy at the end of
    /// the frame, not immediately.
    /// </summary>
    void Awake()
    {
        //[Dummy]となっているプレハブがあれば削除する
        foreach (Transform child in prefabRoot)
        {
            if (child.name == "Dummy")
            {
                Destroy(child.gameObject);
            }
        }
    }

	void Update ()
    {
        switch (currentAnime)
        {
            case Anime.CutIn:
                // Example: from Loop, Play(CutIn) stores prevAnime = Loop. When the cut-in
                // finishes, Play(Loop) runs, so Loop's extras (the alpha1 trigger and the Anger
                // refresh) apply again.
                if (IsPlayEnd())
                {
                    Play(prevAnime);
                }
                break;
            case EnemyBody.Anime.Loop:
               // Loop終わらないから何もしない
                break;
            case EnemyBody.Anime.Destroy:
            case EnemyBody.Anime.DestroyMulti:
                // The display is only hidden after a destroy motion, not unloaded, so m_enemyobj
                // stays set.
                if (IsPlayEnd())
                {
                    m_enemyobj.SetVisible(false);
                }
                break;
	        // Escape hides the display on the first Update after Play, without waiting for its
	        // motion to end.
	        case EnemyBody.Anime.Escape:
	            m_enemyobj.SetVisible(false);
	            break;
            // Covers In, InMulti, Attack, Change and Damage: each plays once and then falls back
            // to Loop.
            default:
                if (IsPlayEnd())
                {
                    Play(Anime.Loop);
                }
                break;
        }
	}

    void LateUpdate()
    {
        bChangeAnimeCurrentFrame = false;
    }


    /// <summary>
    /// StartCoroutine runs CoLoadEnemy up to its first yield at once, so m_enemyobj is replaced
    /// before this returns. The load itself finishes over later frames.
    /// </summary>
    public void LoadEnemy(string prefabDir)
    {
        StartCoroutine(CoLoadEnemy(prefabDir));
    }

    public void Play(Anime anime)
    {
        m_enemyobj.PlayMotion(anime);

        // 追加演出
        switch (anime)
        {
            case Anime.CutIn:
                break;

            case Anime.In:
                // PlayEffect also sets the in_zako or in_boss trigger for Appear.
                PlayEffect(OneShotEffect.Appear);
                // Resets the shared flash material so flash or alpha values left by an earlier
                // damage flash or fade-out do not carry over into the entrance.
                InitFlashMaterial();
                SoundPlayer.PlaySe("SD_DAN_B_ARRIVE");
                StartCoroutine(CoPlayFadeIn());
                break;

            // Same as In but without the Appear particle effect; the multi-variant trigger is
            // chosen here by kind instead.
            case Anime.InMulti:
                InitFlashMaterial();
                SoundPlayer.PlaySe("SD_DAN_B_ARRIVE");
                StartCoroutine(CoPlayFadeIn());
                if (kind == Kind.Zako)
                {
                    prefabRootAnimator.SetTrigger("in_zako_Multi");
                }
                else
                {
                    prefabRootAnimator.SetTrigger("in_boss_Multi");
                }
                break;

            // Anger is recreated only if it already exists, which makes PlayEffectLoop pick the
            // Continue variant.
            case Anime.Loop:
                prefabRootAnimator.SetTrigger("alpha1");
                if(IsEffectLoopExist(LoopEffect.Anger))
                {
                    PlayEffectLoop(LoopEffect.Anger);
                }
                break;

            case Anime.Attack:
                prefabRootAnimator.SetTrigger("alpha1");
                // The particles stop but the Anger object is kept, unlike the destroy branch
                // below, which destroys it.
                StopEffectLoop(LoopEffect.Anger);
                break;

            case Anime.Damage:
                prefabRootAnimator.SetTrigger("alpha1");
                rootAnimator.SetTrigger("damage");
                StartCoroutine(PlayFlash());
                break;

            case Anime.Destroy:
            case Anime.DestroyMulti:
            case Anime.Escape:
                // The destroy locator position is saved so GetDestroyEffectPosition can still
                // report it. This component's own transform stands in when the display has no such
                // locator.
                Transform locator = m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectDestroy);
                if (null == locator) {
                    locator = transform;
                }
                m_destroyPos = locator.position;
                prefabRootAnimator.SetTrigger("alpha0");
                OneShotEffect effect = OneShotEffect.Destroy;
                if (anime == Anime.DestroyMulti)
                {
                    effect = OneShotEffect.DestroyMulti;
                } else if (anime == Anime.Escape) {
                    effect = OneShotEffect.Escape;
                }
                PlayEffect(effect);
                DestroyEffectLoop(LoopEffect.Anger);
                StartCoroutine(CoPlayFadeOut());
                break;
        }

        // Bookkeeping runs after the extras, so the code above still sees the previous
        // currentAnime.
        prevAnime = currentAnime;
        currentAnime = anime;
        bChangeAnimeCurrentFrame = true;
    }

    public bool IsPlayEnd()
    {
        // With nothing loaded, every motion counts as finished.
        if (null == m_enemyobj)
        {
            return true;
        }

        // アニメーション切り替わった瞬間は再生終了と判定しない
        if (bChangeAnimeCurrentFrame)
        {
            return false;
        }

        // Tells the display whether a destroy-type motion is running, so it can apply its own end
        // check for those.
        bool bDestroyNow = currentAnime == Anime.Destroy
                        || currentAnime == Anime.DestroyMulti
                        || currentAnime == Anime.Escape;

        return m_enemyobj.IsMotionPlayEnd(bDestroyNow);
    }

    public Anime GetCurrentAnime()
    {
        return currentAnime;
    }

    /// <summary>
    /// Returns the display's hit locator. It falls back to this component's transform when no
    /// display or locator exists, so a parent is still returned.
    /// </summary>
    public Transform GetHitEffectTransform()
    {
        if (null == m_enemyobj)
        {
            return gameObject.transform;
        }

        Transform tran = m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectHit);

        if (null == tran)
        {
            tran = transform;
        }

        return tran;
    }

    public Vector3 GetDestroyEffectPosition()
    {
        if (null == m_enemyobj)
        {
            return m_destroyPos;
        }

        Transform tran = m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectDestroy);

        if (null == tran)
        {
            tran = transform;
        }

        return tran.position;
    }

    public void AddAnimationEvents(AnimationEvent.EventCallback cb)
    {
        m_enemyobj.AddAnimationEvents(cb);
    }
        
    public void DestroyEffectLoop(LoopEffect _effect)
    {
        if (!IsEffectLoopExist(_effect))
        {
            return;
        }

        // Only the object is destroyed; the dictionary entry is left in place, and the next
        // PlayEffectLoop overwrites it.
        m_dictLoopEffectObj[_effect].Destroy();
    }

    public void StopEffectLoop(LoopEffect _effect)
    {
        if (!IsEffectLoopExist(_effect))
        {
            return;
        }

        m_dictLoopEffectObj[_effect].StopParticles();
    }


    public bool IsEffectLoopExist(LoopEffect _effect)
    {
        if (!m_dictLoopEffectObj.ContainsKey(_effect))
        {
            return false;
        }

        if (null == m_dictLoopEffectObj[_effect])
        {
            return false;
        }

        return true;
    }

    //-----------------エフェクト再生系-----------------
    public void PlayEffectLoop(LoopEffect _effect)
    {
        LoopEffectInner innerEffect = LoopEffectInner.Invalid; 
        Transform parentTransform = null;

        switch (_effect)
        {
            case LoopEffect.Anger:
                parentTransform = m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectDestroy);
                // This check runs before the old object is destroyed below, so an existing Anger
                // selects the Continue path.
                bool bExistAnger = IsEffectLoopExist(_effect);

                if (kind == Kind.Zako)
                {
                    innerEffect = bExistAnger ? LoopEffectInner.AngerZakoContinue : LoopEffectInner.AngerZako;
                }
                else
                {
                    innerEffect = bExistAnger ? LoopEffectInner.AngerBossContinue : LoopEffectInner.AngerBoss;
                }

                break;
        }

        string effectName = m_dictLoopEffect[innerEffect];
        if (!m_dictLoopEffectObj.ContainsKey(_effect))
        {
            m_dictLoopEffectObj.Add(_effect, null);
        }

        // Any previous object for this effect is destroyed before its replacement is created,
        // which keeps one object per key.
        DestroyEffectLoop(_effect);

        m_dictLoopEffectObj[_effect] = GameEffectLoop.CreateSingle(effectName, base.transform, parentTransform);
    }


    public GameEffect PlayEffect(OneShotEffect _effect)
    {
        OneShotEffectInner enumEffect = OneShotEffectInner.Invalid;        //今回再生するエフェクトのenum
        Transform parentTransform = null;                   //エフェクトのポジション

        {
            switch (_effect)
            {
                case OneShotEffect.Anticipation:
                    parentTransform = m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectHit);
                    // Example: a Boss gets AnticipationBoss at its hit locator.
                    enumEffect = (kind == Kind.Zako) ? OneShotEffectInner.AnticipationZako : OneShotEffectInner.AnticipationBoss; 
                    break;

                case OneShotEffect.CounterInvalid:
                    parentTransform = m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectDestroy);
                    enumEffect = (kind == Kind.Zako) ? OneShotEffectInner.CounterInvalidZako : OneShotEffectInner.CounterInvalidBoss;
                    break;

                case OneShotEffect.Appear:
                    // 登場演出
                    parentTransform = this.m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectIn);

                    if (kind == Kind.Zako)
                    {
                        prefabRootAnimator.SetTrigger("in_zako");
                        // Example: a Zako with Rarity.Rare plays AppearZakoRare after the in_zako
                        // trigger.
                        enumEffect = (rarity == Rarity.Normal) ? OneShotEffectInner.AppearZako : OneShotEffectInner.AppearZakoRare;
                    }
                    else
                    {
                        prefabRootAnimator.SetTrigger("in_boss");
                        enumEffect = (rarity == Rarity.Normal) ? OneShotEffectInner.AppearBoss : OneShotEffectInner.AppearBossRare;
                    }
                    break;

                case OneShotEffect.Destroy:
                    // 消滅演出
                    parentTransform = this.m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectDestroy);
                    if (kind == Kind.Zako)
                    {
                        SoundPlayer.PlaySe("SD_M_VANISH1");
                        prefabRootAnimator.SetTrigger("destroy_zako");
                        enumEffect = OneShotEffectInner.DestroyZako;
                    }
                    else
                    {
                        SoundPlayer.PlaySe("SD_M_VANISH2");
                        prefabRootAnimator.SetTrigger("destroy_boss");
                        enumEffect = OneShotEffectInner.DestroyBoss;
                    }
                    break;
                // Both kinds use the shared multi destroy effect at the hit locator; only the
                // sound and the trigger differ by kind.
                case OneShotEffect.DestroyMulti:
                    // 消滅演出
                    parentTransform = this.m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectHit);
                    if (kind == Kind.Zako)
                    {
                        SoundPlayer.PlaySe("SD_M_VANISH1");
                        prefabRootAnimator.SetTrigger("destroy_zako");
                    }
                    else
                    {
                        SoundPlayer.PlaySe("SD_M_VANISH2");
                        prefabRootAnimator.SetTrigger("destroy_boss");
                    }
                    enumEffect = OneShotEffectInner.DestroyEnemyMulti;
                    break;
                // Escape plays no sound and sets no trigger; it only spawns its effect at the hit
                // locator.
                case OneShotEffect.Escape:
                    // 消滅演出
                    parentTransform = this.m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectHit);
                    enumEffect = OneShotEffectInner.Escape;
                    break;
                default:
                    break;
            }
        }

        string effectName = m_dictOneShotEffect[enumEffect];
        // A missing locator falls back to this transform. The chosen locator's position and
        // rotation are passed to the effect.
        if (null == parentTransform)
        {
            parentTransform = transform;
        }

        return GameEffect.CreateSingle(effectName, transform, parentTransform.position, parentTransform.rotation, null);
    }

    /// <summary>
    /// 全回想の演出再生
    /// </summary>
    public IEnumerator PlayAppearMulti(uint[] fragmentsId)
    {
        // 通常と同じように鬼の演出を再生
        Play(Anime.InMulti);

        Transform inLocator = m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectIn);

        // One fragment id plays the Zako in-effect at the in locator. Four ids play the Boss
        // in-effect at the destroy locator's position with the in locator's rotation. Any other
        // count adds nothing beyond Play(InMulti). Both effects receive the canvas's parent
        // transform, and this coroutine waits for them.
        if (fragmentsId.Length == 1)
        {
            yield return GameEffects.GameEffectManager.PlayMultiZakoIn3DEffect(canvas.transform.parent, fragmentsId[0], inLocator.position, inLocator.rotation);
        }
        else if (fragmentsId.Length == 4)
        {
            Vector3 destroyPos = m_enemyobj.GetLocator(EnemyDispBase.Locator.EffectDestroy).position;
            yield return GameEffects.GameEffectManager.PlayMultiBossIn3DEffect(canvas.transform.parent, fragmentsId, destroyPos, inLocator.rotation);
        }
    }

    /// <summary>
    /// Only Animators on active objects under prefabRoot are found, since GetComponentsInChildren
    /// skips inactive ones by default.
    /// </summary>
    public void SetAllAnimatorEnable(bool bEnable)
    {
        Animator[] animators = prefabRoot.GetComponentsInChildren<Animator>();
        for (int i = 0; i < animators.Length; i++)
        {
            animators[i].enabled = bEnable;
        }
    }

    public UnityEngine.Transform GetSkillEffectParent()
    {
        return effectRoot;
    }

    public IEnumerator CoLoadEnemy(string prefabDir)
    {
        // 現在のプレハブがあれば削除する
        foreach (Transform child in prefabRoot)
        {
            // Destroy is deferred to the end of the frame, so the old children still exist while
            // the new display begins loading into the same root.
            Destroy(child.gameObject);
        }

        m_enemyobj = new EnemyDispAep();
        yield return m_enemyobj.CoLoadEnemy(prefabDir, prefabRoot.transform);
        // The flash material is handed to the display only after its load coroutine has finished.
        m_enemyobj.SetFlashMaterial(flashableMaterial);

        // One extra frame passes before the load counts as done.
        yield return null;
    }

    private void InitFlashMaterial()
    {
        if( flashableMaterial == null )
        {
            return;
        }

        // The material is an asset reference, so these values reach every renderer that shares it.
        flashableMaterial.SetFloat("_ColorFlash", 0.0f);
        flashableMaterial.SetFloat("_Alpha", 1.0f);
    }

    // ダメージを受けたときの光る処理
    private IEnumerator PlayFlash()
    {
        GameObject currentGo = prefabRoot.gameObject;

        if (null == currentGo)
        {
            yield break;
        }

        // Rigs with a PoseManager are flashed through SpriteMeshInstance shared materials;
        // otherwise UI Image materials are used.
        var poseManager = currentGo.GetComponentInChildren<PoseManager>();
        if (poseManager == null)
        {
            yield return CoPlayFlash<Image>(image => image.material);
            
        }
        else
        {
            yield return CoPlayFlash<SpriteMeshInstance>(sprite => sprite.sharedMaterial);
        }
    }

    private IEnumerator CoPlayFlash<T>(Func<T, Material> getMaterialFunc)
        where T : class
    {
        GameObject currentGo = prefabRoot.gameObject;

        if (null == currentGo)
        {
            yield break;
        }

        float flashColor = 0.75f;
        T[] images = currentGo.GetComponentsInChildren<T>();

        foreach (var image in images)
        {
            // Only renderers whose material is named EnemyBodyFlashable are touched.
            if (getMaterialFunc(image).name.Equals("EnemyBodyFlashable"))
            {
                getMaterialFunc(image).SetFloat("_ColorFlash", flashColor);
            }
        }

        yield return new WaitForSeconds(0.05f);

        float fadeColorCounter = 0.0f;
        float fadeColorTime = 0.3f;

        // After a 0.05 s hold, the flash fades linearly from 0.75 to 0 over 0.3 s. Example: 0.15 s
        // into the fade gives 0.375, and times past 0.3 clamp to 0.
        var curve = AnimationCurve.Linear(0.0f, flashColor, fadeColorTime, 0.0f);
        // The predicate runs once per frame. It advances the fade and ends the wait once the
        // counter reaches 0.3.
        yield return new WaitWhile(() =>
        {
            fadeColorCounter += Time.deltaTime;

            foreach (var image in images)
            {
                if (getMaterialFunc(image).name.Equals("EnemyBodyFlashable"))
                {
                    getMaterialFunc(image).SetFloat("_ColorFlash", curve.Evaluate(fadeColorCounter));
                }
            }

            return fadeColorCounter < fadeColorTime;
        });
    }

    private IEnumerator CoPlayFadeOut()
    {
        // Runs until the CanvasGroup alpha drops to 0.005 or below.
        yield return CoPlayFade(alpha => (alpha > 0.005f));
    }

    private IEnumerator CoPlayFadeIn()
    {
        // Runs until the CanvasGroup alpha reaches 0.99.
        yield return CoPlayFade(alpha => (alpha < 0.99f));
    }

    private delegate bool FadeBreakFunc(float alpha);

    private IEnumerator CoPlayFade(FadeBreakFunc func)
    {
        GameObject currentGo = prefabRoot.gameObject;

        if (null == currentGo)
        {
            yield break;
        }

        // Never changes alpha itself. Each frame it copies the CanvasGroup alpha into the
        // flashable sprite materials and ends when func returns false, so the alpha has to be
        // moved elsewhere, for example by the animator triggers set in Play.
        CanvasGroup cg = prefabRoot.GetComponent<CanvasGroup>();
        // Only SpriteMeshInstance renderers receive the alpha; UI Image renderers are not updated
        // here.
        var sprites = currentGo.GetComponentsInChildren<SpriteMeshInstance>();

        yield return new WaitWhile(() =>
        {
            foreach (var sprite in sprites)
            {
                if (sprite.sharedMaterial.name.Equals("EnemyBodyFlashable"))
                {
                    sprite.sharedMaterial.SetFloat("_Alpha", cg.alpha);
                }
            }

            return func(cg.alpha);
        });
    }
}
