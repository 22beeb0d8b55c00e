/*
 * ScrollRect whose dragging can be switched off through Lock. While locked, the begin-drag, drag
 * and end-drag events are not passed to the base class, so dragging cannot move the content. Other
 * ScrollRect input, such as scroll-wheel events, is not overridden and still works.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//-------------------------------------------------------------------------------
/// <summary>
/// 無効化制御を追加したScrollRect
/// </summary>
//-------------------------------------------------------------------------------
public class QmaScrollRect : ScrollRect
{
    //-------------------------------------------
    /// <summary>設定・取得：ロック状態(ロック中はドラッグを無効化)管理フラグ</summary>
    //--------------------
    public bool Lock
    {
        get{return m_lock;}
        set{m_lock = value;}
    }
    /// <summary>ロック状態</summary>
    private bool m_lock;
    //===============================================

    //-------------------------------------------
    /// <summary>ドラッグ開始イベント</summary>
    //-------------------------------------------
    public override void OnBeginDrag(PointerEventData eventData)
    {
        // m_lock is read on every event, so locking partway through a drag stops the remaining
        // drag events from reaching the base class.
        if (!m_lock) base.OnBeginDrag(eventData);   // ロック解除なら連携
    }

    //-------------------------------------------
    /// <summary>ドラッグ中イベント</summary>
    //-------------------------------------------
    public override void OnDrag(PointerEventData eventData)
    {
        if (!m_lock) base.OnDrag(eventData);   // ロック解除なら連携    
    }

    //-------------------------------------------
    /// <summary>ドラッグ終了イベント</summary>
    //-------------------------------------------
    public override void OnEndDrag(PointerEventData eventData)
    {
        if (!m_lock) base.OnEndDrag(eventData);   // ロック解除なら連携     
    }
}
