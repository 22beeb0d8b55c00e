/*
 * UnityEvent type whose listeners receive the selected QuestButtonBase.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;



namespace QuestSelect
{
	public class QuestSelectEvent : UnityEvent<QuestButtonBase>
	{

	}
}
