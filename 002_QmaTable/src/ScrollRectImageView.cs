/*
 * Extends ScrollRect with two-finger zoom of the content. When a drag begins with more than one
 * touch, UpdateContentPivot moves the content pivot under the touch and shifts the position to
 * match, so later scaling grows around that point. Each OnDrag swaps the event position for the
 * touch nearest the previous point, lets the base class scroll, then updates m_scale from the
 * change in distance between the first two touches. Update writes m_scale into the content's
 * localScale every frame and resets everything on a double tap.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectImageView : ScrollRect
{
    /// <summary>
    /// Nearest Canvas up the hierarchy, found in Awake; UpdateContentPivot switches on its render
    /// mode, so a parent Canvas is required.
    /// </summary>
    private Canvas m_canvas;

    [Range(0.0f, 1.0f)]
    public float m_scaleMin = 1.0f;

    [Range(1f, 10.0f)]
    public float m_scaleMax = 3.0f;

    private Vector2 m_startTouchPoint = new Vector2();
    private Vector2 m_lastTouchPoint = new Vector2();
    private Vector2 m_preDragPoint = new Vector2();

    /// <summary>
    /// Zoom factor copied into content.localScale on every Update, so a scale set elsewhere is
    /// overwritten on the next frame.
    /// </summary>
    private float m_scale = 1.0f;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        m_startTouchPoint = eventData.position;
        m_lastTouchPoint = m_startTouchPoint;

        // 2点以上でタッチしたとき
        if (1 < Input.touchCount)
        {
            UpdateContentPivot(eventData, m_startTouchPoint);
        }

        base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // ピンチイン、ピンチアウト時
        if ( 1 < Input.touchCount )
        {
            // Picks the touch closest to the last recorded point, but only if it is strictly
            // closer than the event's own position; e.g. with the last point (100,100), the event
            // at (300,100) and a touch at (110,100), that touch wins at distance 10, so the base
            // scroll follows the same finger instead of jumping.
            int pinchIndex = -1;
            float a = (m_lastTouchPoint - eventData.position).magnitude;
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                float b = (m_lastTouchPoint - t.position).magnitude;
                if (b < a)
                {
                    a = b;
                    pinchIndex = i;
                }
            }

            if ( 0 <= pinchIndex )
            {
                eventData.position = Input.GetTouch(pinchIndex).position;
            }
        }

        m_lastTouchPoint = eventData.position;
        base.OnDrag(eventData);
        UpdatePinchInOutScale();
    }

    /// <summary>
	/// コンテンツのピボットを更新する
	/// </summary>
	private void UpdateContentPivot(PointerEventData eventData, Vector2 screenTouchPoint)
    {
        var localPosition = new Vector2();
        var content = this.content;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            content, screenTouchPoint, eventData.enterEventCamera, out localPosition);

        var originalWidth = content.sizeDelta.x * content.localScale.x;
        var originalHeight = content.sizeDelta.y * content.localScale.y;

        var oldPivot = content.pivot;

        // 新しいピボット位置を設定
        // Note : 0 ~ 1で正規化(Clamp)
        var newPivot = content.pivot;
        // The pivot is the touch point's fraction of the unscaled size. For example, width 400 at
        // scale 1 with pivot 0.5 and local x 100 gives (100 + 200) / 400 = 0.75.
        newPivot.x = Mathf.Min(Mathf.Max((localPosition.x + (content.sizeDelta.x * oldPivot.x)) / content.sizeDelta.x, 0f), 1);
        newPivot.y = Mathf.Min(Mathf.Max((localPosition.y + (content.sizeDelta.y * oldPivot.y)) / content.sizeDelta.y, 0f), 1);

        content.pivot = newPivot;

        // 座標も移動させる
        var offsetX = (oldPivot.x * originalWidth) - (newPivot.x * originalWidth);
        var offsetY = (oldPivot.y * originalHeight) - (newPivot.y * originalHeight);

        // Both screen-space modes apply the same shift, and world space none: changing the pivot
        // alone would slide the content by the pivot change times its displayed size. With width
        // 400 at scale 1 and the pivot going from 0.5 to 0.75, offsetX = 200 − 300 = −100, so
        // localPosition.x rises by 100.
        switch (m_canvas.renderMode)
        {
            case RenderMode.ScreenSpaceCamera:
                content.localPosition = new Vector3(content.localPosition.x - offsetX, content.localPosition.y - offsetY, content.localPosition.z);
                break;
            case RenderMode.ScreenSpaceOverlay:
                content.localPosition = new Vector3(content.localPosition.x - offsetX, content.localPosition.y - offsetY, content.localPosition.z);
                break;
            case RenderMode.WorldSpace:
                break;
        }
    }

    /// <summary>
    /// ピンチアウト・インによるコンテンツのスケール値を更新させる
    /// </summary>
    private void UpdatePinchInOutScale()
    {
        // Scaling needs exactly two touches; with three or more the scale stays as it is.
        if (Input.touchCount == 2)
        {
            var touch1 = Input.GetTouch(0);
            var touch2 = Input.GetTouch(1);

            float deltaX = Mathf.Abs(touch1.position.x - touch2.position.x);
            float deltaY = Mathf.Abs(touch1.position.y - touch2.position.y);

            if ( touch2.phase == TouchPhase.Began)
            {
                m_preDragPoint.x = deltaX;
                m_preDragPoint.y = deltaY;
            }
            else if ( touch1.phase == TouchPhase.Moved && touch2.phase == TouchPhase.Moved )
            {
                // 1つ前の座標を出す
                Vector2 prevPosition1 = touch1.position - touch1.deltaPosition;
                Vector2 prevPosition2 = touch2.position - touch2.deltaPosition;

                // 1つ前の2点間と、現在のタッチしている2点間の座標を求める
                float prevTouchDeltaMag = (prevPosition1 - prevPosition2).magnitude;
                float touchDeltaMag = (touch1.position - touch2.position).magnitude;
                float magnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
                // Each pixel of lost distance lowers the scale by 0.01: touches moving from 200 to
                // 250 pixels apart give magnitudeDiff −50, so m_scale rises by 0.5 before clamping
                // to [m_scaleMin, m_scaleMax].
                m_scale -= magnitudeDiff * 0.01f;
                m_scale = Mathf.Clamp(m_scale, m_scaleMin, m_scaleMax);
            }

            m_preDragPoint.x = deltaX;
            m_preDragPoint.y = deltaY;
        }
    }

    /// <summary>
    /// 状態をデフォルトに戻す
    /// </summary>
    private void SetToDefault()
    {
        // Undoes both the zoom and any pivot shift made by UpdateContentPivot.
        m_scale = 1.0f;
        var rect = base.content;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.localPosition = Vector2.zero;
        rect.localScale = new Vector3(m_scale, m_scale, 1f);
    }

    protected override void Awake()
    {
        base.Awake();
        m_canvas = base.gameObject.GetComponentInParent<Canvas>();
    }

    void Update()
    {
        var rect = base.content;

        if ( 0 < Input.touchCount )
        {
            foreach (var touch in Input.touches)
            {
                // A touch on its second or later tap resets once, and the remaining touches are
                // not checked.
                if( 2 <= touch.tapCount )
                {
                    SetToDefault();
                    break;
                }
            }
        }

        rect.localScale = new Vector3(m_scale, m_scale, 1f);
    }
}
