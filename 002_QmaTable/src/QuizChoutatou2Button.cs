/*
 * Drives one answer button of the quiz. It holds its answer text, correct flag and ID, and sizes
 * its collider and sprite from its RectTransform. Press and Cancel tint it and run a push curve
 * that offsets its local position upward. A push resolves it once into a correct or wrong state,
 * with an effect, a sound, a colour and a release curve. While m_choiceStatus is NOT_INPUT, Press,
 * Cancel and the push methods act; once a push resolves it, they all return early.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using static ObjNullChecker;

public class QuizChoutatou2Button : UIBehaviour
{
  [SerializeField, NotNull]
  private BoxCollider2D m_collider = null;
  [SerializeField, NotNull]
  private TextMesh m_textAnswer = null;
  [SerializeField, NotNull]
  private TextMesh m_textName = null;
  [SerializeField, NotNull]
  private QuizChoutatou2RiskTimer m_riskTimer = null;
  [SerializeField, NotNull]
  private GameObject m_objCorrectEffect = null;
  [SerializeField, NotNull]
  private GameObject m_objWrongEffect = null;
  [SerializeField]
  private SpriteRenderer m_buttonSprite = null;
  [SerializeField]
  private AnimationCurve m_curveButtonPush = null;
  [SerializeField]
  private AnimationCurve m_curveButtonRelease = null;
  /// <summary>
  /// The running push animation; every start stops the previous one first, so two coroutines never
  /// write the position at once.
  /// </summary>
  private Coroutine m_coPress = null;

  /// <summary>
  /// Stays -1 until SetButtonID; the scroll assigns the creation index, which survives shuffling.
  /// </summary>
  private int m_buttonID = -1;
  private QuizChoutatou2ButtonEvent m_eventOnClick = new QuizChoutatou2ButtonEvent();
  [SerializeField]
  private Color m_pressColor = default(Color);
  [SerializeField]
  private Color m_correctColor = default(Color);
  [SerializeField]
  private Color m_wrongColor = default(Color);
  /// <summary>
  /// Base position the curves offset from; it is recaptured right before each animation so the
  /// offset is added to the current spot.
  /// </summary>
  private Vector3 m_defaultLocalPosition = Vector3.zero;
  /// <summary>
  /// Captured in OnEnable and restored by Cancel.
  /// </summary>
  private Color m_defaultColor = default(Color);

  public BoxCollider2D Collider { get { return m_collider; } }

  
  private class QuizChoutatou2ButtonEvent : UnityEngine.Events.UnityEvent<QuizChoutatou2Button>
  {
    public QuizChoutatou2ButtonEvent() { }
  }

  public enum CHOICE_STATUS
  {
    NOT_INPUT = 0,
    CORRECT_INIT,
    CORRECT,
    WRONG_INIT,
    WRONG,
  }

  /// <summary>
  /// Leaves NOT_INPUT only through PushWithoutButtonEvent and never returns, so a button resolves
  /// at most once.
  /// </summary>
  private CHOICE_STATUS m_choiceStatus = CHOICE_STATUS.NOT_INPUT;
  private bool m_bIsCorrect = false;

  private void Awake()
  {
    SetAnswerPlayerName(string.Empty);
    m_objCorrectEffect.SetActive(false);
    m_objWrongEffect.SetActive(false);
  }

  private void OnEnable()
  {
    // Read on every enable, so whatever colour the sprite has at that moment becomes the colour
    // Cancel restores.
    m_defaultColor = m_buttonSprite.color;
    m_defaultLocalPosition = transform.localPosition;
  }

  protected override void OnRectTransformDimensionsChange()
  {
    base.OnRectTransformDimensionsChange();

    Resize3DObjects();
  }

  private void Resize3DObjects()
  {
    // Converts UI pixels to world units, e.g. a 200 by 80 rect gives a collider and sprite of 2 by
    // 0.8.
    const float PIXEL_PER_UNIT = 0.01f;

    var rect2d = GetComponent<RectTransform>();

    // 3Dオブジェクトの大きさをUIと合わせる
    m_collider.size = new Vector2(rect2d.rect.width, rect2d.rect.height) * PIXEL_PER_UNIT;

    // スプライトレンダラーも大きさを合わせる
    m_buttonSprite.size = new Vector2(rect2d.rect.width, rect2d.rect.height) * PIXEL_PER_UNIT;
  }

  public void SetButtonID(int id)
  {
    m_buttonID = id;
  }

  public int GetButtonID()
  {
    return m_buttonID;
  }

  /// <summary>
  /// Only an unresolved button reacts: it takes the press colour and plays the push curve from its
  /// current position.
  /// </summary>
  public void Press()
  {
    if (m_choiceStatus != CHOICE_STATUS.NOT_INPUT) { return; }

    m_buttonSprite.color = m_pressColor;
    
    if (m_coPress != null) { StopCoroutine(m_coPress); }
    m_defaultLocalPosition = transform.localPosition;

    m_coPress = StartCoroutine(CoPushAnimation(m_curveButtonPush));
  }

  /// <summary>
  /// Puts colour and position back, then stops the animation; the coroutine only runs between
  /// frames, so the reset is not overwritten.
  /// </summary>
  public void Cancel()
  {
    if (m_choiceStatus != CHOICE_STATUS.NOT_INPUT) { return; }

    m_buttonSprite.color = m_defaultColor;
    transform.localPosition = m_defaultLocalPosition;

    if (m_coPress != null) { StopCoroutine(m_coPress); }
  }

  public void DisableCorrected()
  {
    m_buttonSprite.color = m_correctColor;
  }

  public void DisableWronged()
  {
    m_buttonSprite.color = m_wrongColor;
  }

  /// <summary>
  /// Picks the correct or wrong branch from m_bIsCorrect and moves to the matching *_INIT state,
  /// which blocks further Press, Cancel and push calls. It then plays the release curve. Click
  /// listeners are not called here.
  /// </summary>
  public void PushWithoutButtonEvent()
  {
    if (m_choiceStatus != CHOICE_STATUS.NOT_INPUT) { return; }

    if (GetIsCorrect())
    {
      m_choiceStatus = CHOICE_STATUS.CORRECT_INIT;

      m_objCorrectEffect.SetActive(true);
      SoundPlayer.PlaySe("SD_YES2_S");
      DisableCorrected();
    }
    else
    {
      m_choiceStatus = CHOICE_STATUS.WRONG_INIT;

      m_objWrongEffect.SetActive(true);
      SoundPlayer.PlaySe("SD_NO2");
      DisableWronged();
    }

    if (m_coPress != null) { StopCoroutine(m_coPress); }
    m_defaultLocalPosition = transform.localPosition;

    m_coPress = StartCoroutine(CoPushAnimation(m_curveButtonRelease));
  }

  /// <summary>
  /// The guard is needed because PushWithoutButtonEvent returns silently on a resolved button;
  /// without it, a repeated push would fire the listeners again.
  /// </summary>
  public void PushPlayer()
  {
    if (m_choiceStatus != CHOICE_STATUS.NOT_INPUT) { return; }

    PushWithoutButtonEvent();
    m_eventOnClick.Invoke(this);
  }

  private IEnumerator CoPushAnimation(AnimationCurve curve)
  {
    // The duration is the time of the last key, so the curve needs at least one key.
    float maxTime = curve.keys[curve.length - 1].time;

    yield return Utils.CoWaitTime(maxTime, (elapsedTime) =>
    {
      // The curve value is a local upward offset, e.g. 0.2 at some moment lifts the button 0.2
      // units above the base.
      transform.localPosition = m_defaultLocalPosition + Vector3.up * 1f * curve.Evaluate(elapsedTime);
    });
  }

  /// <summary>
  /// Without fromCurve this is the plain toCurve offset. With one, the offset is
  /// toWeight·to(t)·fromWeight·from(blendTime+t), a product: weights 1, to 0.5 and from 0.4 give
  /// 0.2.
  /// </summary>
  private IEnumerator CoButtonAnimation(AnimationCurve toCurve, AnimationCurve fromCurve = null, float toWeight = 0f, float fromWeight = 0f, float blendTime = 0f)
  {
    m_defaultLocalPosition = transform.localPosition;

    float maxTime = toCurve.keys[toCurve.length - 1].time;

    yield return Utils.CoWaitTime(maxTime, (elapsedTime) =>
    {
      float curveValue = toCurve.Evaluate(elapsedTime);
      if (fromCurve != null)
      {
        curveValue = toWeight * toCurve.Evaluate(elapsedTime) * (fromWeight * fromCurve.Evaluate(blendTime + elapsedTime));
      }
      transform.localPosition = m_defaultLocalPosition + Vector3.up * 1f * curveValue;
    });
  }

  /// <summary>
  /// Listeners receive this button and fire only through PushPlayer.
  /// </summary>
  public void AddOnClickAction(UnityEngine.Events.UnityAction<QuizChoutatou2Button> action)
  {
    m_eventOnClick.AddListener(action);
  }

  public void SetAnswerText(string text)
  {
    m_textAnswer.text = text;
  }

  public string GetAnswerText()
  {
    return m_textAnswer.text;
  }

  public void SetIsCorrect(bool bIsCorrect)
  {
    m_bIsCorrect = bIsCorrect;
  }

  public bool GetIsCorrect()
  {
    return m_bIsCorrect;
  }

  /// <summary>
  /// Toggles only the collider, so hit detection stops while the button stays visible.
  /// </summary>
  public void SetButtonEnable(bool bEnable)
  {
    m_collider.enabled = bEnable;
  }

  /// <summary>
  /// Deactivating the GameObject also stops any coroutine running on it, including the push
  /// animation.
  /// </summary>
  public void SetVisible(bool bEnable)
  {
    gameObject.SetActive(bEnable);
  }

  public void SetButtonInteractable(bool bInteractable)
  {
    m_collider.enabled = bInteractable;
  }

  public CHOICE_STATUS GetChoiceStatus()
  {
    return m_choiceStatus;
  }

  public void SetAnswerPlayerName(string name)
  {
    m_textName.text = name;
  }

  private void OnTriggerEnter(Collider other)
  {

  }

  /// <summary>
  /// Passes this transform as both parent and target; onEnd fires when the countdown runs out.
  /// </summary>
  public void PlayRiskTimer(float time, UnityEngine.Events.UnityAction onEnd)
  {
    m_riskTimer.PlayRiskTimer(time, transform, transform, onEnd);
  }
}
