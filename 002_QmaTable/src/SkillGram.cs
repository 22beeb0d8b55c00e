/*
 * Particle that bursts from its spawn point in a random direction, slows to a stop, then homes in
 * on a skill gauge button with rising speed. On arrival, or after one second of homing, it credits
 * its amount to the gauge, plays the gauge effect and reports through the end callback. Setup must
 * run first, because it sets the step, speed and direction.
 */
using UnityEngine;

public class SkillGram : MonoBehaviour
{
    public delegate void EndCallback(SkillGram skillGram);

    #region Serialize Members
    [SerializeField]
    private float m_FallSpeedMin = 100f;
    [SerializeField]
    private float m_FallSpeedMax = 200f;

    /// <summary>
    /// Speed lost per second while falling. With the defaults, a start speed of 200 reaches zero
    /// after 0.25 s.
    /// </summary>
    [SerializeField]
    private float m_FallDecay = 800f;

    /// <summary>
    /// Minimum time since Setup before homing may start. Homing also requires that the fall speed
    /// has dropped below zero.
    /// </summary>
    [SerializeField]
    private float m_CollectWait = 0.4f;
    [SerializeField]
    private float m_CollectInitial = 80f;
    [SerializeField]
    private float m_CollectAcc = 300f;
    #endregion

    public void Setup(GameSkillGaugeButton targrt, uint add, EndCallback callback)
    {
        m_Targrt = targrt;
        m_Add = add;
        m_Callback = callback;

        // Vector3.right rotated about Z by an integer angle from 0 to 359 degrees, so the burst
        // stays in the XY plane.
        m_FallVector = Quaternion.Euler(0f, 0f, Random.Range(0, 360)) * s_InitialVector;
        m_Speed = Random.Range(m_FallSpeedMin, m_FallSpeedMax);

        m_Timer = 0f;
        m_Step = Step.Fall;
    }

    #region Privates
    private GameSkillGaugeButton m_Targrt;
    private uint m_Add;
    private EndCallback m_Callback;

    private enum Step
    {
        Fall,
        Collect,
        End,
    }
    private Step m_Step;

    private Vector3 m_FallVector;

    private float m_Speed;
    private float m_Timer;

    private static Vector3 s_InitialVector = Vector3.right;
    #endregion

    #region Behaviour Methods
    // Use this for initialization
    private void Start ()
    {
	
	}
	
	// Update is called once per frame
	private void Update ()
    {
        switch (m_Step)
        {
            case Step.Fall:
                // 初速度分移動
                if (m_Speed > 0)
                {
                    Vector3 move = m_FallVector * (m_Speed * Time.deltaTime);

                    transform.position += move;
                    m_Speed -= m_FallDecay * Time.deltaTime;
                }
                
                // ちょっとだけ待って
                m_Timer += Time.deltaTime;
                if (m_Speed < 0f && m_Timer > m_CollectWait)
                {
                    m_Timer = 0f;
                    m_Speed = m_CollectInitial;
                    m_Step = Step.Collect;
                }
                break;
            case Step.Collect:
                // ターゲットに吸い込まれていく
                Vector3 localPos = m_Targrt.transform.position - transform.position;
                float sqrDist = localPos.sqrMagnitude;
                localPos.Normalize();

                float moveDist = m_Speed * Time.deltaTime;
                // Comparing squared lengths avoids a square root. Arrival means the target is
                // closer than this frame's step.
                if (sqrDist < moveDist * moveDist)
                {
                    if (m_Callback != null)
                    {
                        EndProc();
                    }
                }
                else
                {
                    transform.position += localPos * (m_Speed * Time.deltaTime);
                }

                m_Timer += Time.deltaTime;
                m_Speed += m_CollectAcc * Time.deltaTime;

                // やーめた
                if (m_Timer > 1)
                {
                    // Homing is cut off after one second, and the amount is delivered even if the
                    // target was not reached.
                    EndProc();
                }
                break;
            case Step.End:
                break;

        }
    }
    #endregion


    private void EndProc()
    {
        // The gauge is credited before the callback runs, since the manager's callback deactivates
        // this object and returns it to the pool.
        m_Targrt.AddGaugeValue((int)m_Add);
        m_Callback(this);
        m_Step = Step.End;
        m_Targrt.PlayGaugeAddEffect();
    }
}
