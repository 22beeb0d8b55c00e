/*
 * Starts its question animation on the first collision with anything that is not another
 * TaraiObject, and plays a sound on every collision. Once the "tarai_q" state has finished, it
 * runs the callback and destroys itself.
 */
using UnityEngine;

public class TaraiObject : MonoBehaviour
{
	public delegate void CALLBACK();

	Animator anim;
	bool bEnter;
	int hash;

	CALLBACK cb;

	bool bHitSd;

	public void SetCallback( CALLBACK _cb )
	{
		cb = _cb;
	}
	void Start()
	{
		bEnter = false;
		hash = Animator.StringToHash( "tarai_q" );
		anim = GetComponent<Animator>();
		bHitSd = false;
	}

	void Update()
	{
		AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
		
		// A normalizedTime above 1 means the state has played past its end.
		if(info.shortNameHash == hash && info.normalizedTime > 1f)
		{
			if(cb != null)
			{
				cb();
			}
			Destroy( gameObject );
		}
	}

	void LateUpdate()
	{
	}

	void OnCollisionEnter( Collision col )
	{
		if ( !bHitSd )
		{
			bHitSd = true;
		}
		if ( !bEnter )
		{
			// Collisions between tarai objects still play the sound but do not start the
			// animation.
			if ( col.gameObject.GetComponent<TaraiObject>() != null )
			{
				return;
			}

			bEnter = true;
			anim.SetTrigger( "question" );
		}
		SoundPlayer.PlaySe("SD_TARAI_S");
	}
}
