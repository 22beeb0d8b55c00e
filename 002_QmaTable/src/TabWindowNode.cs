/*
 * Holds one tab's serialized name and button. TabWindow reads both and reports this name when the
 * button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TabWindowNode : MonoBehaviour {

    /// <summary> タブに登録する名前 </summary>
    [SerializeField]
    private string m_tabName;
    public string tabName { get { return this.m_tabName; } }

    /// <summary> タブボタン </summary>
    [SerializeField]
    private Button m_button;
    public Button button { get { return this.m_button; } }
}
