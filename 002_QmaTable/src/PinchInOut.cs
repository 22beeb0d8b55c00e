/*
 * Scales m_target with a two-finger pinch and resets it with a double tap. In Free, two touches
 * record the current x scale and switch to Pinch, and a tap close in place and time to the
 * previous one resets the scale. In Pinch, the scale follows the change in finger distance until
 * the touch count is no longer two.
 */
using UnityEngine;

public class PinchInOut : MonoBehaviour
{
    private enum State
    {
        Free,
        Pinch,
    }

    private State m_state;

    [SerializeField]
    private Transform m_target;

    [SerializeField, Range(0, 10)]
    private float m_minScale = 0.25f;
    [SerializeField, Range(0, 10)]
    private float m_maxScale = 3.0f;

    private float beginScale = 1.0f;

    private QMAInput.TouchInfo m_preTapInfo = new QMAInput.TouchInfo();

    public Transform Target
    {
        get { return m_target; }
        set { m_target = value; }
    }

    void Awake()
    {
    }

    void OnEnable()
    {
        m_state = State.Free;
    }

    void OnDisable()
    {
        m_state = State.Free;
    }

    void Update()
    {
        if (m_target == null)
        {
            return;
        }

        switch (m_state)
        {
            case State.Free:
                if (QMAInput.GetTouchCount() == 2)
                {
                    beginScale = m_target.localScale.x;
                    m_state = State.Pinch;
                }

                if (QMAInput.GetTapCount() == 1)
                {
                    // A double tap means the new tap began less than 50 units from the previous
                    // one and less than 0.3 seconds after it.
                    if (Vector3.Distance(QMAInput.GetTap(0).beginPosition, m_preTapInfo.beginPosition) < 50 &&
                        QMAInput.GetTap(0).timestamp - m_preTapInfo.timestamp < 0.3f)
                    {
                        m_target.localScale = Vector3.one;
                    }
                    m_preTapInfo = QMAInput.GetTap(0);
                }

                break;
            case State.Pinch:
                if (QMAInput.GetTouchCount() == 2)
                {
                    var preDis = Mathf.Abs((QMAInput.GetTouch(1).beginPosition - QMAInput.GetTouch(0).beginPosition).magnitude);
                    var curDis = Mathf.Abs((QMAInput.GetTouch(1).currentPosition - QMAInput.GetTouch(0).currentPosition).magnitude);
                    // Each unit of distance change adds 0.01; e.g. beginScale 1 with fingers
                    // moving from 200 to 300 apart gives 2.0, which is then clamped to the min and
                    // max.
                    var scale = Mathf.Clamp(beginScale + (curDis - preDis) * 0.01f, m_minScale, m_maxScale);
                    m_target.localScale = new Vector3(scale, scale, 1);
                }
                else
                {
                    m_state = State.Free;
                }
                break;
        }
    }
}
