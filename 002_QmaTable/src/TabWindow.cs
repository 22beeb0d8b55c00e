/*
 * Collects the tab nodes under this object when it starts and wires each node's button, so that a
 * click raises the tab-changed event with that node's tab name. Listeners subscribe through
 * onTabChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TabWindow : MonoBehaviour {

    private List<TabWindowNode> m_tabNodes = new List<TabWindowNode>();

    [Serializable]
    public class TabChangeEvent : UnityEvent<string> { }
    
    [SerializeField]
    private TabChangeEvent m_onTabChanged = new TabChangeEvent();
    public TabChangeEvent onTabChanged { get { return this.m_onTabChanged; } }

    // Use this for initialization
    void Start () {
        // Only nodes that are active at Start are found, because inactive children are skipped by
        // default. Nodes added later are not wired here.
        this.m_tabNodes = new List<TabWindowNode>( this.gameObject.GetComponentsInChildren<TabWindowNode>() );

        for(int imI = 0; imI < this.m_tabNodes.Count; ++imI)
        {
            var node = this.m_tabNodes[imI];
            // node is declared inside the loop, so each listener captures its own node rather than
            // the last one.
            node.button.onClick.AddListener(()=>{
                this.m_onTabChanged.Invoke( node.tabName );
            });
        }
    }
}
