/*
 * Once activated, moves a ball through three timed phases: a straight lift at constant velocity, a
 * pause, then a flight along a Bezier curve, after which it calls the callback with _arg and
 * destroys itself. Initialize turns the lift target and duration into a velocity and builds the
 * curve, so those fields must be set before it runs. Play activates Update, which does nothing
 * until then.
 */
using UnityEngine;

public class TreasureBallController : MonoBehaviour
{
	public float _delayTime;		//! 上昇制御と飛行制御の switch-case 文の間にディレイを入れるために使用する値
	public float _liftUpTime;		//! 垂直に上昇する時間
	public Vector3 _liftUpPosition = Vector3.zero;	//! 垂直に上昇する量
	public float _riseTime;			//! 光球が飛んでいく時間

    private State _state;
	public Vector3 _liftUpValue = Vector3.zero;	//! 垂直上昇時の速度ベクトル
    private UtilsMath.BezierCurve _bezier;	//! 飛行制御に使用するベジェ曲線
	private float _timeCounter;		//! Update() の中で使用するタイマー

	public string _soundLabel = "SD_T_CHANGE";

	//! コールバックの型定義
    public delegate void CallBack (object type);

	public CallBack _cb
	{
		get;set;
	}

	public bool	_isActive
	{
		get;set;
	}

	public object	_arg
	{
		get;set;
	}

    public void Initialize (Vector3[] controlPoints)
    {
		if (this._liftUpTime != 0) {
			// The velocity covers the lift distance in _liftUpTime; for example, going from y 0 to
			// y 2 over 0.5s gives 4 units per second.
			this._liftUpValue = (this._liftUpPosition - this.transform.position) / this._liftUpTime;
		}
		else {
			// With no lift time, the ball starts directly on the curve's first control point.
			this.transform.position = controlPoints[0];
			this._liftUpValue = Vector3.zero;
		}
        this._bezier = new UtilsMath.BezierCurve (controlPoints);
    }

    void Awake ()
    {
        this._state = State.LiftUp;
        this._isActive = false;
		this._cb = null;
    }

    void Start ()
    {
    }

    void Update ()
    {
		if (this._isActive == false) { return; }
        this._timeCounter += Time.deltaTime;
        switch (this._state)
        {
            case State.LiftUp:
                this.transform.localPosition += this._liftUpValue * Time.deltaTime;
                if (this._timeCounter >= this._liftUpTime)
                {
                    // Any time beyond the phase length is dropped when the counter resets.
                    this._timeCounter = 0.0f;
                    this._state = State.Delay;
                }
                break;
            case State.Delay:
                if (this._timeCounter >= this._delayTime)
                {
		            this._timeCounter = 0f;
                    this._state = State.Rise;
                    // An empty label skips the sound.
                    if (this._soundLabel.CompareTo(string.Empty) != 0)
                    {
                        SoundPlayer.PlaySe(this._soundLabel);
                    }
                }
                break;
            case State.Rise:
                // Progress is capped at 1; with _riseTime 2, the point 0.5s in is evaluated at t =
                // 0.25.
                float rateTime = Mathf.Min (this._timeCounter / this._riseTime, 1.0f);
                Vector3 pos = this._bezier.Evaluate(rateTime);
    			// The curve is in world space, so each point is converted into the parent's local
    			// space; the ball must have a parent.
    			pos = this.transform.parent.InverseTransformPoint (pos);
                this.transform.localPosition = pos;
	            if (this._timeCounter >= this._riseTime)
                {
                    if (this._cb != null) {
                       this._cb (this._arg);
                    }
                    Destroy(this.gameObject);
                }
                break;
        }
    }

	public void Play()
	{
		this._isActive = true;
	}

    public void Play (Vector3[] controlPoints, float riseTime, CallBack cb)
    {
        this.Initialize (controlPoints);
        this._riseTime = riseTime;	//! ここだけ置き換える
		this._cb = cb;
		this.Play ();
    }

	enum State
	{
		LiftUp,
		Delay,
		Rise,
	}
}
