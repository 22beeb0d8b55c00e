/*
 * SetState exits the current state, records it as the previous one and enters the named state;
 * Update runs the current state.
 */
using System.Collections.Generic;

namespace FSM
{
	public class StateMachine
	{
		Dictionary<string, State> m_states = new Dictionary<string, State>();
		/// <summary>
		/// A blank placeholder, so the first SetState calls OnExit on it.
		/// </summary>
		State m_state = new State();
		State m_statePrev = new State();

		public void AddState(State _state)
		{
			m_states[_state.name] = _state;
		}

		public void SetState(string _name)
		{
			State next = m_states[_name];
			m_state.OnExit();
			m_statePrev = m_state;
			m_state = next;
			m_state.OnEnter();
		}

		public State GetState()
		{
			return m_state;
		}

		public State GetStatePrev()
		{
			return m_statePrev;
		}

		public void Update()
		{
			m_state.OnExecute();
		}
	}
}
