/*
 * A Button whose onClick fires at most once, on pointer release, until ClearCalledFlag is called.
 * m_bCall latches after the first press, and later presses are ignored. Pointer enter and exit
 * only switch the pressed look while the pointer is held down.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// 一度しか押せないボタン
/// </summary>
public class OnceButton : Button , ISubmitHandler
{
	bool  m_bEnter;
	bool  m_bDown;
	bool  m_bCall;

	private OnceButton()
	{
		m_bEnter	= false;
		m_bDown		= false;
		m_bCall		= false;
	}
	
	private void OnDisable()
	{
	}
	
	// ボタンが押された
	public override void OnPointerClick(PointerEventData eventData)
	{
	}

	/// <summary>
	/// Like the empty OnPointerClick above, this override keeps the base Button from invoking
	/// onClick, so OnPointerUp is the only way to press.
	/// </summary>
	public override void OnSubmit(BaseEventData eventData)
	{
	}

	// ボタン押下
	public override void OnPointerDown(PointerEventData eventData)
	{
		if( m_bCall ) return;

		m_bDown		= true;
		// The pointer is assumed inside on down, so only CheckEnable decides the pressed look.
		m_bEnter	= true;
		if( m_bEnter && CheckEnable() )
		{
			DoStateTransition( SelectionState.Pressed, false );
		}
	}
	
	// ボタン応力終了
	public override void OnPointerUp(PointerEventData eventData)
	{
		if( !m_bCall && m_bEnter && CheckEnable() )
		{
			// Press checks CheckEnable again, and m_bCall latches here, so a second release does
			// nothing.
			Press();
			m_bCall = true;
		}
		m_bDown = false;
	}
	
	// ボタンに進入
	public override void OnPointerEnter(PointerEventData eventData)
	{
		m_bEnter = true;
		if ( m_bDown && CheckEnable() )
		{
			DoStateTransition(SelectionState.Pressed, false);
		}
	}
	
	// ボタンから進出
	public override void OnPointerExit(PointerEventData eventData)
	{
		m_bEnter = false;
		if ( m_bDown && CheckEnable() )
		{
			DoStateTransition(SelectionState.Normal, false);
		}
	}
	
	/// <summary>
	/// プレス
	/// </summary>
	private void Press()
	{
		if ( CheckEnable() )
		{
			onClick.Invoke();
		}
	}

	/// <summary>
	///  有効かどうか
	///  以下の場合：無効
	///		・ボタンが無効
	/// </summary>
	private bool CheckEnable()
	{
		return (IsActive() && IsInteractable() );
	}

	/// <summary>
	/// 押下済みフラグのクリア
	/// </summary>
	public void ClearCalledFlag()
	{
		// Re-arms the button so the next release fires onClick again.
		m_bCall = false;
	}
}

// EOF
