/*
 * Shows a dungeon's drops in three groups (normal, boss and complete reward) plus bonus-status
 * labels, and lets the player claim the complete reward. UpdateDropIcons rebuilds every group from
 * DropData lists and sets the claim button and received mark from the complete entries. Pressing
 * the button sends a complete-reward request for the stored DungeonId and Difficulty. It then
 * shows, in order, a new-character opening if characters were won, the reward dialog, and a
 * new-character message, and marks the reward received in the sibling QuestList. DungeonId and
 * Difficulty are read at click time, so they must be set before the button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;


namespace QuestSelect
{
	public class QuestDropComplete : MonoBehaviour
	{
		uint m_dungeonId;

		public uint DungeonId
		{
			get { return m_dungeonId; }
			set { m_dungeonId = value; }
		}

		QmaEnums.DungeonDifficulty m_difficulty;

		public QmaEnums.DungeonDifficulty Difficulty
		{
			get { return m_difficulty; }
			set { m_difficulty = value; }
		}

		[SerializeField]
		Transform m_dropList_normal;

		[SerializeField]
		Transform m_dropList_boss;

		[SerializeField]
		Transform m_dropList_complete;

		[SerializeField]
		TextMeshProUGUI[] m_bonusStatus;

		[SerializeField]
		GameObject m_image_sumi;

		[SerializeField]
		Button m_buttonReward;

		/// <summary>
		/// Set by the request callback; co_complete_reward waits on it.
		/// </summary>
		bool is_received_complete_reward = false;

		/// <summary>
		/// False while the reward dialog is open; co_complete_reward waits until it is true again.
		/// </summary>
		bool m_ShowCompleteReward = false;
		RequestParameter m_CompleteRewardResponse = null;

		private void Awake()
		{
			// Registered once in Awake. The lambda reads the fields when the button is clicked, so
			// later changes to DungeonId and Difficulty take effect.
			m_buttonReward.onClick.AddListener(
				() =>
				{
					complete_reward(m_dungeonId, m_difficulty);
				}) ;
		}

		public void UpdateDropIcons(List<DropData> _normal_drop, List<DropData> _boss_drop, List<DropData> _complete_reward)
		{
			// Walks the children from the last index down and removes only those with a
			// ThumbnailBase component. Any other children of the list stay in place.
			for ( int i = m_dropList_normal.childCount; 0 < i ; i-- )
			{
				Transform child = m_dropList_normal.GetChild(i-1);
				if ( null != child.gameObject.GetComponent<Thumbnail.ThumbnailBase>() )
				{
					Destroy( child.gameObject );
				}
			}
			for ( int i = m_dropList_boss.childCount; 0 < i ; i-- )
			{
				Transform child = m_dropList_boss.GetChild(i-1);
				if ( null != child.gameObject.GetComponent<Thumbnail.ThumbnailBase>() )
				{
					Destroy( child.gameObject );
				}
			}
			for ( int i = m_dropList_complete.childCount; 0 < i ; i-- )
			{
				Transform child = m_dropList_complete.GetChild(i-1);
				if ( null != child.gameObject.GetComponent<Thumbnail.ThumbnailBase>() )
				{
					Destroy( child.gameObject );
				}

				m_image_sumi.SetActive(false);
				m_buttonReward.interactable = false;
			}
			// Every bonus-status label is reset to a placeholder and hidden. Only the labels named
			// by a BonusStatus reward are shown again below.
			for ( int i = 0; i < m_bonusStatus.Length; i++)
			{
				m_bonusStatus[i].SetText( string.Format( "▲000" ) );
				m_bonusStatus[i].transform.parent.gameObject.SetActive( false );
			}

			for (int i= 0; i< _normal_drop.Count; i++)
			{
				Thumbnail.ThumbnailBase t_thumb = null;
				t_thumb = Thumbnail.Factory.CreateRewardThumbnail( m_dropList_normal , 
					_normal_drop[i].detail.category_type,
					_normal_drop[i].detail.category_id,
					_normal_drop[i].detail.exparam1,
					_normal_drop[i].detail.num,
					false );
					t_thumb.SetThumbnailSettings( ThumbnailSettings.DropComplete );
					// Entries not yet received get the disabled look.
					t_thumb.thumbnailDisableVisible = (_normal_drop[i].is_received) ? false : true;
			}

			for (int i= 0; i< _boss_drop.Count; i++)
			{
				Thumbnail.ThumbnailBase t_thumb = null;
				t_thumb = Thumbnail.Factory.CreateRewardThumbnail( m_dropList_boss , 
					_boss_drop[i].detail.category_type,
					_boss_drop[i].detail.category_id,
					_boss_drop[i].detail.exparam1,
					_boss_drop[i].detail.num,
					false );
					t_thumb.SetThumbnailSettings( ThumbnailSettings.DropComplete );
					t_thumb.thumbnailDisableVisible = (_boss_drop[i].is_received) ? false : true;
			}

			for (int i= 0; i< _complete_reward.Count; i++)
			{
				// BonusStatus rewards get no thumbnail. category_id picks the label, counting from
				// 1, and the shown value is num times 4. For example, category_id 2 with num 3
				// shows "▲12" on label index 1.
				if ( _complete_reward[i].detail.category_type == QmaEnums.ItemCategory.BonusStatus )
				{
					m_bonusStatus [_complete_reward[i].detail.category_id - 1].transform.parent.gameObject.SetActive( true );
					m_bonusStatus [_complete_reward[i].detail.category_id - 1].SetText( string.Format( "▲{0}", _complete_reward[i].detail.num * 4 ) );
				}
				else
				{
					Thumbnail.ThumbnailBase t_thumb = null;
					t_thumb = Thumbnail.Factory.CreateRewardThumbnail( m_dropList_complete, 
						_complete_reward[i].detail.category_type,
						_complete_reward[i].detail.category_id,
						_complete_reward[i].detail.exparam1,
						_complete_reward[i].detail.num,
						false );
						t_thumb.SetThumbnailSettings( ThumbnailSettings.DropComplete );
						t_thumb.thumbnailDisableVisible = (_complete_reward[i].is_received) ? false : true;
				}

				// Runs once per complete entry, so the last entry's state decides the received
				// mark and whether the claim button can be pressed.
				switch ( _complete_reward[i].complete )
				{
					case QmaEnums.DropCompleteState.Complete:
						m_image_sumi.SetActive(false);
						m_buttonReward.interactable = true;
						break;
					case QmaEnums.DropCompleteState.Uncomplete:
						m_image_sumi.SetActive(false);
						m_buttonReward.interactable = false;
						break;
					case QmaEnums.DropCompleteState.Received:
						m_image_sumi.SetActive(true);
						m_buttonReward.interactable = false;
						break;

					default:
						m_image_sumi.SetActive(false);
						m_buttonReward.interactable = false;
						break;
				}
			}
		}

		private void complete_reward(uint _dungeonId, QmaEnums.DungeonDifficulty _difficulty )
		{
			SoundPlayer.PlaySe( "SD_MODE_SELECT" );
			// The claim runs as a coroutine on this component so it can wait for the server reply
			// and for the dialogs.
			StartCoroutine( co_complete_reward( _dungeonId, _difficulty ) );
		}

		/// <summary>
		/// Request callback: stores the response and releases the wait in co_complete_reward.
		/// </summary>
		private void Callback_CompleteReward( RequestParameter param )
		{
			m_CompleteRewardResponse = param;

			is_received_complete_reward = true;
		}

		private void Callback_CompleteRewardClose( RequestParameter param )
		{
		
		}

		private IEnumerator co_complete_reward( uint _dungeon_id,QmaEnums.DungeonDifficulty _difficulty )
		{
			// Both are cleared before sending, so a response from an earlier claim cannot end the
			// wait early.
			is_received_complete_reward = false;
			m_CompleteRewardResponse = null;
			GameRequest.Dungeon.CompleteReward( _dungeon_id, _difficulty, new RequestDelegate( Callback_CompleteReward ),null, new RequestDelegate( Callback_CompleteRewardClose ) );

			yield return new WaitWhile( () => !is_received_complete_reward );

			var resultobj = m_CompleteRewardResponse.Response["result"] as IDictionary;

			var newcharalist = new List<QmaEnums.CharaId>();

			// reward_list is looked up in the result. Characters among its entries become the
			// new-character list, which stays empty when reward_list is absent.
			var rewardList = Utils.FindDictionaryValueNested( resultobj, "reward_list", false ) as System.Collections.IList;
			if( rewardList != null )
			{
				newcharalist = UtilsEnum.GetCharacterRewardList( rewardList );
			}

			// The opening for newly won characters plays before the reward dialog; the character
			// message plays after that dialog closes.
			if( newcharalist.Count > 0 )
			{
				bool bOk = false;
				//新キャラ獲得オープニングを表示
				SingletonBehaviour<NewStudent>.Instance.Create( () =>
				{
					bOk = true;
				} );
				yield return new WaitWhile( () => !bOk );
			}

			// 報酬の表示
			show_get_reward_list( m_CompleteRewardResponse );

			// Passes at once when show_get_reward_list opened no dialog.
			yield return new WaitWhile( () => !m_ShowCompleteReward );// 報酬を受け取るまで待機

			if( newcharalist.Count > 0 )
			{
				bool bOk = false;
				SingletonBehaviour<OpenCharacterMessage>.Instance.Create( newcharalist, () =>
				{
					bOk = true;
				} );
				yield return new WaitWhile( () => !bOk );
			}
		}

		private void show_get_reward_list( RequestParameter param )
		{
			// Starts true so the coroutine is not held when nothing is shown. Only the
			// reward-dialog path sets it false, and it stays false until that dialog closes.
			m_ShowCompleteReward = true;  // 報酬を表示しないときはいきなり送る

			// A server error shows its message in an OK dialog and does not mark the reward as
			// received.
			if ( QmaRequest.IsErrorResponse( param ) )
			{
				Dialog dialog = Dialog.Create( gameObject );
				string errorMessage = param.Response["errorMessage"] as string;
				dialog.SetMessage( errorMessage );
				dialog.AddButtonSetOK( null );

				return;
			}
			else if ( param.Response.Contains( "result" ) )
			{
				System.Collections.Hashtable resp = param.Response;
				if ( resp["result"] is System.Collections.IDictionary )
				{
					// The result is copied into a Hashtable so that reward_list can be checked
					// with ContainsKey.
					System.Collections.Hashtable ht = new System.Collections.Hashtable( resp["result"] as System.Collections.IDictionary );
					if ( ht.ContainsKey( "reward_list" ) )
					{
						bool notBot = true;
						m_ShowCompleteReward = false;  // 報酬を表示するときはFALSE
						SingletonBehaviour<RewardDialog>.Instance.Create( ht["reward_list"], notBot, () =>
						{
							m_ShowCompleteReward = true;
						} );

						// The received mark is shown and the claim button locked right away,
						// without waiting for another UpdateDropIcons call.
						m_image_sumi.SetActive(true);
						m_buttonReward.interactable = false;

						// 受け取り状況最新にする
						this.transform.parent.GetComponentInChildren<QuestList>().SetCompleteReceived( m_difficulty );
						// Updates the QuestList found among the parent's children: marks this
						// difficulty's complete reward as received and refreshes the dungeon's
						// difficulty check mark.
						this.transform.parent.GetComponentInChildren<QuestList>().SetDifficultyCheckMark( m_dungeonId );
					}
				}
			}

		}
	}
}
