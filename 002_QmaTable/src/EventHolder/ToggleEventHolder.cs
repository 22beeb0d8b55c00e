/*
 * Relays the assigned Toggle's value changes to inspector events: one that receives the new bool,
 * then one of two parameterless events chosen by that value.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static ObjNullChecker;

namespace EventHolder
{
	public class ToggleEventHolder : MonoBehaviour
	{
		[System.Serializable] public class ToggleStateEvent : UnityEvent { };

		[SerializeField]
		[NotNull]
		private Toggle toggle;

		[SerializeField]
		private Toggle.ToggleEvent action;

		[SerializeField]
		private ToggleStateEvent actionTransitToTrue;

		[SerializeField]
		private ToggleStateEvent actionTransitToFalse;

		private void Start()
		{
			toggle.onValueChanged.AddListener( (enable) =>
			{
				action.Invoke(enable);

				// Runs after the bool event, so switching on fires action(true) and then
				// actionTransitToTrue.
				if (enable)
				{
					actionTransitToTrue.Invoke();
				}
				else
				{
					actionTransitToFalse.Invoke();
				}
			} );
		}
	}
}
