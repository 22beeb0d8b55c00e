/*
 * Lets a thumbnail be dragged with the pointer through the EventSystem drag callbacks. When a drag
 * begins it remembers the start position and caches its thumbnail, canvas and rect; during the
 * drag it moves the object to the pointer, and when the drag ends it puts the object back at the
 * start. Each step raises its own event with the thumbnail and the pointer data, and ThumbnailBase
 * forwards these events to its own listeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Thumbnail
{
    [RequireComponent(typeof(ThumbnailBase))]
    public class ThumbnailDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>　紐付ているサムネイル　</summary>
        ThumbnailBase m_thumbnail;
        RectTransform m_rectTransform;
        Canvas m_canvas;

        bool m_bDragEnable = false;
        bool m_bDragFreezAxizX = false;
        bool m_bDragFreezAxizY = false;
        Vector3 m_preDragPosition = new Vector3();

        OnDragEvent m_onDragBegin = new OnDragEvent();
        OnDragEvent m_onDragging = new OnDragEvent();
        OnDragEvent m_onDragEnd = new OnDragEvent();


        public bool DragEnable { get { return m_bDragEnable; } }
        public bool DragFreezAxizX { get { return m_bDragFreezAxizX; } set { m_bDragFreezAxizX = value; } }
        public bool DragFreezAxizY { get { return m_bDragFreezAxizY; } set { m_bDragFreezAxizY = value; } }

        public OnDragEvent onDragBegin { get { return m_onDragBegin; } }
        public OnDragEvent onDragging { get { return m_onDragging; } }
        public OnDragEvent onDragEnd { get { return m_onDragEnd; } } 

        public void OnBeginDrag(PointerEventData pointerEventData)
        {
            // The start position is saved before the object moves so OnEndDrag can snap it back;
            // the references are looked up only here, so OnDrag depends on OnBeginDrag having run
            // first.
            m_preDragPosition = transform.position;

            m_thumbnail = m_thumbnail ?? GetComponent<ThumbnailBase>();
            m_canvas = m_canvas ?? GetComponentInParent<Canvas>();
            m_rectTransform = m_rectTransform ?? GetComponent<RectTransform>();

            // P.1 タッチ座標をドラッグ開始座標に指定する.
            transform.position = GetDragPosition(pointerEventData.position);

            m_onDragBegin.Invoke(m_thumbnail, pointerEventData);
        }

        public void OnDrag(PointerEventData pointerEventData)
        {
            // P.1 タッチ座標をドラッグ座標に指定する.
            transform.position = GetDragPosition(pointerEventData.position);

            m_onDragging.Invoke(m_thumbnail, pointerEventData);
        }

        public void OnEndDrag(PointerEventData pointerEventData)
        {
            // The object returns to its start before onDragEnd fires, so listeners see it back in
            // place and must move it themselves if a drop should stick.
            transform.position = m_preDragPosition;

            m_onDragEnd.Invoke(m_thumbnail, pointerEventData);
        }

        private Vector3 GetDragPosition(Vector2 pointerEventPosition)
        {
            // Converts the screen point to a world point on the rect's plane using the canvas
            // camera; without a rect or canvas the position stays unchanged. A frozen axis keeps
            // its current coordinate, so freezing x lets the thumbnail move only vertically.
            if (m_rectTransform != null && m_canvas != null)
            {
                Vector3 pointToWorldPosition;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(m_rectTransform, pointerEventPosition, m_canvas.worldCamera, out pointToWorldPosition);

                // P.1.3 移動制限されていたら、現在の位置を固定する.
                if(m_bDragFreezAxizX)
                {
                    pointToWorldPosition.x = transform.position.x;
                }
                if(m_bDragFreezAxizY)
                {
                    pointToWorldPosition.y = transform.position.y;
                }

                return pointToWorldPosition;
            }

            return transform.position;
        }
    }
}
