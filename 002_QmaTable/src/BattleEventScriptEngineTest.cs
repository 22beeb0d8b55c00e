/*
 * Attaches a battle event script engine to its own object on Awake and plays a sample script from
 * an on-screen button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleEventScriptEngineTest : MonoBehaviour
{
	BattleEventScriptEngine m_scriptEngine = null;
	BattleEventCommandsBase m_commands = new BattleEventCommandsBase();
	// Use this for initialization
	void Awake()
	{
		m_scriptEngine = this.gameObject.AddComponent<BattleEventScriptEngine>();
		m_scriptEngine.Initialize(m_commands);
	}

	private void OnGUI()
	{
		if(GUILayout.Button("サンプル読み込み"))
		{
			// The engine takes a queue of script paths; here the queue holds a single file.
			Queue<string> path = new Queue<string>();
			path.Enqueue("BattleEventSample.txt");
			StartCoroutine(m_scriptEngine.CoScriptPlay(path));
		}
	}
}
