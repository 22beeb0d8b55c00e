/*
 * Exposes two serialized TextMeshPro labels, which the experience gauge fills with a level-up
 * stat's value and name.
 */
using UnityEngine;
using TMPro;

public class QMAGaugeExpLvUpParam : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI m_textParamName;

    [SerializeField]
    private TextMeshProUGUI m_textParam;

    public TextMeshProUGUI TextParamName { get { return m_textParamName; } }
    public TextMeshProUGUI TextParam { get { return m_textParam; } }
}
