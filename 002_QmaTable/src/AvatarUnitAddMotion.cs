/*
 * Counts down a random wait of 8 to 15 seconds each frame. When the wait runs out, it fires one of
 * three animation triggers, picked at random, on the QmaAvatarUnit of the same object, then draws
 * a new wait.
 */
using UnityEngine;

/// <summary>
/// 待機中のアバターに、ときどき追加モーションを再生させる
/// </summary>
public class AvatarUnitAddMotion : MonoBehaviour
{
	private static readonly string[] s_motionNames = { "think", "correct", "pleasure" };

	private QmaAvatarUnit m_unit = null;
	private bool m_enableAction = true;
	private float m_waitTime = 0.0f;

	/// <summary>追加モーションの有効/無効</summary>
	public bool EnableAction
	{
		get { return m_enableAction; }
		set
		{
			// Turning the action back on draws a fresh wait instead of resuming the countdown left
			// when it was turned off.
			if (value && !m_enableAction)
			{
				ResetWaitTime();
			}
			m_enableAction = value;
		}
	}

	private void Start()
	{
		ResetWaitTime();
	}

	private void Update()
	{
		if (!m_enableAction)
		{
			return;
		}
		if (m_unit == null)
		{
			// Looked up lazily, and looked up again each frame while it is missing.
			m_unit = GetComponent<QmaAvatarUnit>();
		}
		if (m_unit == null || m_unit.GetMainAnimator() == null)
		{
			return;
		}

		m_waitTime -= Time.deltaTime;
		if (m_waitTime > 0.0f)
		{
			return;
		}
		// The integer Range excludes its upper bound, so each of the three names can be picked.
		m_unit.SetAnimationTrigger(s_motionNames[Random.Range(0, s_motionNames.Length)]);
		ResetWaitTime();
	}

	private void ResetWaitTime()
	{
		m_waitTime = Random.Range(8.0f, 15.0f);
	}
}
