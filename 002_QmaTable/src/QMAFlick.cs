/*
 * Turns the end of a pointer drag into one of four flick events. The last pointer movement is
 * ignored if it is too short; otherwise its direction is tested against up, down, left and right
 * in that order, and the first match fires its UnityEvent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class QMAFlick : MonoBehaviour, IEndDragHandler

{

    /// <summary>
    /// Minimum length of eventData.delta, the pointer movement since the previous event rather than
    /// the whole drag distance.
    /// </summary>
    [SerializeField, Header("フリック設定"), Range(0f, 30f)]

    private float m_enableMagnitude = 1f;

    /// <summary>
    /// Left and right count when the movement is under this many degrees from the axis; with the
    /// defaults 60 and 30 the horizontal and vertical cones meet without overlapping, and smaller
    /// sums leave diagonals that fire nothing.
    /// </summary>
    [SerializeField, Range(0f, 180f)]

    private float m_enableHorizontalAngle = 60f;

    [SerializeField, Range(0f, 180f)]

    private float m_enableVerticalAngle = 30f;



    [SerializeField, Header("イベント設定")]

    private UnityEvent m_onFlickUp = new UnityEvent();

    [SerializeField]

    private UnityEvent m_onFlickDown = new UnityEvent();

    [SerializeField]

    private UnityEvent m_onFlickLeft = new UnityEvent();

    [SerializeField]

    private UnityEvent m_onFlickRight = new UnityEvent();



    /// <summary>

    /// 上フリック時に呼ばれるイベントリスト

    /// </summary>

    public UnityEvent onFlickUp { get { return m_onFlickUp; } }



    /// <summary>

    /// 下フリック時に呼ばれるイベントリスト

    /// </summary>

    public UnityEvent onFlickDown { get { return m_onFlickDown; } }



    /// <summary>

    /// 左フリック時に呼ばれるイベントリスト

    /// </summary>

    public UnityEvent onFlickLeft { get { return m_onFlickLeft; } }



    /// <summary>

    /// 右フリック時に呼ばれるイベントリスト

    /// </summary>

    public UnityEvent onFlickRight { get { return m_onFlickRight; } }



    /// <summary>

    /// ドラッグ終了

    /// </summary>

    /// <param name="eventData"></param>

    public void OnEndDrag(PointerEventData eventData)

    {

        //フリックの強さが有効値より小さければ終了
        if (eventData.delta.magnitude < m_enableMagnitude) return;

        //上フリック（Y軸）
        if (Vector2.Angle(Vector2.up, eventData.delta.normalized) < m_enableVerticalAngle)
        {
            // Vertical tests run first, so vertical wins if widened cones overlap. Example: delta
            // (1, 2) has length about 2.24 and lies about 26.6 degrees from up, under 30, so up
            // fires.
            m_onFlickUp.Invoke();
            return;
        }
        //下フリック（Y軸）
        if (Vector2.Angle(Vector2.down, eventData.delta.normalized) < m_enableVerticalAngle)
        {
            m_onFlickDown.Invoke();
            return;
        }

        //左フリック（X軸）
        if (Vector2.Angle(Vector2.left, eventData.delta.normalized) < m_enableHorizontalAngle)
        {
            m_onFlickLeft.Invoke();
            return;
        }
        //右フリック（X軸）
        if (Vector2.Angle(Vector2.right, eventData.delta.normalized) < m_enableHorizontalAngle)
        {
            m_onFlickRight.Invoke();
            return;
        }
    }
}
