/*
 * A Button that raises onLongTap when the pointer is held inside it for longer than longTapTime,
 * and then suppresses the click that follows. Pointer handlers track m_bDown and m_bEnter. Update
 * adds frame time while both are true and resets the timer otherwise. m_bCall marks that the long
 * tap has fired, so OnPointerClick skips Press for that press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// 長押しできるボタン
/// </summary>
public class LongTapButton : Button
{
	float m_Timer;
	bool  m_bEnter;
	bool  m_bDown;
	bool  m_bCall;

	[SerializeField]
	private bool  m_bLongTapFollowInteractable = true;

	/// <summary>
	/// Holds the time in seconds. It is not serialized, so change it through longTapTime.
	/// </summary>
	private float m_LongTapTime = 0.5f;

	[FormerlySerializedAs("onLongTap")]
	[SerializeField]
	private UnityEvent m_OnLongTap = new UnityEvent();

	private LongTapButton()
	{
		m_Timer		= 0;
		m_bEnter	= false;
		m_bDown		= false;
		m_bCall		= false;
	}

	public bool bLongTapFollowInteractable
	{
		get { return m_bLongTapFollowInteractable; }
		set { m_bLongTapFollowInteractable = value; }
	}

	public float longTapTime
	{
		get { return m_LongTapTime; }
		set { m_LongTapTime = value; }
	}

	/// <summary>
	/// 長押し処理
	/// </summary>
	public UnityEvent onLongTap
	{
		get { return m_OnLongTap; }
		set { m_OnLongTap = value; }
	}

	// ボタン押下
	public override void OnPointerDown(PointerEventData eventData)
	{
		m_bDown = true;
		if( m_bEnter && IsInteractable() )
		{
			DoStateTransition(SelectionState.Pressed, false);
		}
	}

	// ボタン応力終了
	public override void OnPointerUp(PointerEventData eventData)
	{
		m_bDown = false;
		if ( IsInteractable() )
		{
			DoStateTransition(SelectionState.Normal, false);
		}
	}

	// ボタンに進入
	public override void OnPointerEnter(PointerEventData eventData)
	{
		m_bEnter = true;
		// Re-entering clears the long-tap mark, so a click after re-entry is delivered again.
		m_bCall  = false;

		if (m_bDown && IsInteractable())
		{
			DoStateTransition(SelectionState.Pressed, false);
		}
	}

	// ボタンから進出
	public override void OnPointerExit(PointerEventData eventData)
	{
		m_bEnter = false;

		if (m_bDown && IsInteractable())
		{
			DoStateTransition(SelectionState.Normal, false);
		}
	}

	// ボタンが押された
	public override void OnPointerClick(PointerEventData eventData)
	{
		// A click goes through only when no long tap fired and the pointer is still inside. The
		// mark is then cleared for the next press.
		if( !m_bCall && m_bEnter)
		{
			Press();
		}
		m_bCall = false;
	}

	// Update is called once per frame
	void Update()
	{
		if (m_bDown && m_bEnter)
		{
			// With the default 0.5, the event fires on the first frame after more than 0.5 s of
			// holding. The timer keeps counting but fires only once per press.
			m_Timer += Time.deltaTime;
			if (this.IsActive())
			{
				if (!m_bLongTapFollowInteractable || this.IsInteractable())
				{
					if (!m_bCall && m_Timer > longTapTime)
					{
						m_OnLongTap.Invoke();
						m_bCall = true;
					}
				}
			}
		}
		else
		{
			m_Timer = 0.0f;
		}
	}

	/// <summary>
	/// プレス
	/// </summary>
	private void Press()
	{
		// Checked again at click time, because state can change between down and click.
		if (!IsActive() || !IsInteractable())
		{
			return;
		}

		onClick.Invoke();
	}
}

// EOF
