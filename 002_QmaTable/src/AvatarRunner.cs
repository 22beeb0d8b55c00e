/*
 * Moves each avatar by shifting its root object so the avatar's own transform reaches the matching
 * position. The move happens either at once or by linear interpolation over m_runTime inside a
 * coroutine. SetUnits and Play both stop any running move first. Only indices present in all three
 * arrays (units, roots and positions) are used.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 割り当てたアバターを、このランナーの各位置まで走らせる
/// ユニットの i 番目は Positions の i 番目へ向かい、移動はルートごと行う
/// </summary>
public class AvatarRunner : MonoBehaviour
{
	[SerializeField]
	private Transform[] m_positions = new Transform[0];

	[SerializeField]
	private float m_runTime = 1.0f;

	private QmaAvatarGameUnit[] m_units = new QmaAvatarGameUnit[0];
	private GameObject[] m_unitRoots = new GameObject[0];
	private Coroutine m_coroutineRun = null;

	/// <summary>各ユニットの到着位置</summary>
	public Transform[] Positions { get { return m_positions; } }

	public void SetUnits(QmaAvatarGameUnit[] units, GameObject[] unitRoots)
	{
		// The old coroutine would otherwise keep moving the previous units by index.
		Stop();
		m_units = units;
		m_unitRoots = unitRoots;
	}

	/// <summary>
	/// 各ユニットを指定位置へ即座に置く
	/// </summary>
	public void SetUnitsTransform(Transform[] positions)
	{
		for (int i = 0; i < GetCount(positions); i++)
		{
			MoveUnit(i, positions[i].position);
		}
	}

	/// <summary>
	/// 走行開始
	/// </summary>
	public void Play()
	{
		Stop();
		// Unity cannot start a coroutine on an inactive object, so the units are placed at their
		// end positions at once.
		if (!gameObject.activeInHierarchy)
		{
			SetUnitsTransform(m_positions);
			return;
		}
		m_coroutineRun = StartCoroutine(CoRun());
	}

	/// <summary>
	/// 走行停止(その場で止まる)
	/// </summary>
	public void Stop()
	{
		if (m_coroutineRun != null)
		{
			StopCoroutine(m_coroutineRun);
			m_coroutineRun = null;
		}
	}

	private int GetCount(Transform[] positions)
	{
		return Mathf.Min(Mathf.Min(m_units.Length, m_unitRoots.Length), positions.Length);
	}

	private bool IsValidUnit(int index)
	{
		return m_units[index] != null && m_unitRoots[index] != null;
	}

	private void MoveUnit(int index, Vector3 position)
	{
		if (!IsValidUnit(index))
		{
			return;
		}
		Transform root = m_unitRoots[index].transform;
		// The root moves by the gap between the avatar and the target, so the avatar lands on the
		// target even when it is offset from its root.
		root.position += position - m_units[index].transform.position;
	}

	private void SetTrigger(int index, string name)
	{
		if (IsValidUnit(index) && m_units[index].GetMainAnimator() != null)
		{
			m_units[index].SetAnimationTrigger(name);
		}
	}

	private IEnumerator CoRun()
	{
		int count = GetCount(m_positions);
		Vector3[] starts = new Vector3[count];
		bool[] running = new bool[count];
		for (int i = 0; i < count; i++)
		{
			if (!IsValidUnit(i))
			{
				continue;
			}
			starts[i] = m_units[i].transform.position;
			// A unit within 0.01 of its target (0.0001 squared) gets no run trigger and is not
			// moved.
			running[i] = (m_positions[i].position - starts[i]).sqrMagnitude > 0.0001f;
			if (running[i])
			{
				SetTrigger(i, "run");
			}
		}

		float time = 0.0f;
		while (time < m_runTime)
		{
			yield return null;
			time += Time.deltaTime;
			for (int i = 0; i < count; i++)
			{
				if (running[i])
				{
					// The target is read each frame, so a moving target is followed. time /
					// m_runTime can pass 1 on the last frame, but Lerp clamps it.
					MoveUnit(i, Vector3.Lerp(starts[i], m_positions[i].position, time / m_runTime));
				}
			}
		}

		for (int i = 0; i < count; i++)
		{
			if (running[i])
			{
				// Snaps to the exact target to cover a frame that ended short of it, then switches
				// back to neutral.
				MoveUnit(i, m_positions[i].position);
				SetTrigger(i, "neutral");
			}
		}
		m_coroutineRun = null;
	}
}
