/*
 * Reacts once, to the first collider that enters: it sets the configured Animator trigger, runs
 * and clears the pause callback, then runs the main callback. PlaySeWithCheck plays the label as a
 * sound effect unless it is already playing.
 */
using UnityEngine;
using System.Collections;

//! ランスの矢印を飛ばすために使用するクラス
public class LanceObject : MonoBehaviour 
{
	//! コールバックの型定義
	public delegate void Callback();

	// ポーズ用コールバック
	Callback _pause = null;

	Callback _cb;
	string _triggerName;

	bool _isExecuted;

	public	Callback	PauseFunc{
		get{
			return _pause;
		}
		set{
			_pause = value;
		}
	}

	// Use this for initialization
	public void SetCallback( Callback cb , string triggerName )
	{
		_cb = cb;
		_triggerName = triggerName;
	}

	~LanceObject()
	{
	}

	// Use this for initialization
	void Start () 
	{
	}

	// Update is called once per frame
	void Update () 
	{
	}

    void OnTriggerEnter(Collider other) 
	{
		// _isExecuted is never reset, so every later hit is ignored for the rest of the object's
		// lifetime.
		if ( _isExecuted ) {return;}

		//トリガーを既に返していたら何もしないよー
		_isExecuted = true;
		StartCoroutine( HitSequence( other.gameObject ) );
	}

	IEnumerator HitSequence( GameObject obj )
	{
		Animator a = gameObject.GetComponent<Animator>();
		a.SetTrigger( _triggerName );

		if ( _pause != null )
		{
			_pause();
			_pause = null;
		}

		// Unlike the pause callback, _cb is kept after it runs.
		if ( _cb != null )
		{
			_cb();
		}

		yield break;
	}
	
	public void PlaySeWithCheck( string labelName )
	{
		if ( SoundPlayer.IsPlay( labelName ) )
		{
			return;
		}
		
		SoundPlayer.PlaySe( labelName );
	}
}
