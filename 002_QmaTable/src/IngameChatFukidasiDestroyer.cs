/*
 * Keeps a chat balloon up and then removes it. Setup plays the in animation and stores the voice
 * track and the minimum display time. Update waits until the voice has stopped and the time has
 * run out, then fires the out animation. It destroys the object once that clip passes its end.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameChatFukidasiDestroyer : MonoBehaviour
{
	enum STEP
	{
		PLAY_VOICE,//ぴょこんと飛び出るサウンド再生
		ANIME_OUT,//ひっこみアニメ
		END,
	}

	Animator m_Animator;
	int m_TrackId;
	STEP  m_Step;
	float m_Timer;

	private IngameChatFukidasiDestroyer()
	{
	}

	void Awake()
	{
		m_Animator = GetComponent<Animator>();
	}

	public void Setup( int track_id, float time )
	{
		m_TrackId  = track_id;
		m_Timer    = time;

		//飛び出るアニメ再生
		m_Animator.SetTrigger("in");
	}

	public void Update()
	{
		switch( m_Step )
		{
		case STEP.PLAY_VOICE:
			//時間経過
			m_Timer -= Time.deltaTime;
			// The timer is clamped at zero and still runs while the voice plays. For example, with
			// 3 s set and a 5 s voice, the out animation starts at 5 s.
			if( m_Timer < 0.0f ){ m_Timer = 0.0f; }
			//発言サウンド再生中
			if( SoundPlayer.IsPlay(m_TrackId) ){ break; }
			//時間
			if( m_Timer > 0.0f ){ break; }
			m_Animator.SetTrigger("out");
			m_Step = STEP.ANIME_OUT;
			break;
		case STEP.ANIME_OUT:
			AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(0);
			int hash = Animator.StringToHash("out");
			if( info.shortNameHash == hash )
			{
				// A normalizedTime above 1 means the out clip has finished its first full pass.
				if( info.normalizedTime > 1f )
				{
					Destroy( this.gameObject );
					m_Step = STEP.END;
				}
			}
			break;
		case STEP.END:
			break;
		default:
			break;
		}
	}
}
