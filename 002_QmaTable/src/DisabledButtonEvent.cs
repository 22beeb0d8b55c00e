/*
 * Raises a serialized UnityEvent when the pointer clicks this object's Button while it is not
 * interactable, so a disabled button can still react to taps. The Button is fetched on first use
 * and cached.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class DisabledButtonEvent : MonoBehaviour, IPointerClickHandler
{
	[SerializeField]
	private OnClickDisabledEvent	m_onClickDisabled = new OnClickDisabledEvent();
	private Button					m_button;

	private Button	SelfButton
	{
		get
		{
			if( m_button == null )
			{
				m_button = GetComponent<Button>();
			}
			return m_button;
		}
	}

	public OnClickDisabledEvent OnClickDisabled
	{
		get
		{
			return m_onClickDisabled;
		}
	}

	public void OnPointerClick( PointerEventData eventData )
	{
		if( SelfButton.interactable == false )
		{
			OnClickDisabled.Invoke();
		}
	}

	[System.Serializable]
	public class OnClickDisabledEvent : UnityEvent {}
}
