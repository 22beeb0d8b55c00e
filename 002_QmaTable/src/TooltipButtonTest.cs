/*
 * On each click, instantiates a new tooltip and configures it with this button's RectTransform,
 * the display area, the canvas and a fixed message.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TooltipButtonTest : MonoBehaviour
{
    [SerializeField]
    Tooltip _tooltip;
    [SerializeField]
    Canvas _canvas;
    [SerializeField]
    TooltipDisplayArea _displayArea;

    Button _btn;

    private void Awake()
    {
        // Cached in Awake so Start can register the click listener; RequireComponent guarantees
        // the Button exists.
        _btn = gameObject.GetComponent<Button>();
    }

    void Start()
    {
        _btn.onClick.AddListener(ShowTooltip);
    }

    /// <summary>
    /// ボタンのOnClickにツールチップ表示処理を登録してツールチップの挙動を試験する
    /// </summary>
    private void ShowTooltip()
    {
        RectTransform buttonPos = gameObject.GetComponent<RectTransform>();
        Tooltip tip = Instantiate<Tooltip>(_tooltip);
        tip.SetParameter(buttonPos, _displayArea, _canvas, "ツールチップを表示しているよ。");
    }
}
