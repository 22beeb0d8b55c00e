/*
 * Holds the UI references and settings for a scrolling battle log: a template text, a layout
 * group, the scroll speed in dots per second, the history length, and state for shown lines,
 * queued messages and whether a message is being processed.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class GameBattleLog : MonoBehaviour
{
    //==================================================
    // UI
    //==================================================
    [Header("UI")]

    [SerializeField] private Text m_TextOrg;
    [SerializeField] private Transform m_Trans;

    [SerializeField] private VerticalLayoutGroup m_VLG;

    private Transform m_TransParent;


    //==================================================
    // Adjust
    //==================================================
    [Header("スクロールスピード(dot/sec)")]
    [SerializeField] private float m_ScrollSpeed = 500.0f;

    [Header("履歴数")]
    [SerializeField] private float m_NumHistory = 15;


    private List<Text> m_MessageList = new List<Text>();
    /// <summary>
    /// Messages waiting to be shown are held here as plain strings, apart from the Text objects in
    /// m_MessageList.
    /// </summary>
    private Queue<string> m_MessageQueue = new Queue<string>();
    private bool m_bExecuting;

}
