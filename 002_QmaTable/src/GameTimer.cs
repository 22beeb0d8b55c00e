/*
 * Shows a GameTimerBase countdown with two optional fill bars, two number texts and an animator.
 * The animator's triggers follow the base's warning and pinch events and the Set and Reset calls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameTimer : GameTimerBase
{
	[SerializeField]
	[Header("GameObject(Optional)")]
	private Image barRight;

	[SerializeField]
	private Image barLeft;

	[SerializeField]
	[ObjNullChecker.NotNull]
	[Header("GameObject")]
	private TMP_Text     secondText;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private TMP_Text     minuteText;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private Animator     animator;


	private void Awake()
	{
		base.Awake();

		WarningEvent.AddListener(() =>
		{
			animator.SetTrigger("half");
		});
		PinchEvent.AddListener(() =>
		{
			animator.SetTrigger("pinch");
		});
	}

	public override void Set(float _time)
	{
		base.Set(_time);
		animator.SetTrigger("default");
	}
	public override void Reset(float? time = null)
	{
		base.Reset(time);
		animator.SetTrigger("healing");
	}
	protected override void Update()
	{
		// IsPlay is read before base.Update runs. The frame in which time runs out, and the base
		// stops the timer, therefore still draws the final values. A timer that was already
		// stopped leaves the display as it is.
		bool wasPlay = IsPlay;
		base.Update();
		if( !wasPlay ) { return; }

		float fillAmount = getFillAmount(NowTime, MaxTime);
		if( barRight != null ) { barRight.fillAmount = fillAmount; }
		if( barLeft  != null ) { barLeft.fillAmount  = fillAmount; }

		// minuteText shows the whole remaining seconds and secondText shows the hundredths, each
		// padded to two digits.
		minuteText.text = string.Format("{0:D2}", RemainTimeSec);
		secondText.text = string.Format("{0:D2}", RemainTimeMSec);
	}
}
