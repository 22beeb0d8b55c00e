/*
 * Drives the confirmation panel shown before starting a quest. Initialize rebuilds the panel for
 * one dungeon and difficulty: deck avatars, stamina cost, and one sub-quest row per mission that
 * has a reward. CoPlayIn and CoPlayOut run the open and close animations and lock or unlock every
 * button around them. CoConfirm loops through a view step, a stamina check, stamina recovery and a
 * yes/no dialog, then hands a Result to its callback. Opening a character's detail scene from the
 * deck disables all panel buttons until that scene is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Collections;
using System.Collections.Generic;


namespace QuestSelect
{
	public class QuestComfirm : MonoBehaviour
	{
		/// <summary>
		/// Steps of CoConfirm's loop. Enter and QuestView share the value 0, so the loop starts at
		/// the view step under either name.
		/// </summary>
		private enum Step
		{
			Enter = 0,
			QuestView = 0,
			CheckAp,
			RecoverAp,
			Confirm,
			Exit,
		}



		/// <summary>
		/// Outcome passed to CoConfirm's callback. bOk ends true only after yes in the final
		/// dialog, bCancel is true after a close button, and comfirmData is the quest data in use.
		/// </summary>
		public class Result
		{
			public bool bOk;
			public bool bCancel;
			public QmaDungeonInstanceData.QuestData comfirmData;
		}




		//cmp	

		[SerializeField, ObjNullChecker.NotNull, Header( "GameObjects" )]
		private Transform m_transformChallangeRoot;

		[SerializeField, ObjNullChecker.NotNull]
		private DungeonResult.SubQuestNode	m_copyObjChallangeNode;

		[SerializeField, ObjNullChecker.NotNull]
		private Button	m_buttonOk;

		[SerializeField, ObjNullChecker.NotNull]
		private Button[]	m_buttonCloses;

		[SerializeField, ObjNullChecker.NotNull]
		private TextMeshProUGUI	m_textStamina;

		[SerializeField, ObjNullChecker.NotNull]
		private MyPageCharaInfo[] m_charaInfoList;

		[SerializeField, ObjNullChecker.NotNull]
		private Animator	m_animator;



		//state
		private List<DungeonResult.SubQuestNode>	m_subQuestNodeList	= new List<DungeonResult.SubQuestNode>();
	
		//data
		private QmaDungeonInstanceData	m_dungeonData	= new QmaDungeonInstanceData();
		private QmaDungeonInstanceData.QuestData m_questData = new QmaDungeonInstanceData.QuestData();



		/// <summary>
		/// The template row stays inactive; only the clones made by AddChallange are shown.
		/// </summary>
		private void Awake()
		{
			m_copyObjChallangeNode.gameObject.SetActive( false );
		}




		public void Initialize( QmaDungeonInstanceData _dungeonInstanceData, QmaEnums.DungeonDifficulty _difficulty, List<QmaCharacterInstanceData> _deckData, SceneStackBase _sceneStack )
		{
			// Removes rows from an earlier Initialize so that repeated calls do not pile up
			// mission rows.
			Clear();

			m_dungeonData = _dungeonInstanceData;
			m_questData = m_dungeonData.GetQuestData( _difficulty );

			UpdateDeckData( _deckData );

			for ( int i = 0; i < m_charaInfoList.Length; i++ )
			{
				m_charaInfoList[i].SetEnableCallCharaDetailScene( _sceneStack );
				m_charaInfoList[i].AddOnCharaDetailEnterEvent( OnCharaDetailEnter );
				m_charaInfoList[i].AddOnCharaDetailExitEvent( OnCharaDetailExit );
			}
			
			m_textStamina.text = m_questData.FloorDetail.need_ap.ToString();

			for ( int i = 0; i < m_questData.MissionList.Count; i++ )
			{
				QmaDungeonMissionInstanceData missionData = m_questData.MissionList[i];
				var rewardDetail = Master.DungeonRewardAccessor.FindRewardList( missionData.Detail.reward_id );

				// Missions whose reward list is empty get no row. For the other missions only the
				// first reward is shown.
				if ( 0 < rewardDetail.Count )
				{
					DungeonResult.SubQuestNode missionNode = AddChallange();
					missionNode.SetTitle( missionData.Detail.title );
					missionNode.SetComplete( missionData.Clear, false, true );
					missionNode.SetReward( rewardDetail[0].category_type, rewardDetail[0].category_id, rewardDetail[0].num, rewardDetail[0].exparam1, false );
				}
			}
		}

		public void UpdateDeckData( List<QmaCharacterInstanceData> _deckData )
		{
			DestroyAvatar();

			// Avatars are rebuilt only when the deck size matches the slot count. Otherwise every
			// slot stays empty after DestroyAvatar.
			if ( _deckData.Count == m_charaInfoList.Length )
			{
				for ( int i = 0; i < _deckData.Count; i++ )
				{
					m_charaInfoList[i].SetCharaData( _deckData[i] );
					m_charaInfoList[i].CreateAvatar( _deckData[i] );
				}
			}
		}

		public void SetAvatarVisible( bool _visible )
		{
			for ( int i = 0; i < m_charaInfoList.Length; i++ )
			{
				m_charaInfoList[i].SetAvatarVisibie( _visible );
			}
		}

		public void DestroyAvatar()
		{
			for ( int i = 0; i < m_charaInfoList.Length; i++ )
			{
				m_charaInfoList[i].DestroyAvatar();
			}
		}


		public IEnumerator CoPlayIn()
		{
			m_animator.SetTrigger( "in" );
			// Waits one frame so the animator has entered the triggered state before
			// normalizedTime is checked. Without it, the finished time of the previous state could
			// end the wait at once.
			yield return null;
			yield return new WaitWhile( () => m_animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime < 1.0f );

			// Buttons become usable only after the in animation reaches its end.
			SetAllButtonInteractable( true );
		}

		public IEnumerator CoPlayOut()
		{
			// Buttons are locked before the out animation so that no press lands while the panel
			// closes.
			SetAllButtonInteractable( false );
			m_animator.SetTrigger( "out" );
			yield return null;
			yield return new WaitWhile( () => m_animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime < 1.0f );
		}

		public IEnumerator CoConfirm( UnityAction<Result> _onEnd )
		{
			Result result = new Result();
			result.bOk = false;
			result.bCancel = false;
			result.comfirmData = m_questData;

			Step step = Step.QuestView;
			while ( Step.Exit != step )
			{
				switch ( step )
				{
					// Flags are reset each time this step is entered, including after a failed
					// recovery or a no in the dialog. Listeners are removed and added again so
					// each button keeps a single one.
					case Step.QuestView:
						result.bOk = false;
						result.bCancel = false;

						m_buttonOk.onClick.RemoveAllListeners();
						m_buttonOk.onClick.AddListener( () => result.bOk = true );
						for ( int i = 0; i < m_buttonCloses.Length; i++ )
						{
							m_buttonCloses[i].onClick.RemoveAllListeners();
							m_buttonCloses[i].onClick.AddListener( () => result.bCancel = true );
						}
						yield return new WaitWhile( () => !result.bOk && !result.bCancel );

						if ( result.bOk )
						{
							step = Step.CheckAp;
						}
						else
						{
							step = Step.Exit;
						}

						break;

					case Step.CheckAp:
						// Free and paid stamina count together. With 10 free plus 5 paid, a
						// need_ap of 20 goes to RecoverAp, while a need_ap of 15 goes to Confirm.
						uint currentStamina = ( ResponseCacheBase<UserDataCache>.Instance.Get().Stamina + ResponseCacheBase<UserDataCache>.Instance.Get().PaidStamina );

						if ( currentStamina < m_questData.FloorDetail.need_ap )
						{
							step = Step.RecoverAp;
						}
						else
						{
							step = Step.Confirm;
						}

						break;

					case Step.RecoverAp:
						ApRecoverSequence.Result recoverResult = new ApRecoverSequence.Result();
						recoverResult.Init();

						// recoverResult keeps its Init values unless the sequence calls back. A
						// successful recovery returns to CheckAp to test the new total; any other
						// outcome returns to the view step.
						yield return ApRecoverSequence.CoSequence( (_result) =>
						{
							recoverResult = _result;
						});

						if ( recoverResult.isRecoverd )
						{
							step = Step.CheckAp;
						}
						else
						{
							step = Step.QuestView;
						}
						break;

					case Step.Confirm:
						
						Dialog dialog = Dialog.Create( gameObject );
						dialog.SetMessage( Master.StringAccessor.Get( "QUEST_SELECT_COMFIRM" ) );
						// Yes ends the loop with bOk still true. No returns to QuestView, which
						// clears the flags again.
						dialog.AddButtonSetYesNo( ()=> step = Step.Exit,()=>step=Step.QuestView );
						// A destroyed Unity object compares equal to null, so this waits until the
						// dialog has closed. By then step has already been set by the dialog's
						// button callback.
						yield return new WaitWhile( () => null != dialog );


						break;
				}
			}


			_onEnd.Invoke( result );
		}

		private void Clear()
		{
			m_buttonOk.onClick.RemoveAllListeners();

			for ( int i = 0 ; i < m_subQuestNodeList.Count ; i++ )
			{
				Object.Destroy( m_subQuestNodeList[i].gameObject );
			}
			m_subQuestNodeList.Clear();
		}

		/// <summary>
		/// Clones the template, activates it, and parents it under the challenge root keeping its
		/// local layout (SetParent with false). The clone is recorded so that Clear can destroy it.
		/// </summary>
		private DungeonResult.SubQuestNode AddChallange()
		{
			GameObject obj = Object.Instantiate( m_copyObjChallangeNode.gameObject );
			obj.SetActive( true );
			obj.transform.SetParent( m_transformChallangeRoot, false );
			DungeonResult.SubQuestNode script = obj.GetComponent<DungeonResult.SubQuestNode>();
			m_subQuestNodeList.Add( script );

			return script;
		}

		public void SetAllButtonInteractable( bool _interactable )
		{
			m_buttonOk.interactable = _interactable;
			for ( int i = 0; i < m_buttonCloses.Length; i++ )
			{
				m_buttonCloses[i].interactable = _interactable;
			}
			for ( int i = 0; i < m_charaInfoList.Length; i++ )
			{
				m_charaInfoList[i].SetButtonInteractable( _interactable );
			}
		}




		/// <summary>
		/// Presses OK from code: this runs its listeners, which set bOk during the view step, and
		/// plays the pressed animation.
		/// </summary>
		public void PushComfirm()
		{
			m_buttonOk.onClick.Invoke();

			m_buttonOk.animator.SetTrigger( m_buttonOk.animationTriggers.pressedTrigger );
		}

		private void OnCharaDetailEnter()
		{
			SetAllButtonInteractable( false );
		}

		private void OnCharaDetailExit()
		{
			SetAllButtonInteractable( true );
		}

	}
}
