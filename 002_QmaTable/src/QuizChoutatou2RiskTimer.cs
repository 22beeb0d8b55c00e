/*
 * Shows a time limit counting down. PlayRiskTimer cancels any running countdown and starts a
 * coroutine that shows the renderers and subtracts frame time each frame. Each frame it writes
 * whole seconds and hundredths. At the end it calls onEndAction and hides again. StopRiskTimer
 * hides without calling the end action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ObjNullChecker;
using TMPro;
using GameObjectExtensions;

public class QuizChoutatou2RiskTimer : MonoBehaviour
{
  private float m_riskTimeCountDown;
  [SerializeField, NotNull]
  private TextMeshPro m_textRiskSec = null;
  [SerializeField, NotNull]
  private TextMeshPro m_textRiskMiliSec = null;
  private Coroutine m_coRiskTimer = null;

  private int m_sec;
  private int m_msec;

  private UnityEngine.Events.UnityEvent m_eventOnEndRiskTimer = new UnityEngine.Events.UnityEvent();

  private void Awake()
  {
    SetVisible(false);
  }

  private void SetVisible(bool bVisible)
  {
    gameObject.SetRendererEnableRecursively(bVisible);
  }

  public void PlayRiskTimer(float time, Transform parent, Transform target, UnityEngine.Events.UnityAction onEndAction)
  {
    if (m_coRiskTimer != null)
    {
      StopRiskTimer();
    }
    m_coRiskTimer = StartCoroutine(CoRiskTimer(time, parent, target, onEndAction));
  }

  public void StopRiskTimer()
  {
    if (m_coRiskTimer != null) { StopCoroutine(m_coRiskTimer); }
    m_coRiskTimer = null;

    SetVisible(false);
  }

  private IEnumerator CoRiskTimer(float time, Transform parent, Transform target, UnityEngine.Events.UnityAction onEndAction)
  {
    SetVisible(true);

    m_riskTimeCountDown = time;
    while (0f < m_riskTimeCountDown)
    {
      m_riskTimeCountDown -= Time.deltaTime;

      int sec = Mathf.Max(0, Mathf.FloorToInt(m_riskTimeCountDown));
      // E.g. 3.456 left gives sec 3 and msec 45, shown as "3" and "45"; on the last frame the
      // value can go negative, and Max clamps the display to 0 and 00.
      int msec = Mathf.Max(0, (int)((m_riskTimeCountDown - sec) * 100f));

      m_sec = sec;
      m_msec = msec;

      m_textRiskSec.text = sec.ToString();
      m_textRiskMiliSec.text = msec.ToString("00");

      yield return null;
    }

    // Runs on the first frame that finds the remaining time at or below zero.
    onEndAction.Invoke();

    SetVisible(false);
  }
}
