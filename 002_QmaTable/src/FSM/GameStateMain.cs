/*
 * Defines the pieces of a finite state machine: a State carries a name and three callback events
 * for entering, per-loop execution and leaving, and a Transition value names a move from one State
 * to another. The callbacks run only when the matching OnEnter, OnExecute or OnExit method is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// State
/// </summary>
namespace FSM
{
	/// <summary>
	/// State.
	/// </summary>
	public class State
	{
		string m_name = string.Empty;

		UnityEngine.Events.UnityEvent m_onEnter = new UnityEngine.Events.UnityEvent();
		UnityEngine.Events.UnityEvent m_onExecute = new UnityEngine.Events.UnityEvent();
		UnityEngine.Events.UnityEvent m_onExit = new UnityEngine.Events.UnityEvent();

		/// <summary>
		/// Leaves the name empty, so IsValid returns false for a State built this way.
		/// </summary>
		public State()
		{}
		public State(string _name, UnityEngine.Events.UnityAction _onEnter, UnityEngine.Events.UnityAction _onExecute, UnityEngine.Events.UnityAction _onExit)
		{
			this.m_name = _name;
			// A null action is skipped, so a State may have any subset of the three callbacks, and
			// invoking an event with no listener does nothing.
			if(_onEnter != null) this.m_onEnter.AddListener( _onEnter );
			if(_onExecute != null) this.m_onExecute.AddListener( _onExecute );
			if(_onExit != null) this.m_onExit.AddListener( _onExit );
		}

		public string name{ get{ return this.m_name; } }
		/// <summary>
		/// 侵入イベント
		/// </summary>
		public void OnEnter()
		{
			this.m_onEnter.Invoke();
		}

		/// <summary>
		/// ゲームループ
		/// </summary>
		public void OnExecute()
		{
			this.m_onExecute.Invoke();
		}

		/// <summary>
		/// 退出イベント
		/// </summary>
		public void OnExit()
		{
			this.m_onExit.Invoke();
		}

		/// <summary>
		/// 有効な状態かどうか.
		/// </summary>
		/// <returns><c>true</c> if is valid; otherwise, <c>false</c>.</returns>
		public bool IsValid()
		{
			return this.m_name != null && this.m_name != string.Empty;
		}
	}

	/// <summary>
	/// 遷移ルール.
	/// </summary>
	public struct Transition
	{
		public Transition(string _name, State _nameFrom, State _nameTo)
		{
			this.m_name = _name;
			this.m_stateFrom = _nameFrom;
			this.m_stateTo = _nameTo;
		}
		string m_name;
		State m_stateFrom;
		State m_stateTo;

		public string name { get{ return this.m_name; } }
		public State stateFrom { get{ return this.m_stateFrom; } }
		public State stateTo { get{ return this.m_stateTo; } }
	}

}
