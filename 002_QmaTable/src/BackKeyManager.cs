/*
 * Keeps back-key handlers as a stack keyed by name. Registering a key again moves it to the top,
 * and each back-key press calls only the most recent handler.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public class BackKeyManager : SingletonBehaviour<BackKeyManager>
{
	List<KeyValuePair<string, UnityAction>> m_actions = new List<KeyValuePair<string, UnityAction>>();

	public void Regist(string key, UnityAction action)
	{
		Unregist(key);
		m_actions.Add(new KeyValuePair<string, UnityAction>(key, action));
	}

	public void Unregist(string key)
	{
		m_actions.RemoveAll(a => a.Key == key);
	}

	public void Clear()
	{
		m_actions.Clear();
	}

	void Update()
	{
		if (m_actions.Count > 0 && QMAInput.IsTriggerBackKey())
		{
			m_actions[m_actions.Count - 1].Value();
		}
	}
}
