/*
 * Destroys its game object once the animator found on it or its children finishes playing. The
 * wait runs as a coroutine, started either in Start when m_StartToUpdate is set or later through
 * UpdateStart. Setup overwrites the serialized options, so it must run before Start for Start to
 * use the new values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 演出用のアニメーションが完了したら、自分自身と子のアニメーターを破棄するスクリプト
public class AnimatorDestroyer : MonoBehaviour
{

	Animator animator;

	[SerializeField]
	public bool m_StartToUpdate;      // Startの時点でアニメーションを考慮するか？

	[SerializeField]
	string m_TriggerName;    // Updateの開始時に発火する、トリガーの名称

	[SerializeField]
	bool m_StartWithTrigger; // 　トリガーを発火するかどうかの指定

	[SerializeField]
	string m_StateName;      // アニメーションの名称

	[SerializeField]
	bool m_EndWithState;     // 指定したアニメーションの終了か？　それともアニメーション全体か？


	private AnimatorDestroyer()
	{
	}

	// StartToUpdateを指定することで、Update処理を外部から実行するかどうかを決めます
	public void Setup( bool startToUpdate = false, bool startWithTrigger = false, string triggerName = "", bool endWithState = false, string stateName = "") {
		m_StartToUpdate   = startToUpdate;
		m_TriggerName     = triggerName;
		m_StartWithTrigger= startWithTrigger;
		m_StateName       = stateName;
		m_EndWithState    = endWithState;
	}

	void Awake()
	{
		animator            = GetComponentInChildren<Animator>();
	}
	void Start()
	{
		if(m_StartToUpdate)
		{
			StartCoroutine(CoUpdate());
		}
	}

	// スタート地点以外からUpdateを開始したい場合に使います
	public void UpdateStart()
	{
		StartCoroutine(CoUpdate());
	}

	private IEnumerator CoUpdate()
	{
		// The trigger fires first, if one is asked for. The coroutine then waits for the named
		// state or for the animation as a whole, as m_EndWithState chooses. Only then does it
		// destroy the whole object, not just this component.
		if(m_StartWithTrigger)
		{
			animator.SetTrigger(m_TriggerName);
		}
		if(m_EndWithState) {
			yield return Utils.WaitAnimEnd(animator, m_StateName);
		}
		else {
			yield return Utils.WaitAnimEnd(animator);
		}
		Destroy( gameObject );
	}
}
