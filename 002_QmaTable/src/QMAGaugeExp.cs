/*
 * Shows an experience bar and a level label built from two QMAGauge images: a base gauge for the
 * current experience and an add gauge for the experience after a pending gain. State lives in
 * m_exp, m_addExp, the level cap and a set of display flags. The exp, add, cap, kind and
 * level-visibility setters end in UpdateDisplay, which reads the level tables chosen by m_expKind
 * and picks a single-gauge, same-level or level-up layout. PlaySetAddExp stores an enumerator that
 * Update steps by hand each frame, animating m_addExp over half a second and raising level-up
 * callbacks and popups as levels are crossed. SetExp, SetAddExp and Clear drop any running
 * animation.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System.Collections;
using static ObjNullChecker;

public class QMAGaugeExp : MonoBehaviour {

    public enum ExpKind : int {
        Common = 0,
        Character
    }

    [SerializeField]
    [NotNull]
    private Transform m_gaugeParent = null;

    [SerializeField]
    [NotNull]
    private QMAGauge m_gaugeBase = null;

    [SerializeField]
    [NotNull]
    private QMAGauge m_gaugeAdd = null;

    [SerializeField]
    [NotNull] [Header("")]
    private TextMeshProUGUI m_textLevel = null;

    [SerializeField]
    [Header("GameObjects(任意)")]
    [UnityEngine.Tooltip("あとxxx表示")]
    private TextMeshProUGUI m_textLestExp = null;

    [SerializeField]
    [Header("GameObjects(任意)")]
    [UnityEngine.Tooltip("▲５などのレベルアップ表示")]
    private TextMeshProUGUI m_textUpLv = null;

    [SerializeField]
    [UnityEngine.Tooltip("レベルアップ表示の位置")]
    private RectTransform m_rtLevelUpPos = null;

    [SerializeField]
    [UnityEngine.Tooltip("レベルアップステータス表示の位置")]
    private RectTransform m_rtLevelUpParamPos = null;

    [SerializeField] [NotNull] [Header("Assets")]
    private GameObject m_prefabLvUp = null;

    [SerializeField] [NotNull]
    private GameObject m_prefabLvUpParam = null;

    private ExpKind m_expKind;

    private uint m_exp;
    /// <summary>
    /// Amount of experience added on top of m_exp; any nonzero value switches the display to the
    /// two-gauge layout.
    /// </summary>
    private uint m_addExp;

    private bool m_bLestExp = false;
    private bool m_bPlayLvUp = false;
    private bool m_bPlayLvUpParam = false;
    private bool m_bPreviewMode = false;

    private GameObject m_objLvUpParam;
    private IEnumerator m_coPlaySetAddExp;

    /// <summary>
    /// When set, the label shows the pre-gain level: m_baseLv in the single-gauge layout, and the
    /// level computed from m_exp in the two-gauge layouts.
    /// </summary>
    private bool m_bLvNowDisp;
    private uint m_baseLv;

    /// <summary>
    /// Defaults to int.MaxValue, and Clear restores it. The cap is compared with the displayed
    /// level to choose the red Max styling, and its table entry bounds how far the experience can
    /// go.
    /// </summary>
    private uint m_levelCap = (uint)int.MaxValue;
    private bool m_bDispLv = true;

    private string m_strLevelUpStatus = string.Empty;
    private string m_strLevelUpStatusName = string.Empty;

    public ExpKind expKind { get { return m_expKind; } }
    public uint exp { get { return m_exp; } }
    public uint addExp { get { return m_addExp; } }
    public uint levelCap { get { return m_levelCap; } }

    public bool setLvNow {
        set { m_bLvNowDisp = value; }
    }

    public uint setBaseLv {
        set { m_baseLv = value; }
    }

    /// <summary>
    /// Loads the thumbnail prefab and instantiates it under parent with worldPositionStays false,
    /// so it takes the parent's local layout. GetComponent returns null if the prefab lacks this
    /// component.
    /// </summary>
    public static QMAGaugeExp CreateThumbnailGauge(Transform parent) {
        var prefabObj = AbUtil.CreateResourceDefault<GameObject>("SceneData/Common/ExpGauge_card_th.prefab");
        var obj = Instantiate(prefabObj, parent, false);
        return obj.GetComponent<QMAGaugeExp>();
    }

    public static QMAGaugeExp CreateGauge(Transform parent) {
        var prefabObj = AbUtil.CreateResourceDefault<GameObject>("SceneData/Common/ExpGauge.prefab");
        var obj = Instantiate(prefabObj, parent, false);
        return obj.GetComponent<QMAGaugeExp>();
    }

    public void SetLvCap(uint _lv) {
        m_levelCap = _lv;
        UpdateDisplay();
    }

    /// <summary>
    /// Drops the running animation first so Update stops stepping it, then zeroes both amounts and
    /// restores the default cap; each of these steps redraws.
    /// </summary>
    public void Clear() {
        m_coPlaySetAddExp = null;
        SetExpInner(0);
        SetAddExpInner(0);
        SetLvCap((uint)int.MaxValue);
        UpdateDisplay();
    }

    public void SetExpKind(ExpKind kind) {
        m_expKind = kind;
        UpdateDisplay();
    }

    public void SetGaugeVisible(bool _visible) {
        m_gaugeParent.gameObject.SetActive(_visible);
    }

    /// <summary>
    /// Zero hides the label; any other amount shows it, so 5 becomes ▲5.
    /// </summary>
    public void SetUpLv(uint upLv) {
        if (null == m_textUpLv) {
            return;
        }
        if (0 == upLv) {
            m_textUpLv.gameObject.SetActive(false);
        } else {
            m_textUpLv.gameObject.SetActive(true);
            m_textUpLv.text = string.Format("▲{0}", upLv);
        }
    }

    public void SetExp(uint exp) {
        m_coPlaySetAddExp = null;
        SetExpInner(exp);
    }

    public void SetAddExp(uint exp) {
        m_coPlaySetAddExp = null;
        SetAddExpInner(exp);
    }

    /// <summary>
    /// Only stores the flag; the label's visibility changes at the next UpdateDisplay.
    /// </summary>
    public void SetDispLestExp(bool bEnable) {
        m_bLestExp = bEnable;
    }

    public void SetDispLevel(bool bEnable) {
        m_bDispLv = bEnable;
        UpdateDisplay();
    }

    public void SetLvUpStatusText(string textParam, string textParamName) {
        m_strLevelUpStatus = textParam;
        m_strLevelUpStatusName = textParamName;
    }

    /// <summary>
    /// This flag, the status flag below and preview mode are read during later level-up playback;
    /// setting them redraws nothing.
    /// </summary>
    public void SetDispPlayLvUp(bool bEnable) {
        m_bPlayLvUp = bEnable;
    }
    public void SetDispPlayLvUpParam(bool bEnable) {
        m_bPlayLvUpParam = bEnable;
    }

    public void SetPreviewMode(bool bEnable) {
        m_bPreviewMode = bEnable;
    }

    /// <summary>
    /// Starts animating the added amount toward addExp, an absolute added amount rather than a
    /// further increment. Calling it again replaces an animation that is still running.
    /// callbackLvUp receives the levels before and after each tick that gains a level.
    /// callbackLvUpStatus receives the start and final levels once the final level is reached.
    /// </summary>
    public void PlaySetAddExp(uint addExp, UnityAction<uint, uint> callbackLvUp = null, UnityAction<uint, uint> callbackLvUpStatus = null, System.Func<bool> querySkipFunc = null) {
        m_coPlaySetAddExp = CoPlaySetAddExp(addExp, callbackLvUp, callbackLvUpStatus, querySkipFunc);
    }

    /// <summary>
    /// Stays true for one frame after the final value is written, because the enumerator yields
    /// once more before it finishes.
    /// </summary>
    public bool IsPlaying() {
        return null != m_coPlaySetAddExp;
    }

    /// <summary>
    /// The enumerator is stepped manually rather than through StartCoroutine, so it advances only
    /// while Update runs, that is, while this component is enabled and active.
    /// </summary>
    private void Update() {
        if (null != m_coPlaySetAddExp) {
            var enableGetNext = m_coPlaySetAddExp.MoveNext();
            if (!enableGetNext) {
                m_coPlaySetAddExp = null;
            }
        }
    }

    /// <summary>
    /// Hides the level-up count and draws the initial state before any setter runs.
    /// </summary>
    private void Awake() {
        SetUpLv(0u);
        UpdateDisplay();
    }

    private void SetExpInner(uint exp) {
        m_exp = exp;
        UpdateDisplay();
    }

    private void SetAddExpInner(uint exp) {
        m_addExp = exp;
        UpdateDisplay();
    }

    /// <summary>
    /// Swaps the two gauges' sibling slots so the base takes the later one, which the UI renders on
    /// top: base 2, add 3 becomes base 3, add 2.
    /// </summary>
    private void SetGaugeFrontBase() {
        var baseIndex = m_gaugeBase.transform.GetSiblingIndex();
        var addIndex = m_gaugeAdd.transform.GetSiblingIndex();
        m_gaugeBase.transform.SetSiblingIndex(Mathf.Max(baseIndex, addIndex));
        m_gaugeAdd.transform.SetSiblingIndex(Mathf.Min(baseIndex, addIndex));
    }

    /// <summary>
    /// Mirror of SetGaugeFrontBase: the add gauge takes the later slot and renders on top.
    /// </summary>
    private void SetGaugeFrontAdded() {
        var baseIndex = m_gaugeBase.transform.GetSiblingIndex();
        var addIndex = m_gaugeAdd.transform.GetSiblingIndex();
        m_gaugeBase.transform.SetSiblingIndex(Mathf.Min(baseIndex, addIndex));
        m_gaugeAdd.transform.SetSiblingIndex(Mathf.Max(baseIndex, addIndex));
    }

    private void SetLestExp(uint exp, bool bIsCapped) {
        if (null == m_textLestExp) {
            return;
        }
        if (bIsCapped) {
            m_textLestExp.color = Color.red;
            m_textLestExp.text = "Max";
        } else {
            m_textLestExp.color = Color.white;
            m_textLestExp.text = string.Format("あと {0}", exp);
        }
    }

    private void SetLv(uint lv, bool bIsCapped) {
        if (bIsCapped) {
            m_textLevel.color = Color.red;
        } else {
            m_textLevel.color = Color.white;
        }

        m_textLevel.text = string.Format("Lv{0}", lv);
    }

    /// <summary>
    /// Each call spawns a new level-up prefab under m_rtLevelUpPos, or under this transform when
    /// none is set.
    /// </summary>
    private void PlayLevelUp() {
        if (!m_bPlayLvUp) {
            return;
        }

        if (m_bPreviewMode) {
            return;
        }

        var objLvUp = Instantiate(m_prefabLvUp);
        if (null != m_rtLevelUpPos) {
            objLvUp.transform.SetParent(m_rtLevelUpPos, false);
        } else {
            objLvUp.transform.SetParent(this.transform, false);
        }
    }

    /// <summary>
    /// Only one status popup exists at a time: the previous one is destroyed before a new one is
    /// created and filled with the text from SetLvUpStatusText.
    /// </summary>
    private void PlayLevelUpStatus() {
        if (!m_bPlayLvUpParam) {
            return;
        }

        if (m_bPreviewMode) {
            return;
        }

        if (null != m_objLvUpParam) {
            Destroy(m_objLvUpParam);
        }

        m_objLvUpParam = Instantiate(m_prefabLvUpParam);
        if (null != m_rtLevelUpParamPos) {
            m_objLvUpParam.transform.SetParent(m_rtLevelUpParamPos, false);
        } else {
            m_objLvUpParam.transform.SetParent(this.transform, false);
        }

        var lvUpParam = m_objLvUpParam.GetComponentInChildren<QMAGaugeExpLvUpParam>();
        if (null != lvUpParam) {
            lvUpParam.TextParam.text = m_strLevelUpStatus;
            lvUpParam.TextParamName.text = m_strLevelUpStatusName;
        }
    }

    /// <summary>
    /// Any nonzero m_addExp selects the two-gauge layout; the label visibility flags are reapplied
    /// after either layout.
    /// </summary>
    private void UpdateDisplay() {
        if (0 == m_addExp) {
            UpdateDisplayNonAdded();
        } else {
            UpdateDisplayAdded();
        }

        m_textLevel.enabled = m_bDispLv;
        if (null != m_textLestExp) {
            m_textLestExp.enabled = m_bLestExp;
        }
    }

    private void UpdateDisplayNonAdded() {
        var level = (uint)1;
        var lvMinExp = (uint)0;
        var lvMaxExp = (uint)0;
        var exp = m_exp;

        if (ExpKind.Common == m_expKind) {
            // Experience is first clamped to the need_exp of the table entry found for the cap.
            // The bar's range then runs from the current level's need_exp to the next entry's
            // need_exp.
            var detailCap = Master.CommonLevelAccessor.FindWithClamp(m_levelCap);
            exp = UtilsMath.Clamp(exp, 0, detailCap.need_exp);
            var detailCommon = Master.CommonLevelAccessor.FindFromExp(exp);
            var detailCommonNext = Master.CommonLevelAccessor.GetNextDetail(exp);

            level = detailCommon.level;
            lvMinExp = detailCommon.need_exp;
            lvMaxExp = detailCommonNext.need_exp;
        } else {
            var detailCap = Master.CharacterLevelAccessor.FindWithClamp(m_levelCap);
            exp = UtilsMath.Clamp(exp, 0, detailCap.need_exp);
            var detailCharacter = Master.CharacterLevelAccessor.FindFromExp(exp);
            var detailCharacterNext = Master.CharacterLevelAccessor.GetNextDetail(exp);

            level = detailCharacter.level;
            lvMinExp = detailCharacter.need_exp;
            lvMaxExp = detailCharacterNext.need_exp;
        }

        // Addの表示を消す
        m_gaugeAdd.image.enabled = false;

        // Levelの最大絶対の有無
        var isCapped = (m_levelCap == level);

        // あとxxx表示
        var lestExpRaw = lvMaxExp - exp;
        // Guards the unsigned subtraction, which would wrap when exp is past lvMaxExp: lvMaxExp
        // 300 with exp 250 gives 50, and with exp 320 gives 0.
        var lestExp = lvMaxExp < exp ? 0 : lestExpRaw;

        // The range is set before the value because the value setter clamps against the current
        // bounds.
        m_gaugeBase.minValue = lvMinExp;
        m_gaugeBase.maxValue = lvMaxExp;
        m_gaugeBase.value = exp;
        SetLestExp(lestExp, isCapped);
        if (m_bLvNowDisp) {
            SetLv(m_baseLv, isCapped);
        } else {
            SetLv(level, isCapped);
        }
        SetGaugeFrontBase();
    }

    private void UpdateDisplayAdded() {
        var level = (uint)1;
        var lvMinExp = (uint)0;
        var lvMaxExp = (uint)0;
        var levelAdded = (uint)1;
        var lvMinExpAdded = (uint)0;
        var lvMaxExpAdded = (uint)0;
        var exp = m_exp;
        var addExp = m_addExp;
        if (ExpKind.Common == m_expKind) {
            var detailCap = Master.CommonLevelAccessor.FindWithClamp(m_levelCap);
            exp = UtilsMath.Clamp(exp, 0, detailCap.need_exp);
            // The after-gain total is capped the same way as the base; the table is then read at
            // both totals to tell whether the gain crosses a level.
            addExp = UtilsMath.Clamp(exp + m_addExp, 0, detailCap.need_exp);

            var detailCommon = Master.CommonLevelAccessor.FindFromExp(exp);
            var detailCommonNext = Master.CommonLevelAccessor.GetNextDetail(exp);
            var detailCommonAdded = Master.CommonLevelAccessor.FindFromExp(addExp);
            var detailCommonAddedNext = Master.CommonLevelAccessor.GetNextDetail(addExp);

            level = detailCommon.level;
            lvMinExp = detailCommon.need_exp;
            lvMaxExp = detailCommonNext.need_exp;
            levelAdded = detailCommonAdded.level;
            lvMinExpAdded = detailCommonAdded.need_exp;
            lvMaxExpAdded = detailCommonAddedNext.need_exp;
        } else {
            var detailCap = Master.CharacterLevelAccessor.FindWithClamp(m_levelCap);
            exp = UtilsMath.Clamp(exp, 0, detailCap.need_exp);
            addExp = UtilsMath.Clamp(exp + m_addExp, 0, detailCap.need_exp);

            var detailCharacter = Master.CharacterLevelAccessor.FindFromExp(exp);
            var detailCharacterNext = Master.CharacterLevelAccessor.GetNextDetail(exp);
            var detailCharacterAdded = Master.CharacterLevelAccessor.FindFromExp(addExp);
            var detailCharacterAddedNext = Master.CharacterLevelAccessor.GetNextDetail(addExp);

            level = detailCharacter.level;
            lvMinExp = detailCharacter.need_exp;
            lvMaxExp = detailCharacterNext.need_exp;
            levelAdded = detailCharacterAdded.level;
            lvMinExpAdded = detailCharacterAdded.need_exp;
            lvMaxExpAdded = detailCharacterAddedNext.need_exp;
        }

        // Addの表示を出す
        m_gaugeAdd.image.enabled = true;

        // Levelの最大絶対の有無
        var isCapped = (m_levelCap == levelAdded);

        // あとxxx表示
        var lestExpRaw = lvMaxExp - exp;
        // isCapped is judged on the level after the gain, while this remaining amount still uses
        // the pre-gain level's upper bound.
        var lestExp = lvMaxExp < exp ? 0 : lestExpRaw;

        // At the same level, both gauges share the current level's range. The add gauge reaches
        // further and the base is drawn over it. For example, range 100..300 with exp 150 and an
        // added total of 200 gives base 0.25 and add 0.5, so only the stretch from 0.25 to 0.5
        // shows the add gauge.
        if (level == levelAdded) {
            // レベルアップしていない場合

            // Baseの表示を出す
            m_gaugeBase.image.enabled = true;

            m_gaugeBase.minValue = lvMinExp;
            m_gaugeBase.maxValue = lvMaxExp;
            m_gaugeBase.value = m_exp;
            m_gaugeAdd.minValue = lvMinExp;
            m_gaugeAdd.maxValue = lvMaxExp;
            m_gaugeAdd.value = addExp;
            SetLestExp(lestExp, isCapped);
            if (m_bLvNowDisp) {
                SetLv(level, isCapped);
            } else {
                SetLv(levelAdded, isCapped);
            }
            SetGaugeFrontBase();
        } else {
            // レベルアップしている場合

            // Baseの表示の有無
            m_gaugeBase.minValue = 0.0f;
            m_gaugeBase.maxValue = 1.0f;
            m_gaugeBase.value = 1.0f;

            // The base gauge was just pinned full on a 0..1 range; it is shown only in preview
            // mode.
            if (m_bPreviewMode) {
                m_gaugeBase.image.enabled = true;
            } else {
                m_gaugeBase.image.enabled = false;
            }
            // After a level-up, the add gauge switches to the new level's range and is placed on
            // top.
            m_gaugeAdd.minValue = lvMinExpAdded;
            m_gaugeAdd.maxValue = lvMaxExpAdded;
            m_gaugeAdd.value = addExp;
            SetLestExp(lestExp, isCapped);
            if (m_bLvNowDisp) {
                SetLv(level, isCapped);
            } else {
                SetLv(levelAdded, isCapped);
            }
            SetGaugeFrontAdded();
        }
    }

    /// <summary>
    /// These level lookups use m_exp and m_exp + addExp directly, without the cap clamp that
    /// UpdateDisplay applies.
    /// </summary>
    private IEnumerator CoPlaySetAddExp(uint addExp, UnityAction<uint, uint> callbackLvUp = null, UnityAction<uint, uint> callbackLvUpStatus = null, System.Func<bool> querySkipFunc = null) {
        float time = 0.5f;
        // Linear from the current added amount to the target over 0.5 seconds.
        AnimationCurve curve = AnimationCurve.Linear(0, m_addExp, time, addExp);

        // 0 になっても見栄えがきれいなので、 1 からスタートさせておく
        var startLv = (uint)1;
        var addedLv = (uint)1;
        if (ExpKind.Common == m_expKind) {
            var detailCommonStart = Master.CommonLevelAccessor.FindFromExp(m_exp);
            var detailCommonAdded = Master.CommonLevelAccessor.FindFromExp(m_exp + addExp);
            startLv = detailCommonStart.level;
            addedLv = detailCommonAdded.level;
        } else {
            var detailCharacterStart = Master.CharacterLevelAccessor.FindFromExp(m_exp);
            var detailCharacterAdded = Master.CharacterLevelAccessor.FindFromExp(m_exp + addExp);
            startLv = detailCharacterStart.level;
            addedLv = detailCharacterAdded.level;
        }

        // Added amount reached on the previous tick; each tick compares the level at m_exp plus
        // this amount with the level at m_exp plus the new value.
        var preAddedExp = m_addExp;
        SetAddExpInner(preAddedExp);

        var coroutine = Utils.CoWaitTime(time, (elapsedTime) => {
            // The uint cast drops the fractional part of the curve value.
            var setAddedExp = (uint)curve.Evaluate(elapsedTime);
            if (!m_bPreviewMode) {
                if (ExpKind.Common == m_expKind) {
                    var detailCommonStart = Master.CommonLevelAccessor.FindFromExp(m_exp + preAddedExp);
                    var detailCommonAdded = Master.CommonLevelAccessor.FindFromExp(m_exp + setAddedExp);
                    // One tick can cross several levels; it then fires callbackLvUp once with both
                    // ends, for example (3, 5), and spawns a single popup.
                    if (detailCommonStart.level < detailCommonAdded.level) {
                        if (null != callbackLvUp) {
                            callbackLvUp(detailCommonStart.level, detailCommonAdded.level);
                        }
                        PlayLevelUp();
                        // The status callback and popup come only on the tick whose level reaches
                        // the final level computed before the animation.
                        if (addedLv == detailCommonAdded.level) {
                            if (null != callbackLvUpStatus) {
                                callbackLvUpStatus(startLv, addedLv);
                            }
                            PlayLevelUpStatus();
                        }
                    }
                } else {
                    var detailCharacterStart = Master.CharacterLevelAccessor.FindFromExp(m_exp + preAddedExp);
                    var detailCharacterAdded = Master.CharacterLevelAccessor.FindFromExp(m_exp + setAddedExp);
                    if (detailCharacterStart.level < detailCharacterAdded.level) {
                        if (null != callbackLvUp) {
                            callbackLvUp(detailCharacterStart.level, detailCharacterAdded.level);
                        }
                        PlayLevelUp();
                        if (addedLv == detailCharacterAdded.level) {
                            if (null != callbackLvUpStatus) {
                                callbackLvUpStatus(startLv, addedLv);
                            }
                            PlayLevelUpStatus();
                        }
                    }
                }
            }
            // Written even in preview mode, so the bar animates there without callbacks or popups.
            SetAddExpInner(setAddedExp);
            preAddedExp = setAddedExp;
        }, querySkipFunc);

        // Update's MoveNext does not descend into a yielded enumerator, so the inner one is
        // stepped here; the final yield adds one more frame before Update clears the field.
        while (coroutine.MoveNext()) { yield return null; }
        yield return null;
    }
}
