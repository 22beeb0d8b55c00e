/*
 * Forwards each click of the assigned Button to an event configured on this component in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static ObjNullChecker;

namespace EventHolder
{
	public class ButtonEventHolder : MonoBehaviour
	{
		[SerializeField]
		[NotNull]
		private Button button;

		[SerializeField]
		private Button.ButtonClickedEvent action;

		private void Start()
		{
			button.onClick.AddListener( () =>
			{
				action.Invoke();
			} );
		}
	}
}
