/*
 * Drives the fill amount of this object's Image from a value clamped to a min–max range,
 * optionally rounded. Every value write goes through SetValue, which clamps, redraws and raises
 * OnValueChange only when the value really changes. CoExtendValue animates the value along a
 * straight line, frame by frame, and raises the completion event at the end. StartExtendValue runs
 * that animation as a coroutine, or applies the target at once when the object is inactive.
 * SkipExtendValue jumps straight to the target of the most recent animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Image))]
public class QMAGauge : MonoBehaviour {

    [SerializeField] [Header("Parameters")]
    private float m_value;

    [SerializeField]
    private float m_minValue;

    [SerializeField]
    private float m_maxValue;

    [SerializeField]
    private bool m_roundValue;

    public class OnValueChangeEvent : UnityEvent<float> {
    }

    [System.NonSerialized]
    private readonly OnValueChangeEvent m_onValueChangeEvent = new OnValueChangeEvent();

    public class OnValueExtendCompleteEvent : UnityEvent<float> {
    }

    [System.NonSerialized]
    private readonly OnValueExtendCompleteEvent m_onValueExtendCompleteEvent = new OnValueExtendCompleteEvent();
    private Image m_image;
    private Coroutine m_coroutineExtend;
    private Coroutine m_coroutineExtendMulti;
    /// <summary>
    /// Target of the most recent CoExtendValue run, kept so SkipExtendValue can jump straight to
    /// the end.
    /// </summary>
    private float m_extendTraget;

    public OnValueChangeEvent OnValueChange { get { return m_onValueChangeEvent; } }
    public OnValueExtendCompleteEvent OnValueExtendCompleteEnd { get { return m_onValueExtendCompleteEvent; } }

    public Image image {
        get {
            if (null == m_image) {
                m_image = GetComponent<Image>();
            }

            return m_image;
        }
    }

    public float minValue {
        get {
            return m_minValue;
        }

        set {
            m_minValue = value;
            UpdateVisuals();
        }
    }

    public float maxValue {
        get {
            return m_maxValue;
        }

        set {
            m_maxValue = value;
            UpdateVisuals();
        }
    }

    public float value {
        get {
            return m_value;
        }

        set {
            SetValue(value, true);
        }
    }

    public bool roundValue {
        get {
            return m_roundValue;
        }

        set {
            m_roundValue = value;
            UpdateVisuals();
        }
    }

    public void StartExtendValue(float input, float time) {
        StopExtendValue();
        // Coroutines cannot start on an inactive object, so the target is applied at once and
        // completion is still reported.
        if (gameObject.activeInHierarchy) {
            m_coroutineExtend = StartCoroutine(CoExtendValue(input, time));
        } else {
            value = input;
            m_onValueExtendCompleteEvent.Invoke(m_value);
        }
    }

    public IEnumerator CoExtendValue(float input, float time) {
        yield return CoExtendValue(m_value, input, time);
    }

    /// <summary>
    /// Builds a straight line from 'from' to 'to' over 'time' seconds. WaitWhile runs the lambda
    /// once per frame: each frame adds deltaTime, clamps the elapsed time to 'time' and writes the
    /// curve value. When querySkip returns true, the value jumps to 'to' and the wait ends. The
    /// completion event carries 'to', not the clamped value that was stored.
    /// </summary>
    public IEnumerator CoExtendValue(float from, float to, float time, System.Func<bool> querySkip = null) {
        m_extendTraget = to;
        AnimationCurve addCurve = AnimationCurve.Linear(0.0f, from, time, to);
        float elapsedTime = 0.0f;

        yield return new WaitWhile(() => {
            if (null != querySkip && querySkip()) {
                SetValue(to);
                return false;
            }

            elapsedTime += Time.deltaTime;
            elapsedTime = Mathf.Clamp(elapsedTime, 0.0f, time);
            var input = addCurve.Evaluate(elapsedTime);
            SetValue(input);
            return elapsedTime < time;
        });

        m_onValueExtendCompleteEvent.Invoke(to);
    }

    public struct MultiValueSet {
        public float min;
        public float max;
        public float valueFrom;
        public float valueTo;
    }

    public IEnumerator CoExtendValueMulti(MultiValueSet[] valueSets, float time) {
        if (valueSets.Length == 0) {
            yield break;
        }

        // Each segment gets an equal share of the time: three sets over 1.5 seconds run 0.5
        // seconds apiece.
        float timeOne = time / valueSets.Length;
        for (int i = 0; i < valueSets.Length; ++i) {
            // The range is set before the start value because the value setter clamps against the
            // current min and max.
            minValue = valueSets[i].min;
            maxValue = valueSets[i].max;
            value = valueSets[i].valueFrom;
            yield return CoExtendValue(valueSets[i].valueTo, timeOne);
        }
    }

    public void StopExtendValue() {
        if (null != m_coroutineExtend) {
            StopCoroutine(m_coroutineExtend);
            m_coroutineExtend = null;
        }
        if (null != m_coroutineExtendMulti) {
            StopCoroutine(m_coroutineExtendMulti);
            m_coroutineExtendMulti = null;
        }
    }

    public void SkipExtendValue() {
        StopExtendValue();
        // Completion is reported with the stored value, which can differ from the target after
        // clamping or rounding.
        SetValue(m_extendTraget, true);
        m_onValueExtendCompleteEvent.Invoke(m_value);
    }

    private void UpdateVisuals() {
        // Fill is the value's fraction of the range: min 100, max 300, value 150 gives 0.25. When
        // max is not above min, the fill is left unchanged.
        float start = m_maxValue - m_minValue;
        if (0 < start) {
            float value = (m_value - m_minValue) / start;
            image.fillAmount = value;
        }
    }

    private void SetValue(float input, bool sendCallback = true) {
        float newValue = ClampValue(input);

        // An unchanged value returns early, so there is no redraw and no OnValueChange event.
        if (m_value == newValue) {
            return;
        }

        m_value = newValue;

        UpdateVisuals();

        if (sendCallback) {
            m_onValueChangeEvent.Invoke(newValue);
        }
    }

    private float ClampValue(float input) {
        float newValue = Mathf.Clamp(input, minValue, maxValue);

        // Rounding comes after clamping, so with fractional bounds such as 0.3..0.7 an input of
        // 0.6 becomes 1.
        if (roundValue) {
            newValue = Mathf.Round(newValue);
        }
        return newValue;
    }

    /// <summary>
    /// Runs on inspector edits: it keeps min at or below max, rounds the bounds when rounding is
    /// on, and re-clamps the value without raising OnValueChange. UpdateVisuals is called again
    /// because SetValue returns early when the value does not change.
    /// </summary>
    private void OnValidate() {
        m_minValue = Mathf.Min(m_minValue, m_maxValue);
        m_maxValue = Mathf.Max(m_maxValue, m_minValue);

        if (roundValue) {
            m_minValue = Mathf.Round(m_minValue);
            m_maxValue = Mathf.Round(m_maxValue);
        }

        if (gameObject.activeInHierarchy) {
            SetValue(m_value, false);
            UpdateVisuals();
        }
    }
}
