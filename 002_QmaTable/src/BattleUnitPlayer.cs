/*
 * Controls a player character in battle. It fires avatar animation triggers for quiz, attack,
 * skill and movement moments, provides coroutines that wait for given Animator states, and spawns
 * effects at named child transforms. Effect requests only go into a queue, which LateUpdate
 * empties into GameEffect.CreateSingle. Prop animation events reach RevieveAnimationEvent, which
 * uses the unit id as a bit in the prop's target mask to decide whether to react. Start must have
 * run before any animation helper, because they rely on the avatar and event component it looks
 * up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleUnitPlayer : QmaAvatarGameUnit, BattleUnit , BattlePropReceiver
{
	private QmaAvatarGameUnit m_Avatar;
	//アバター（ＮＥＷ

	private List<Transform> m_ListAttach = new List<Transform>();
	//エフェクト追加用アタッチーポイント
	
	public int m_UnitId;
	//player id
	
	public UnitShadow m_UnitShadow;

	// スキル準備OKフラグ☆キャラ単位にする
	bool	m_bSkillOk;
	
	GameObject		objSkillWaitEffect;

	AnimationEventCommonBehavior		m_AnimationEventCommonBehavior;

	
	struct	EffectEmmitData
	{
		public string		name;
		public Transform	parent;
		public Transform	srt;
		
		public EffectEmmitData( string _name , Transform _parent , Transform _srt )
		{
			name	= _name;
			parent	= _parent;
			srt		= _srt;
		}
	}
	

	/// <summary>
	/// Filled by EmmitEffect and emptied in LateUpdate, so an effect requested during animation
	/// events is created in the next LateUpdate.
	/// </summary>
	Queue<EffectEmmitData> m_EffectQueue = new Queue<EffectEmmitData>();
	//エフェクト情報
	
	public QmaAvatarGameUnit avatar{
		get{
			return m_Avatar;
		}
	}
	
	public int unitId{
		get{
			return m_UnitId;
		}
	}

    // Use this for initialization
    void Start () {
		m_Avatar = gameObject.GetComponentInChildren< QmaAvatarGameUnit >();
		gameObject.AddComponent<AnimationEventCommonBehavior>();
		m_AnimationEventCommonBehavior = gameObject.GetComponent( typeof ( AnimationEventCommonBehavior ) ) as AnimationEventCommonBehavior;

		m_bSkillOk	= false;
		objSkillWaitEffect = null;
	}

    void LateUpdate()
    {
        // The whole queue is emptied each time, and effects are created in the order they were
        // requested.
        while (m_EffectQueue.Count != 0)
        {
			EffectEmmitData data = m_EffectQueue.Dequeue();
            GameEffect.CreateSingle(data.name, data.parent, data.srt);
        }
    }
	
	//**	BattleUnitから呼ばれるInterfaceはまとめられない・・・かな
	public	void	QuizStart()
	{
	}

	public	void	QuizStart( bool bAttacker )
	{
		// The attacker plays the magic-book pose; the other side plays the thinking pose.
		m_Avatar.SetAnimationTrigger( bAttacker ? "magicbook" : "think" );
	}
	
	//**	正解時に呼ばれる
	public	void	QuizAnswerCorrect()
	{
		m_Avatar.SetAnimationTrigger( "correct" );
	}

	//**	不正解時に呼ばれる
	public	void	QuizAnswerWrong()
	{
		m_Avatar.SetAnimationTrigger( "wrong" );
	}
	
	public	IEnumerator	WaitForAnim( string name )
	{
		int hash = Animator.StringToHash( name );

		//アニメの準備ー。
		// アニメのステートから現在のステートの情報を入手
		Animator animator = m_Avatar.GetMainAnimator();

		// アニメが終わるのを待つ
		yield return new WaitWhile( () => {
			
			// Keeps waiting while a transition is pending on layer 0, so a match on the state
			// being left does not end the wait.
			if ( animator.GetNextAnimatorClipInfoCount( 0 ) > 0 )  return true;
			
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo( 0 );
			
			// The wait ends once layer 0's current state matches the name, compared by short name
			// hash.
			return	info.shortNameHash != hash;
		});
	}

	//loop用
	public	IEnumerator	WaitForNuetral()
	{
		int hash = Animator.StringToHash( "neutral" );

		//アニメの準備ー。
		// アニメのステートから現在のステートの情報を入手
		Animator animator = m_Avatar.GetMainAnimator();

		// アニメが終わるのを待つ
		yield return new WaitWhile( () => {

			// Unlike WaitForAnim, a pending transition does not hold this wait, so it ends as soon
			// as neutral is the current state.
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo( 0 );
			
			return	info.shortNameHash != hash;
		});
	}

	public IEnumerator WaitForEnd( string name )
	{
		int hash = Animator.StringToHash( name );

		//アニメの準備ー。
		// アニメのステートから現在のステートの情報を入手
		Animator animator = m_Avatar.GetMainAnimator();

		// アニメが終わるのを待つ
		yield return new WaitWhile( () => {
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo( 0 );
			
			// Ends only when the named state is current and normalizedTime has reached 1. A
			// looping state therefore ends after its first full pass; 0.97 keeps waiting.
			return	info.shortNameHash != hash || info.normalizedTime < 1.0f;
		});
	}

	public	void	AnimEnter()
	{
		m_Avatar.SetAnimationTrigger( "enter" );
	}

	public	void	AnimNeutral()
	{
		m_Avatar.SetAnimationTrigger( "neutral" );
	}

	public	void	AnimWalk()
	{
		m_Avatar.SetAnimationTrigger( "walk" );
	}
	
	public	void	AnimRun()
	{
		m_Avatar.SetAnimationTrigger( "run" );
	}

	public	void	AnimPleasure()
	{
		m_Avatar.SetAnimationTrigger( "pleasure" );
	}

	public	void	AnimWrong()
	{
		m_Avatar.SetAnimationTrigger( "wrong" );
	}

	public	void AnimDamage()
	{
		m_Avatar.SetAnimationTrigger( "magic_damage" );
	}

	public	void AnimSkill()
	{
		m_Avatar.SetAnimationTrigger( "ready" );
	}

	public	void AnimThink()
	{
		m_Avatar.SetAnimationTrigger( "think" );
	}

	public	void AnimMVP()
	{
		m_Avatar.SetAnimationTrigger( "MVP" );
	}

	public	IEnumerator AttackCombo( string nameTrigger , int combo , AnimationEvent.EventCallback _cbAnime)
	{
		// The callback stays on the AnimationEvent component under the avatar for the whole combo,
		// and is removed only once the avatar is back in neutral.
		AnimationEvent ae = m_Avatar.gameObject.GetComponentInChildren<AnimationEvent>();
		ae.AddEventCallback( _cbAnime );
		
		m_Avatar.SetAnimationInteger( "combo" , combo );
		m_Avatar.SetAnimationTrigger( nameTrigger );

		// The trigger being consumed marks the start of the attack. Only after that, plus a 0.1s
		// pause, does the return to neutral get watched.
		yield return  new WaitWhile( () => m_Avatar.IsAnimatorTriggerOn( nameTrigger ) );
		
		yield return new WaitForSeconds( 0.1f );

		yield return WaitForAnim( "neutral" );
		ae.RemoveEventCallback( _cbAnime );
	}

	public	IEnumerator Skill( AnimationEvent.EventCallback _cbAnime)
	{
		AnimationEvent ae = m_Avatar.gameObject.GetComponentInChildren<AnimationEvent>();
		ae.AddEventCallback( _cbAnime );
		
		m_Avatar.SetAnimationTrigger( "ready" );
		
		// The callback stays attached until the "ready2" state has played through once, not merely
		// until "ready" finishes.
		yield return WaitForEnd( "ready2" );
		ae.RemoveEventCallback( _cbAnime );
	}

	public	void	EmmitEffect( string[] param )
	{
		// param[0] is the event tag, param[1] is the effect name, and param[2], when present, is
		// the attach point name.
		if ( param.Length >= 3 )
		{
			EmmitEffect( param[1] , param[2] );
		}
		else
		{
			EmmitEffect( param[1] );
		}
	}

	public	void	EmmitEffect( string name , string attach )
	{
		// The effect is always parented to this unit. The attach point is passed separately as the
		// srt transform, and it is null when no child matches the name.
		Transform parent = transform;
		Transform srt = GetAttachPoint( attach );
		
		EmmitEffect( name , parent , srt );
	}

	public	void	EmmitEffect( string name )
	{
		EmmitEffect( name , transform , null );
	}

	public	void	EmmitEffect( string name , Transform parent , Transform srt )
	{
		m_EffectQueue.Enqueue( new EffectEmmitData( name , parent , srt ) );
	}

	public	Transform	GetAttachPoint( string attach )
	{
		// Cached entries must match the name exactly, while the child search below ignores case,
		// so a name with different casing searches again.
		for ( int i = 0 ; i < m_ListAttach.Count ; i++ )
		{
			if ( m_ListAttach[i].gameObject.name.CompareTo( attach ) == 0 )
			{
				return	m_ListAttach[i];
			}
		}
		
		Transform	tAttach = null;
		
		// The results include this transform itself, and the first case-insensitive match wins.
		Transform[]	children = transform.GetComponentsInChildren<Transform>();
		
		foreach ( Transform child in children )
		{
			if ( child.name.ToLower().CompareTo( attach.ToLower() ) == 0 )
			{
				tAttach = child.transform;
				break;
			}
		}
		
		// Only successful lookups are cached, so a missing attach point is searched for again on
		// every call.
		if ( tAttach != null )
		{
			m_ListAttach.Add( tAttach );
		}
		else
		{
			return	null;
		}
		
		return	tAttach;
	}
	//-----------
	//ここからBattlePropReceiver
	//-----------

	public	void	RevieveAnimationEvent( AnimationEvent ae , string[] param , AnimationEventPropBehavior prop )
	{
		// Unit ids start at 1; a unit with id zero or below never reacts to prop events.
		if ( unitId <= 0 )
		{
			return;
		}
		
		// Each unit owns one bit of the prop's target mask. Unit 1 checks the value 1 and unit 3
		// checks the value 4, so a target of 5 reaches units 1 and 3.
		int	num = ( 1 << ( unitId - 1 ) );
		
		if ( ( (int)prop.target & num ) == 0 )
		{
			return;
		}
		
		// 受信可能である対象のゲームオブジェクトかどうか調べたほうがよさそうか？
		// とりあえずここにアニメーションイベント受信すると
		
		if ( param[0].CompareTo( "hit" ) == 0 )
		{
			EmmitEffect( param );
			
			// An optional fourth parameter is the knockback delay in seconds. For
			// {"hit","fx","attach","0.25"}, the damage animation plays 0.25s later.
			if ( param.Length >= 4 )
			{
				StartCoroutine( PlayerKnockback( float.Parse(param[3] ) ) );
			}
			else
			{
				StartCoroutine( PlayerKnockback( 0.0f ) );
			}
		}
		else if( param[0].CompareTo( "act" ) == 0 )
		{
			// Each later parameter either sets an Animator integer from "name=value" or fires a
			// trigger by its bare name; for example, "combo=2" sets combo to 2.
			for ( int i = 1 ; i < param.Length ; i++ )
			{
				// IndexOf > 0 requires a non-empty name before '=', so "=3" is treated as a
				// trigger name.
				if ( param[i].IndexOf( "=" ) > 0 )
				{
					string	[] p = param[i].Split(new char[] {'='});

					if ( p.Length >= 2 )
					{
						try
						{
							// A value that does not parse as an integer is skipped and the
							// Animator is left untouched.
							int flag = int.Parse( p[1] );
							m_Avatar.SetAnimationInteger( p[0] , flag );
						}
						catch
						{
						}
					}
				}
				else
				{
					m_Avatar.SetAnimationTrigger( param[i] );
				}
			}
		}
	}

	IEnumerator PlayerKnockback( float delay )
	{
		if ( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}
		
		// Called at the end of the delay, or straight away when the delay is zero or less.
		AnimDamage();
	}

	public	void	SetSkillWaitEffect( bool isOn , GameObject	prefabOrg )
	{
		// Acts only when isOn differs from the current flag, so repeated calls with the same value
		// keep the existing effect.
		if ( ( m_bSkillOk && !isOn ) || ( !m_bSkillOk && isOn ) )
		{
			if ( objSkillWaitEffect != null )
			{
				Destroy( objSkillWaitEffect );
				objSkillWaitEffect = null;
			}
			
			// A new instance is created whenever a prefab is passed, whether switching on or off.
			// It keeps the prefab's local transform under this unit.
			if ( prefabOrg != null )
			{
				objSkillWaitEffect = Instantiate( prefabOrg ) as GameObject;
				objSkillWaitEffect.transform.SetParent( transform , false );
			}
			
			m_bSkillOk = isOn;
		}
			
	}

	protected override	void	CbAnimationEvent( AnimationEvent ae , string	[] param )
	{
		base.CbAnimationEvent( ae , param );
		
		// The base class handles every event first; only the "stop" tag gets extra handling here,
		// with param[1] parsed as an integer.
		if ( param[0].CompareTo( "stop" ) == 0 )
		{
			// paramを解析して
			int	speed = int.Parse ( param[1] );
			GameStopManager mngStop = GameObject.FindObjectOfType<GameStopManager>();
			//全体停止用に0を入れておく
			mngStop.SetStopWithMode( 0 , speed );
			//自分だけを停止する用に対象のUnitIDも入れておく
			mngStop.SetStopWithMode( m_UnitId , speed );
		}
	}
	
	/// <summary>
	/// 別のステートへの自動遷移をキャンセルして手動で遷移させる
	/// </summary>
	/// <param name="playFullPathStateName">再生中のアニメーションステート名(こいつをキャンセル予定)</param>
	/// <param name="targetFullPathStateName">遷移先のアニメーションステート名(to)</param>
	/// <param name="changedFullPathStateName">変更後のアニメーションステート名</param>
	public IEnumerator ManualAnimStateTransition( string playFullPathStateName, string targetFullPathStateName, string changedFullPathStateName )
	{
		playFullPathStateName = "Base Layer.Parry.parry_forward_spin01";
		targetFullPathStateName = "Base Layer.Parry.parry_forward_spin02";
		changedFullPathStateName = "Base Layer.run";


		m_Avatar.PlayAnimation( playFullPathStateName );

		// 自分に アニメーターを含んでる形でアニメーターの配列にする
		Animator[]	tAnims = Anims;
		
		// Each Animator in Anims that contains the target state is handled in turn, and the
		// coroutine waits on each one before moving to the next.
		foreach ( Animator anim in tAnims )
		{
			if ( anim != null && Utils.IsExistState( anim , targetFullPathStateName ) )
			{
				int stateId = Animator.StringToHash( targetFullPathStateName );
				
				// The layer is the first dot-separated part of the full path; for example, "Base
				// Layer.Parry.parry_forward_spin02" gives "Base Layer".
				string[] layerName = targetFullPathStateName.Split( new string[]{ "." } , System.StringSplitOptions.RemoveEmptyEntries );
				
				int layerIndex = anim.GetLayerIndex( layerName[0] );

				while ( true )
				{
					AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo( layerIndex );
					
					// 現在のステート名が一致したら抜けるよー
					if ( info.fullPathHash == stateId )
					{
						break;
					}
					
					// 次のフレームに再び処理するよー
					yield return null;
				}

				// Once the target state is reached, this waits until that layer begins a
				// transition out of it, then overrides the transition by playing the changed state
				// directly.
				while ( true )
				{
					AnimatorTransitionInfo transInfo = anim.GetAnimatorTransitionInfo( layerIndex );
					
					// fullPath が 0 以外ならトランジション中
					if ( transInfo.fullPathHash != 0 )
					{
						break;
					}
						
					yield return null;
				}
				
				// 再生中のアニメーションを書き換えるよー
				m_Avatar.PlayAnimation( changedFullPathStateName );
			}
		}

		yield return null;
	}

	public	void Jump()
	{
		string	playFullPathStateName = "Base Layer.Parry.parry_forward_spin01";
		string	targetFullPathStateName = "Base Layer.Parry.parry_forward_spin02";
		string	changedFullPathStateName = "Base Layer.run";
		
		// Both coroutines run side by side: the hop moves the transform while the other coroutine
		// rewrites the animation.
		StartCoroutine( Jump_Impl() );

		StartCoroutine( ManualAnimStateTransition( playFullPathStateName , targetFullPathStateName , changedFullPathStateName ) );
	}

	IEnumerator	Jump_Impl()
	{
		// Effects and shadow position adjustment are switched off only while the hop lasts.
		m_AnimationEventCommonBehavior.IgnoreEffect = true;
		m_UnitShadow.IgnoreAdjustPosition = true;

		// Over 21 frames, 0.32·cos(πi/20) is added to y: +0.32 at i = 0, 0 at i = 10 and −0.32 at
		// i = 20. The steps cancel in pairs, so the unit rises about 2.19 units by i = 9 and ends
		// at its starting height.
		for ( int i = 0 ; i <= 20 ; i++ )
		{
			Vector3 v = transform.position;
			v.y += 0.32f * Mathf.Cos( Mathf.PI * i / 20.0f );
			transform.position = v;
			
			yield return null;
		}
		
		m_AnimationEventCommonBehavior.IgnoreEffect = false;
		m_UnitShadow.IgnoreAdjustPosition = false;
	}
}
