/*
 * Base for quest-selection buttons. It stores the dungeon instance and difficulty a button
 * represents, and routes the Unity Button's click to select callbacks that receive the button
 * itself. Initialize clears every click listener, so AddOnSelectEvent must be called after each
 * Initialize or the callbacks are lost.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace QuestSelect
{
	public abstract class QuestButtonBase : MonoBehaviour
	{
		[SerializeField, Header( "GameObjects" )]
		private Button m_button;



		/// <summary>
		/// Holds an empty instance and Normal difficulty until Initialize replaces them.
		/// </summary>
		private QmaDungeonInstanceData			m_instanceData		= new QmaDungeonInstanceData();
		public QmaDungeonInstanceData instanceData { get { return m_instanceData; } }

		private QmaEnums.DungeonDifficulty		m_difficulty		= QmaEnums.DungeonDifficulty.Normal;
		public QmaEnums.DungeonDifficulty Difficulty { get { return m_difficulty; } }



		public virtual void Initialize( QmaDungeonInstanceData _instanceData, QmaEnums.DungeonDifficulty _difficulty )
		{
			m_instanceData = _instanceData;
			m_difficulty = _difficulty;
			m_button.onClick.RemoveAllListeners();
		}

		public void AddOnSelectEvent( UnityAction<QuestButtonBase> _onSelect )
		{
			m_button.onClick.AddListener( () => 
			{
				_onSelect.Invoke( this );
			});
		}

		/// <summary>
		/// Runs the click listeners from code and plays the pressed animation, as if the button had
		/// been tapped.
		/// </summary>
		public void SelectButtonInvoke()
		{
			m_button.onClick.Invoke();
			
			m_button.animator.SetTrigger( m_button.animationTriggers.pressedTrigger );
		}

		public void SetButtonInteractable( bool _interactable )
		{
			m_button.interactable = _interactable;
		}

		public void SetButtonEnable( bool _enable )
		{
			m_button.enabled = _enable;
		}
	}
}
