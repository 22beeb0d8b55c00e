/*
 * Shows a GameTimerBase countdown through a masked fill, a seconds text, a hundredths text and
 * animator triggers. It also plays a count sound once for each whole second in the last five
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameTimerKokuban : GameTimerBase
{
	[SerializeField]
	[ObjNullChecker.NotNull]
	TextMeshPro m_textSec;

	[SerializeField]
	[ObjNullChecker.NotNull]
	TextMeshPro m_textMSec;

	[SerializeField]
	[ObjNullChecker.NotNull]
	RectMask2DFillAmount m_mask;

	[SerializeField]
	[ObjNullChecker.NotNull]
	Animator     m_animator;

	bool[] bIsCallTimeSe = new bool[6];

	private void Awake()
	{
		base.Awake();

		WarningEvent.AddListener( () =>
		{
			m_animator.SetTrigger("half");
		});
		PinchEvent.AddListener( () =>
		{
			m_animator.SetTrigger("pinch");
		});
	}
	public override void Set(float _time)
	{
		base.Set(_time);
		m_animator.SetTrigger("default");
		UpdateDisp();
	}


	// Update is called once per frame
	protected override void Update()
	{
		base.Update();
		// The display is refreshed every frame, even while stopped, but the count sound only plays
		// while running.
		UpdateDisp();

		if( !IsPlay ){ return; }

		int time = RemainTimeSec;
		// bIsCallTimeSe holds one flag for each remaining whole second from 0 to 5, indexed by
		// RemainTimeSec. Each of those seconds therefore sounds once until Reset clears the flags.
		if ( time <= 5 && !bIsCallTimeSe[time] )
		{
			SoundPlayer.PlaySe( "SD_TIMECOUNT1" );
			bIsCallTimeSe[time] = true;
		}

	}

	//リセット
	public void Reset(float? time = null, bool bRecoverAnim = false)
	{
		base.Reset(time);

		// Clearing the flags lets the count sounds play again after a restart. The healing trigger
		// fires only when bRecoverAnim is true.
		for (int i = 0; i < bIsCallTimeSe.Length; i++)
		{
			bIsCallTimeSe[i] = false;
		}

		if( bRecoverAnim ){ m_animator.SetTrigger("healing"); }

		UpdateDisp();
	}

	//値更新
	private void UpdateDisp()
	{
		//割合
		float fillAmount = getFillAmount(NowTime, MaxTime);
		m_mask.fillAmount= fillAmount;

		int sec = RemainTimeSec;
		m_textSec.text	= string.Format("{0:D1}", sec );
		m_textMSec.text = string.Format("{0:D2}", RemainTimeMSec );
	}
}
