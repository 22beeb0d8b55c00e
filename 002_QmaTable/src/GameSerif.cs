/*
 * Queues enemy speech lines and shows the head of the queue in a bubble with a tap area. Each tap,
 * or the timeout coroutine when a non-zero timeout is given, removes the shown line and displays
 * the next one. When the queue empties, the bubble and tap area are hidden and the timer state is
 * reset. disp reports whether the bubble is showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameSerif : MonoBehaviour
{
	public GameObject	tapArea;
	public GameObject	enemySerif;
	public Text			textEnemySerif;

	private IEnumerator			m_timeoutItr = null;
	private float				m_timeout = 0.0f;
	private bool				m_bSerifDisp = false;

	private List<string>		m_textList = new List<string>();

	void Start()
	{
		tapArea.SetActive( false );
		enemySerif.SetActive( false );
		m_bSerifDisp = false;
	}

	public GameSerif SetEnemySerifText( string text, float timeout )
	{

		// The line is queued, so if earlier lines are still waiting the bubble shows the oldest
		// one, not this text.
		m_textList.Add(text);

		ShowEnemySerifText( timeout );

		return this;
	}

	public GameSerif Append( string text )
	{
		m_textList.Add(text);
		return this;
	}

	public void ShowEnemySerifText( float timeout )
	{
		textEnemySerif.text = m_textList[0];

		tapArea.SetActive( true );
		enemySerif.SetActive( true );
		m_bSerifDisp = true;

		// A zero timeout leaves the line up until it is tapped; a non-zero one replaces any
		// running timer.
		if( timeout != 0.0f ) 
		{
			if( m_timeoutItr != null )
			{
				StopCoroutine( m_timeoutItr );
			}
			m_timeout = timeout;
			m_timeoutItr = Timeout(timeout);
			StartCoroutine(m_timeoutItr);
		}
	}

	public bool disp
	{
		get { return m_bSerifDisp; }
	}

	IEnumerator Timeout( float timeout )
	{
		yield return new WaitForSeconds(timeout);
		// This check skips the advance when taps already closed the bubble before the wait ended.
		if( m_bSerifDisp )
		{
			OnTap();
		}
	}	

	public void OnTap()
	{
		m_textList.RemoveAt(0);
		if( m_textList.Count == 0 )
		{
			tapArea.SetActive( false );
			enemySerif.SetActive( false );
			m_bSerifDisp = false;

			m_textList.Clear();
			if( m_timeoutItr != null )
			{
				StopCoroutine( m_timeoutItr );
			}
			m_timeoutItr =null;
			m_timeout = 0.0f;
		}
		else
		{
			if( m_timeoutItr != null )
			{
				StopCoroutine( m_timeoutItr );
			}
			// The stored timeout is reused, so every later line gets the same auto-advance delay
			// as the first.
			if( m_timeout != 0.0f ) 
			{
				m_timeoutItr = Timeout(m_timeout);
				StartCoroutine(m_timeoutItr);
			}
			textEnemySerif.text = m_textList[0];
		}
	}
}
