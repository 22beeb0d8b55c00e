/*
 * Reacts once, to the first collider that enters: it sets the configured Animator trigger, then
 * runs the pause callback and the main callback a single time each. PlaySeWithCheck starts the
 * label through PlayBgm only if that label is not already playing.
 */
using UnityEngine;
using System.Collections;

public class EventAreaProp : MonoBehaviour
{
	//! コールバックの型定義
	public delegate void Callback();
	
	// ポーズ用コールバック
	Callback _pause = null;

	Callback _cb;
	string _triggerName;

	bool _isExecuted = false;

	public	Callback	PauseFunc{
		get{
			return _pause;
		}
		set{
			_pause = value;
		}
	}

	public void SetCallback( Callback cb , string triggerName )
	{
		_cb = cb;
		_triggerName = triggerName;
	}

	void OnTriggerEnter( Collider other )
	{
		if ( _isExecuted ) {return;}

		//トリガーを既に返していたら何もしないよー
		_isExecuted = true;
		StartCoroutine( HitSequence( other.gameObject ) );
	}

	IEnumerator HitSequence( GameObject obj )
	{
		Animator a = gameObject.GetComponent<Animator>();
		a.SetTrigger( _triggerName );
		
		// The pause callback always runs before the main callback.
		if ( _pause != null )
		{
			_pause();
			_pause = null;
		}
		
		if ( _cb != null )
		{
			_cb();
			// Clearing the callback after it runs means this object no longer holds a reference to
			// it.
			_cb = null;
		}
		
		yield break;
	}
	
	public void PlaySeWithCheck( string labelName )
	{
		if ( SoundPlayer.IsPlay( labelName ) )
		{
			return;
		}
		
		SoundPlayer.PlayBgm( labelName );
	}
}
