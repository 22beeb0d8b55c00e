using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 既存のToggle拡張クラス
/// </summary>
public class QMAToggle : Toggle {
	/// <summary>
	/// isOn プロパティ上書き。
	/// </summary>
	public new bool isOn {
		get { return base.isOn; }
		set {
			// The mark is shown or hidden along with the state, so an off toggle shows no graphic
			// at all rather than a faded one.
			base.isOn = value;
			if (graphic != null) {
				graphic.gameObject.SetActive(value);
			}
		}
	}

	/// <summary>
	/// OnPointerClickメソッド上書き。 
	/// </summary>
	/// <param name="eventData"></param>
	public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
		// Goes through the new isOn, so the mark visibility follows the flipped value.
		isOn = !isOn;
		if (graphic != null) {
			graphic.gameObject.SetActive(isOn);
		}
	}
}
