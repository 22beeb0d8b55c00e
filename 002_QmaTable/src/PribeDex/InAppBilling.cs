/*
 * Runs queued actions on Unity's main thread. RunOnMainThread enqueues under a lock and creates a
 * persistent runner object if none exists; Update drains the queue every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InAppBilling : MonoBehaviour
{
	static readonly Queue<Action> s_actions = new Queue<Action>();
	static InAppBilling s_runner;

	public static void RunOnMainThread(Action action)
	{
		lock (s_actions)
		{
			s_actions.Enqueue(action);
		}
		if (ReferenceEquals(s_runner, null))
		{
			var go = new GameObject("InAppBilling");
			DontDestroyOnLoad(go);
			s_runner = go.AddComponent<InAppBilling>();
		}
	}

	void Update()
	{
		for (;;)
		{
			Action action;
			lock (s_actions)
			{
				if (s_actions.Count == 0) return;
				action = s_actions.Dequeue();
			}
			action();
		}
	}

	void OnDestroy()
	{
		s_runner = null;
	}
}
