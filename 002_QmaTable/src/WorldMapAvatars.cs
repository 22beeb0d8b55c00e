/*
 * Spawns one avatar unit per deck character and shares them with three runners. Create puts each
 * unit under its own root beneath m_transformAvatarRoot. It starts each unit at the exit runner's
 * position with the same index, then passes the same units and roots to all three runners. Each
 * Play method stops every runner before starting its own, so only one movement plays at a time.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldMapAvatars : MonoBehaviour
{
	[ObjNullChecker.NotNull]
	[SerializeField]
	Transform m_transformAvatarRoot;

	[ObjNullChecker.NotNull]
	[SerializeField]
	AvatarRunner m_runnerIn;

	[ObjNullChecker.NotNull]
	[SerializeField]
	AvatarRunner m_runnerOut;

	[ObjNullChecker.NotNull]
	[SerializeField]
	AvatarRunner m_runnerGoal;

	/// <summary>
	/// There are four fixed slots, so a deck of five or more characters makes Create throw at index
	/// four.
	/// </summary>
	GameObject[] m_objAvatars = new GameObject[4];
	List<QmaAvatarGameUnit> m_units = new List<QmaAvatarGameUnit>();
	List<GameObject> m_unitRoots = new List<GameObject>();

	void Start()
	{
	}

	public void Create()
	{
		List<QmaCharacterInstanceData> deck = ResponseCacheBase<CharacterCache>.Instance.Deck;
		for (int index = 0; index < deck.Count; index++)
		{
			int loop = index;
			QmaCharacterInstanceData instanceData = deck[loop];
			m_objAvatars[loop] = new GameObject("Avatar" + loop);

			GameObject root = new GameObject("AvatarRoot" + loop);
			QmaAvatarGameUnit component = m_objAvatars[loop].AddComponent<QmaAvatarGameUnit>();
			{
				root.transform.SetParent(m_transformAvatarRoot);
				component.transform.SetParent(root.transform);
				// Index i reads the exit runner's i-th position, so that runner needs at least as
				// many positions as the deck has characters.
				component.transform.position = m_runnerOut.Positions[loop].position;
				component.transform.localScale = Vector3.one * 1.0f;

				m_units.Add(component);
				m_unitRoots.Add(root);
			}
		}

		m_runnerIn.SetUnits(m_units.ToArray(), m_unitRoots.ToArray());
		m_runnerOut.SetUnits(m_units.ToArray(), m_unitRoots.ToArray());
		m_runnerGoal.SetUnits(m_units.ToArray(), m_unitRoots.ToArray());
	}

	public void PlayIn()
	{
		Stop();
		m_runnerIn.Play();
	}

	public void PlayOut()
	{
		Stop();
		m_runnerOut.Play();
	}

	public void PlayLetsGo(Transform target)
	{
		Stop();
		m_runnerGoal.Play();
	}

	public void Stop()
	{
		m_runnerIn.Stop();
		m_runnerOut.Stop();
		m_runnerGoal.Stop();
	}
}
