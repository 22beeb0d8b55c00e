/*
 * Moves this object toward a target Transform over a set duration, stepping by an eased fraction
 * of the remaining gap each frame. When the time is up it snaps to the target and invokes the
 * arrival listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Easing;

/// <summary>
/// 位置の固定値から、目的地へ Easingを用いて移動させる
/// </summary>
public class SyncTransformEase : MonoBehaviour
{
	private Transform m_target = null;
	public Transform Target
	{
		set { this.m_target = value; }
	}

	private Easing.EasingFunction.FuncFloat m_easeFunc = Easing.EasingFunction.Linear;
	public Easing.Ease Ease
	{
		set { this.m_easeFunc = Easing.EasingFunction.GetFuncFloat(value); }
	}

	private float m_duration = 1.0f;
	public float Duration
	{
		set { this.m_duration = value; }
	}

	private float m_timeCount = 0.0f;
	UnityEvent m_onArrival = new UnityEvent();

	public void Update()
	{
		if( null == this.m_target ) return;

		if( this.m_timeCount < this.m_duration )
		{
			this.m_timeCount += Time.deltaTime;

			// 目的地に達するまで位置を取る
			Vector3 direction = this.m_target.transform.position - this.transform.position;

			// The step is a fraction of the current gap, not of the starting distance. With linear
			// ease and duration 1, at t=0.5 the object covers half of what remains.
			Vector3 updatePosition = direction * this.m_easeFunc( 0.0f, 1.0f, this.m_timeCount/this.m_duration );
			this.transform.position += updatePosition;
		}
		else
		{
			this.transform.position = this.m_target.position;
			// Time stops advancing here, so every later Update snaps and invokes arrival again
			// until ReStart resets the counter.
			m_onArrival.Invoke();
		}
	}

	public void AddOnArrivalEvent(UnityAction action)
	{
		this.m_onArrival.AddListener( action );
	}

	/// <summary>
	/// リスタート
	/// </summary>
	public void ReStart()
	{
		this.m_timeCount = 0.0f;
	}
}
