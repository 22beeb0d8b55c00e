/*
 * A Toggle whose left clicks can be handed to a callback, which decides whether to apply them by
 * calling OnPointerClickBase. Without a callback it behaves as a plain Toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SortFilterToggle : Toggle
{
    /// <summary>トグルのクリック時のコールバック</summary>
    public delegate void OnClickCallback(SortFilterToggle toggle, PointerEventData eventData);

    /// <summary>コールバック</summary>
    private OnClickCallback _callback = null;

    /// <summary>
    /// コールバックの参照取得
    /// </summary>
    public OnClickCallback callback
    {
        get { return _callback; }
        set { _callback = value; }
    }

    /// <summary>
    /// クリック時の処理
    /// </summary>
    /// <param name="eventData">イベントデータ</param>
    public override void OnPointerClick(PointerEventData eventData)
    {
        // 右クリック/中クリックによる切り替えは不正防止の為に無効扱い
        if (eventData.button != PointerEventData.InputButton.Left) return;

        // The callback replaces the normal toggle change; nothing changes unless it calls
        // OnPointerClickBase.
        if (null != _callback)
        {
            _callback(this, eventData);
        }
        else
        {
            base.OnPointerClick(eventData);
        }
    }

    /// <summary>
    /// 送信時の処理
    /// </summary>
    /// <param name="eventData">イベントデータ</param>
    public override void OnSubmit(BaseEventData eventData)
    {
        // Submit events go straight to Toggle and do not pass through the callback.
        base.OnSubmit(eventData);
    }

    /// <summary>
    /// ON/OFFの変更の処理
    /// </summary>
    /// <param name="eventData">イベントデータ</param>
    public void OnPointerClickBase(PointerEventData eventData)
    {
        // Skips the button filter and the callback check in the override above.
        base.OnPointerClick(eventData);
    }
}
