/*
 * At start, creates one active copy of the tooltip test button under each attach point, centered
 * on it.
 */
using UnityEngine;

public class TooltipTest : MonoBehaviour
{
    [SerializeField]
    Canvas _canvas;
    [SerializeField]
    TooltipDisplayArea _dispArea;
    [SerializeField]
    RectTransform[] _buttonAttachPoints;
    [SerializeField]
    TooltipButtonTest _tooltipButton;

    /// <summary>
    /// 試験対象のボタンを用意する
    /// </summary>
    void Start()
    {
        for (int i = 0; i < _buttonAttachPoints.Length; i++)
        {
            TooltipButtonTest testButton = Instantiate<TooltipButtonTest>(_tooltipButton);
            testButton.gameObject.SetActive(true);
            // Passing false keeps the copy's local values, and localPosition is then zeroed so the
            // copy sits at its attach point's origin.
            testButton.transform.SetParent(_buttonAttachPoints[i].transform, false);
            testButton.transform.localPosition = Vector3.zero;
        }
    }
}
