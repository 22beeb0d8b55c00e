/*
 * Counts elapsed time each frame up to a set total and reports the share of time still left. Set
 * loads a total and leaves the timer stopped. Play and Stop switch it on and off. Reset restarts
 * counting from a given elapsed time and starts running at once. While running, Update fires the
 * warning event and then the pinch event, each once until the next Set or Reset, as the remaining
 * share falls below their rates. At zero it calls the timeout callback and stops.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameTimerBase : MonoBehaviour
{
	//コールバック
	public delegate void TimeoutCallback();
	private TimeoutCallback timeoutEvent;

	//発報時間率
	[SerializeField]
	private float warningRate = 0.5f;//50%経過
	[SerializeField]
	private float pinchRate   = 0.2f;//80%経過


	//総時間
	private float maxTime;
	//経過時間
	private float nowTime;
	//再生中フラグ
	private bool isPlay;
	//発報フラグ
	private bool warningEventFlg;
	private bool pinchEventFlg;
	//イベント
	private UnityEvent warningEvent = new UnityEvent();
	private UnityEvent pinchEvent   = new UnityEvent();
	//タイムアップフラグ
	private bool isTimeup;

	//Property
	public float WarningRate { get{ return warningRate; } set{ warningRate = value; } }
	public float PinchRate   { get{ return pinchRate;   } set{ pinchRate   = value; } }
	//残り時間
	public float RemainTime    { get { return maxTime-nowTime; } }
	public int   RemainTimeSec { get { return UtilsMath.FloorToIntParam(RemainTime); } }
	public int   RemainTimeMSec
	{
		// Takes the part of the remaining time beyond its whole seconds and scales it by 100 to
		// get hundredths.
		get { return UtilsMath.FloorToIntParam((RemainTime-RemainTimeSec)*100); }
	}
	//経過時間
	public float ElapsedTime   { get{ return nowTime; } }
	//コールバック
	public TimeoutCallback TimeoutEvent { get{ return timeoutEvent; } set{ timeoutEvent = value; } }
	public UnityEvent WarningEvent { get { return warningEvent; } }
	public UnityEvent PinchEvent   { get { return pinchEvent; } }

	public bool IsTimeUp { get { return isTimeup; } }
	public float MaxTime { get { return maxTime; } }
	public float NowTime { get { return nowTime; } }
	public bool IsPlay   { get { return isPlay; }  }


	// Use this for initialization
	protected virtual void Awake()
	{
	}

	// Set Timer
	public virtual void Set(float _time)
	{
		maxTime          = _time;
		nowTime          = 0.0f;
		isPlay           = false;
		isTimeup         = false;
		warningEventFlg  = false;
		pinchEventFlg    = false;
	}

	//Play
	public virtual void Play()
	{
		isPlay = true;
	}

	public virtual void Stop()
	{
		isPlay = false;
	}
	public virtual void Reset( float? time = null )
	{
		// A null time restarts from zero. A value sets the elapsed time directly, so Reset(4) on a
		// 10-second timer leaves 6 seconds.
		nowTime         = time==null ? 0f : time.Value;
		isPlay          = true;
		isTimeup        = false;
		warningEventFlg = false;
		pinchEventFlg   = false;
	}

	// Update is called once per frame
	protected virtual void Update()
	{
		if( !isPlay ){ return; }

		nowTime += Time.deltaTime;
		// Clamping keeps RemainTime from going below zero once the total has passed.
		if ( maxTime < nowTime )
		{
			nowTime = maxTime;
		}

		//割合
		float fillAmount = getFillAmount(nowTime, maxTime);

		//警告ライン（初回だけ）
		if ( fillAmount < warningRate && warningEventFlg == false )
		{
			warningEventFlg = true;
			warningEvent.Invoke();
		}
		//危険ライン
		else if ( fillAmount < pinchRate && pinchEventFlg == false )
		{
			pinchEventFlg = true;
			pinchEvent.Invoke();
		}

		//タイムアップ
		if ( fillAmount <= 0.0f )
		{
			// The callback is skipped when none is set or when its target compares equal to null.
			// The timer is marked stopped and timed up whether or not the callback runs.
			if( timeoutEvent != null && !timeoutEvent.Target.Equals(null) ){ timeoutEvent(); }
			//念のため
			isPlay = false;
			isTimeup = true;
		}
	}

	//割合
	protected float getFillAmount ( float _now, float _max )
	{
		float fillAmount = 0.0f;
		if ( _max <= 0.0f ){ return fillAmount; }

		// Gives the remaining share, clamped at 0. For example, a total of 10 with 7.5 elapsed
		// gives 0.25. A total of 0 or less returns 0, which Update treats as time up.
		fillAmount = (_max-_now)/_max;
		if ( fillAmount < 0.0f ){ fillAmount = 0.0f; }

		return fillAmount;
	}
}
