/*
 * Tracks a screen wipe animation. In and Out fire the matching animator trigger and set the step
 * to In or Out. Update then watches the base layer state and sets Idle once the wipe clip has run
 * past its end. Sync reports whether the wipe is idle.
 */
using UnityEngine;

public class GameWipe : MonoBehaviour
{
	enum Step
	{
		In,
		Out,
		Idle,
	}

	public Animator anim = null;

	Step step;

	public void In(bool now=false)
	{
		if( now )
		{
			step = Step.Idle;
		}
		else
		{
			step = Step.In;
		}
		anim.SetTrigger("in");
		step = Step.In;
	}
	public void Out(bool now=false)
	{
		if( now )
		{
			step = Step.Idle;
		}
		else
		{
			step = Step.Out;
		}
		anim.SetTrigger("out");
		step = Step.Out;
	}

	public bool Sync()
	{
		return step==Step.Idle;
	}

	private void Start()
	{
	}
	private void Update()
	{
		switch( step )
		{
		case Step.In:
					{
						AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
						if( info.shortNameHash ==  Animator.StringToHash("wipe_in") )
						{
							// A normalizedTime above 1 means the clip has played past its first
							// full pass.
							if( info.normalizedTime > 1f )
							{
								step = Step.Idle;
							}
						}
					}
					break;
		case Step.Out:
					{
						AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
						// During Out, reaching the wipe_idle state also counts as finished, as
						// well as wipe_out running past its end.
						if( info.shortNameHash ==  Animator.StringToHash("wipe_idle") )
						{
							step = Step.Idle;
						}
						if( info.shortNameHash ==  Animator.StringToHash("wipe_out") )
						{
							if( info.normalizedTime > 1f )
							{
								step = Step.Idle;
							}
						}
					}
					break;
		case Step.Idle:
					break;
		default:
					break;
		}
	}
}//GameWipe
