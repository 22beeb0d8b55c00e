/*
 * Relays the Toggle's value changes to two UnityEvents, one fired when it turns on and one when it
 * turns off.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleEventEx : MonoBehaviour {

    /// <summary>
    /// Trueに変更した時のイベント
    /// </summary>
    public UnityEvent m_onValueChangedToTrue;

    /// <summary>
    /// Falseに変更した時のイベント
    /// </summary>
    public UnityEvent m_onValueChangedToFalse;

    // Use this for initialization
    void Start () {

        Toggle toggle = base.gameObject.GetComponent<Toggle>();
        if (null != toggle) {
            // Listeners are added in Start, so changes before Start are not relayed. Each listener
            // ignores the other value.
            toggle.onValueChanged.AddListener((bool val) => {
                if (val == true) {
                    m_onValueChangedToTrue.Invoke();
                }
            });

            toggle.onValueChanged.AddListener((bool val) => {
                if (val == false)
                {
                    m_onValueChangedToFalse.Invoke();
                }
            });
        }
    }
}
