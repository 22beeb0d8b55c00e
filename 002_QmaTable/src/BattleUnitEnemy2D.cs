/*
 * Plays a 2D enemy body's enter, damage, attack and destroy animations as coroutines, and passes
 * the body's animation events on to whichever callbacks are subscribed. Awake binds the body and
 * its event hooks. Each coroutine adds its caller's callback to the shared cbAnime delegate for as
 * long as it waits, then removes it. CbAnimationEvent forwards each event to every callback
 * subscribed at that moment. The quiz hooks do nothing.
 */
using UnityEngine;
using System.Collections;

public class BattleUnitEnemy2D : MonoBehaviour ,BattleUnit
{
	public EnemyBody	body;

    private AnimationEvent.EventCallback cbAnime;

	// Use this for initialization
    void Awake ()
    {
		// Only the first EnemyBody found under this object is used, and Awake needs at least one
		// to exist.
		EnemyBody[] bodys = GetComponentsInChildren<EnemyBody>();
		body = bodys[0];

		body.AddAnimationEvents( CbAnimationEvent );
		AnimationEventCommonBehavior comEffect = gameObject.AddComponent<AnimationEventCommonBehavior>();
		// Every named attach point resolves to the body's single hit-effect transform, because the
		// callback ignores the name.
		comEffect.SetAttachPointCallback( CbGetAttachPoint );
    }
	
	void Start ()
    {
	}
	
	void Update ()
    {
	}

	//**	BattleUnitから呼ばれる( Interfaceはまとめられない・・・かな )
	public	void	QuizStart()
	{
	}

	//**	正解時に呼ばれる
	public	void	QuizAnswerCorrect()
	{
	}

	//**	不正解時に呼ばれる
	public	void	QuizAnswerWrong()
	{
	}

    /// <summary>
    /// Keeps the caller's callback subscribed for a fixed wait, 1.0s for Zako bodies and 1.8s
    /// otherwise, instead of watching the animation itself.
    /// </summary>
    public IEnumerator CoAnimEnter(AnimationEvent.EventCallback _cbAnime)
    {
        cbAnime += _cbAnime;

		body.Play( EnemyBody.Anime.In );
		if ( body.kind == EnemyBody.Kind.Zako )
		{
	        yield return new WaitForSeconds(1.0f);
		}
		else
		{
	        yield return new WaitForSeconds(1.8f);
		}
        cbAnime -= _cbAnime;
        yield return null;
    }

    public IEnumerator CoAnimEnterMulti(uint[] _fragmentsId, AnimationEvent.EventCallback _cbAnime)
    {
        cbAnime += _cbAnime;
        // The multi-fragment appearance starts only once the body reports it is in its Loop
        // animation.
        yield return CoWaitForLoopAnimation();
        yield return body.PlayAppearMulti(_fragmentsId);
        cbAnime -= _cbAnime;
    }

    public IEnumerator CoAnimDamage(AnimationEvent.EventCallback _cbAnime)
    {
        cbAnime += _cbAnime;
		body.Play( EnemyBody.Anime.Damage );
        // The callback stays subscribed until the body has returned to Loop after the damage clip.
        yield return CoWaitForLoopAnimation();
        cbAnime -= _cbAnime;
    }

    public IEnumerator CoAttackBehavior(AnimationEvent.EventCallback _cbAnime)
    {
        // A null callback is allowed here; it is simply never subscribed.
        if ( _cbAnime != null )
        {
            cbAnime += _cbAnime;
        }
        body.Play( EnemyBody.Anime.Attack );
        yield return CoWaitForLoopAnimation();
        if ( _cbAnime != null )
        {
            cbAnime -= _cbAnime;
        }
    }

	public IEnumerator CoDestroyBehavior ( bool multiMode, AnimationEvent.EventCallback _cbAnime )
    {
        cbAnime += _cbAnime;
		if ( multiMode && body.isBoss )
		{
			body.Play( EnemyBody.Anime.DestroyMulti );
		}
		else
		{
			body.Play( EnemyBody.Anime.Destroy );
		}
		// Unlike the other coroutines, this one waits for the destroy clip to report that it has
		// ended, not for a return to Loop.
		yield return new WaitWhile( () => { return !body.IsPlayEnd(); } );
        cbAnime -= _cbAnime;
    }

    public void AnimDamage(AnimationEvent.EventCallback _cbAnime)
    {
        StartCoroutine(CoAnimDamage(_cbAnime));
    }

    public IEnumerator CoWaitForLoopAnimation()
    {
        yield return new WaitWhile(() =>
        {
            return body.GetCurrentAnime() != EnemyBody.Anime.Loop;
        });
    }

    void CbAnimationEvent( AnimationEvent ae , string [] param )
    {
        if ( cbAnime != null )
        {
            cbAnime( ae , param );
        }
    }

	public Transform CbGetAttachPoint( string name )
	{
		return	body.GetHitEffectTransform();
	}
}
