/*
 * Shows the event-shop button only while the given event data reports an open shop at server time.
 * Awake gets or adds a badge and then resets. Every SetEventData call resets first, which clears
 * the badge and day text, unlocks the button and hides it. Null data or a closed shop leaves it
 * hidden.
 */
using UI = UnityEngine.UI;
using TMPro;
using UnityEngine;

public class MyPageEventShopButton : MonoBehaviour {

	[SerializeField] UI.Button			m_button;
	[SerializeField] TextMeshProUGUI	m_textDay;

	QmaBadge m_badge = null;

	private void Awake()
	{
		m_badge = GetComponent<QmaBadge>() ?? gameObject.AddComponent<QmaBadge>();
		Initialize();
	}

	public void Initialize()
	{
		m_badge.Clear();

		m_textDay.text = string.Empty;

		SetLocked(false);

		gameObject.SetActive(false);
	}

	public void SetEventData(QmaEventListInstanceData evtListData)
	{
		Initialize();
		if( evtListData == null || !evtListData.IsOpenShop(ServerTime.GetDateTime))
		{
			return;
		}
		
		gameObject.SetActive(true);
	}

	public void SetLocked(bool locked)
	{
		if( locked )
		{
			// The lock text comes from the tutorial step that opens the Event function, the same
			// step the event button uses.
			Utils.SetLockedButton(m_button, 
				Master.StringAccessor.GetLockedByTutorialStep(
				ResponseCacheBase<TutorialCache>.Instance.GetStepOpenFunction(TutorialCache.OpenFunction.Event)));
		}
		else
		{
			Utils.SetLockedButtonUnlock(m_button);
		}
	}

	public void SetOnClick(UnityEngine.Events.UnityAction onClick)
	{
		// Replacing the listeners means repeated calls leave only one click handler.
		m_button.onClick.RemoveAllListeners();
		m_button.onClick.AddListener(onClick);
	}
}
