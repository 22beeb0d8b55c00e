/*
 * Shows the current and maximum correct counts in two text labels and replays the animator's
 * current state from its start whenever the current count changes. It starts hidden at 0 / 0 with
 * the animator off.
 */
using UnityEngine;

public class QuizChoutatou2AnswerCount : MonoBehaviour
{
	[SerializeField, ObjNullChecker.NotNull]
	private TMPro.TextMeshPro m_textMaxNum = null;

	[SerializeField, ObjNullChecker.NotNull]
	private TMPro.TextMeshPro m_textCurrentNum = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Animator m_animator = null;

	private int m_preCurNum;

	private void Awake() {
		m_animator.enabled = false;
		m_preCurNum = 0;

		SetMaxCorrectNum( 0 );
		SetCurrentNum( 0 );
		SetVisible( false );
	}

	public void SetMaxCorrectNum( int num ) {
		if( null == m_textMaxNum ) {
			return;
		}
		m_textMaxNum.text = "/ " + num;
	}

	public void SetCurrentNum( int num ) {
		if( null == m_textCurrentNum ) {
			return;
		}
		m_textCurrentNum.text = num.ToString();

		// m_preCurNum starts at 0, so setting 0 in Awake plays nothing; the first real change
		// enables the animator.
		if( m_preCurNum != num ) {
			m_animator.enabled = true;
			var animPlayState = m_animator.GetCurrentAnimatorStateInfo( 0 );
			m_animator.Play( animPlayState.fullPathHash, 0, 0);
		}
		m_preCurNum = num;
	}

	public void SetVisible( bool bVisible ) {
		gameObject.SetActive(bVisible);
	}

	public Transform GetEffectTarget() {
		return transform;
	}
}
