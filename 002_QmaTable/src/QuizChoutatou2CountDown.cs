/*
 * Runs an Animator countdown. PlayCountBegin shows the object and replaces any earlier end
 * callback with one new callback. When layer 0's current state passes normalizedTime 1, Update
 * hides the object, then fires and clears the callback. PlayCountLast sets the "last" trigger at
 * most once for this component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static ObjNullChecker;
using TMPro;

public class QuizChoutatou2CountDown : MonoBehaviour
{
  [SerializeField]
  private TextMeshPro m_tmpCount = null;
  private Animator m_animator;
  private UnityEngine.Events.UnityEvent m_onEndEvent = new UnityEngine.Events.UnityEvent();
  private bool m_bCountedLast;

  private void Awake()
  {
    m_animator = GetComponent<Animator>();
    gameObject.SetActive(false);
  }

  private void Update()
  {
    if (m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
    {
      gameObject.SetActive(false);
      m_onEndEvent.Invoke();
      m_onEndEvent.RemoveAllListeners();
    }
  }

  public void PlayCountBegin(UnityEngine.Events.UnityAction onEndCountAction)
  {
    gameObject.SetActive(true);

    m_onEndEvent.RemoveAllListeners();
    m_onEndEvent.AddListener(onEndCountAction);
  }

  public void PlayCountLast()
  {
    if (m_bCountedLast)
    {
      return;
    }

    gameObject.SetActive(true);

    m_animator.SetTrigger("last");
    m_bCountedLast = true;
  }

  public void StopCountDown()
  {
    m_animator.enabled = false;
  }

  public bool IsCounting()
  {
    return this.gameObject.activeSelf;
  }

  public void AnimationEventOnCount(float time)
  {
    // The cast truncates toward zero, so 2.7 shows as 2.
    m_tmpCount.text = ((int)time).ToString();
  }
}
