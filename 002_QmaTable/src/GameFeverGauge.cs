/*
 * Drives a fever gauge with two bars. m_GaugeValue is the target, changed through UpdateGauge and
 * clamped to 0..max. Update steps the displayed value toward the target, switches to fever when
 * the display reaches max and back to normal when it reaches 0, and fills the active bar.
 * CoWaitForGaugeUpdate lets callers wait for the display to catch up.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GameFeverGauge : MonoBehaviour
{
	[SerializeField, Range(0, 100)] private int m_GaugeValue = 0;
	[SerializeField] private Image normalBar;
	[SerializeField] private Image feverBar;
	[SerializeField, Range(1, 100)] private int m_GaugeMax = 100;

	public enum Mode
	{
		Normal,
		Fever,
	}
	private Mode mode;

	private int m_GaugeValueView;

	public uint gaugeValue { get { return (uint)m_GaugeValue; } }
	public uint gaugeMax { get { return (uint)m_GaugeMax; } }

	public void Initialize(uint cur, uint max, bool bFever)
	{
		m_GaugeValue = (int)cur;
		m_GaugeMax = (int)max;
		// The display starts equal to the target, so Initialize shows the state at once without
		// animating.
		m_GaugeValueView = m_GaugeValue;
		this.mode = bFever ? Mode.Fever : Mode.Normal;
		if (mode == Mode.Normal) {
			feverBar.gameObject.SetActive (false);
			normalBar.gameObject.SetActive (true);
		} else {
			feverBar.gameObject.SetActive (true);
			normalBar.gameObject.SetActive (false);
		}
	}

	void Update()
	{
		//ゲージの変更
		if (m_GaugeValueView != m_GaugeValue) {
			const float speed = 300.0f;
			// The per-frame step is truncated to an int: at 60 fps, 300 × 0.0167 gives 5 points
			// per frame. Overshoot is clamped to the target.
			float df = speed * Time.deltaTime;
			if (m_GaugeValue > m_GaugeValueView) {
				m_GaugeValueView += ( int ) df;
				if (m_GaugeValueView > m_GaugeValue) {
					m_GaugeValueView = m_GaugeValue;
				}
			} else {
				m_GaugeValueView -= ( int ) df;
				if (m_GaugeValueView < m_GaugeValue) {
					m_GaugeValueView = m_GaugeValue;
				}
			}
			//モードの変更尾
			if (mode == Mode.Normal) {
				if (m_GaugeValueView >= m_GaugeMax) {
					mode = Mode.Fever;
					feverBar.gameObject.SetActive (true);
					normalBar.gameObject.SetActive (false);
				}
			} else {
				if (m_GaugeValueView == 0) {
					mode = Mode.Normal;
					feverBar.gameObject.SetActive (false);
					normalBar.gameObject.SetActive (true);
				}
			}
		}
		//描画変更
		float value = m_GaugeValueView / (float)gaugeMax;
		if (mode == Mode.Normal) {
			normalBar.fillAmount = value;
		} else {
			feverBar.fillAmount = value;
		}
	}


	public void UpdateGauge(int add)
	{
		m_GaugeValue += add;

		if (m_GaugeValue < 0) {
			m_GaugeValue = 0;
		} else if (m_GaugeValue > gaugeMax) {
			// Clamps to max_value when over it and to 0 when below, so the target stays within
			// 0..m_GaugeMax.
			m_GaugeValue = m_GaugeMax;
		}
	}

    public bool IsFever()
    {
    	return (mode == Mode.Fever);
    }

    /// <summary>
    /// Predicts the mode the gauge will settle in from the target value: fever lasts until the
    /// target is 0, and normal turns to fever only when the target equals max.
    /// </summary>
    public bool IsWillBeFever()
    {
    	if (mode == Mode.Fever) {
    		if (m_GaugeValue == 0) {
    			return false;
    		} else {
    			return true;
    		}
    	} else {
    		if (m_GaugeValue == m_GaugeMax) {
    			return true;
    		} else {
    			return false;
    		}
    	}
    }
	
	// ゲージの増減処理が完了するのを待つコルーチン
	public IEnumerator CoWaitForGaugeUpdate()
	{
		yield return new WaitWhile(() => m_GaugeValueView != m_GaugeValue);
	}
}
