/*
 * Fills one quest-selection button from a dungeon instance's quest data at one difficulty: floor
 * name, weak-attack icon, stamina cost, recommended power, background, clear or new mark,
 * sub-quest completion icons and a reward thumbnail. Initialize fetches the quest data and runs
 * the base setup, which also drops old click listeners. It then draws the floor and reward parts.
 * CheckPower is called afterwards with the party power to pick which recommended-power label is
 * visible, and relies on the quest data that Initialize stored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace QuestSelect
{
	public class QuestButton : QuestButtonBase
	{
		[SerializeField, Header( "GameObjects" )]
		private TextMeshProUGUI m_textFloorName;

		[SerializeField]
		private Image m_imageWeekIcon;

		[SerializeField]
		private Image m_imageBg;

		[SerializeField]
		private GameObject m_objClearMark;

		[SerializeField]
		private GameObject m_objNewMark;

		[SerializeField]
		private Image[] m_imageSubQuestCompleteIcons;

		[SerializeField]
		private Transform m_parentRewardThumb;

		[SerializeField]
		private TextMeshProUGUI m_textReward;

		[SerializeField]
		private TextMeshProUGUI	m_textRequiredStamina;

		[SerializeField]
		private TextMeshProUGUI	m_textRecommendPassed;
		[SerializeField]
		private TextMeshProUGUI	m_textRecommendLow;


		[SerializeField, Header( "Assets" )]
		private Sprite m_assetSubQuestCompleted;

		[SerializeField]
		private Sprite m_assetSubQuestUncompleted;

		[SerializeField]
		private Sprite m_assetDifficultyEmpty;

		[SerializeField]
		private Sprite m_assetDifficultyHalf;

		[SerializeField]
		private Sprite m_assetDifficultyFull;


		[SerializeField]
		private QmaDungeonInstanceData.QuestData	m_questData;


		public override void Initialize( QmaDungeonInstanceData _instanceData, QmaEnums.DungeonDifficulty _difficulty )
		{
			m_questData = _instanceData.GetQuestData( _difficulty );
			base.Initialize( _instanceData, _difficulty );

			SetFloorDetail( m_questData.FloorDetail );

			uint rewardId;
			if ( m_questData.Clear )
			{
				m_objClearMark.SetActive( true );
				m_objNewMark.SetActive( false );
				
				// A cleared quest shows its repeat reward. The label text is only written in this
				// branch, so an uncleared button keeps whatever text it already had.
				rewardId = m_questData.FloorDetail.clear_reward_id;

				m_textReward.text = "クリア報酬";
			}
			else
			{
				m_objClearMark.SetActive( false );
				m_objNewMark.SetActive( true );
				// An uncleared quest shows the first-clear reward instead.
				rewardId = m_questData.FloorDetail.first_clear_reward_id;
			}

			for ( int i = 0; i < m_imageSubQuestCompleteIcons.Length; i++ )
			{
				// Icons fill from left to right. With ClearedMissionNum 2 and three icons, icons 0
				// and 1 get the completed sprite and icon 2 gets the uncompleted one. A count at
				// or above the icon count marks all of them.
				if ( i < m_questData.ClearedMissionNum )
				{
					m_imageSubQuestCompleteIcons[i].sprite = m_assetSubQuestCompleted;
				}
				else
				{
					m_imageSubQuestCompleteIcons[i].sprite = m_assetSubQuestUncompleted;
				}
			}

			// Hidden by default. It is shown only when the reward list for the chosen id has at
			// least one entry.
			m_parentRewardThumb.gameObject.SetActive( false );
			// The test uses first_clear_reward_id even when the cleared branch picked
			// clear_reward_id, so a floor with no first-clear reward shows no thumbnail at all.
			if ( 0 != m_questData.FloorDetail.first_clear_reward_id )
			{
				var dungeonRewardList = Master.DungeonRewardAccessor.FindRewardList( rewardId );
				if ( null != dungeonRewardList && 0 < dungeonRewardList.Count )
				{
					m_parentRewardThumb.gameObject.SetActive( true );

					// Only the first reward of the list is shown. The slot that other thumbnail
					// calls fill with exparam1 gets 0 here.
					Thumbnail.Factory.CreateRewardThumbnail(
						m_parentRewardThumb,
						dungeonRewardList[0].category_type,
						dungeonRewardList[0].category_id,
						0,
						dungeonRewardList[0].num,
						false );
				}
			}
		}

		/// <summary>
		/// Returns true when _power is at least the floor's recommended_forces, and shows the
		/// matching label. With recommended 1200, a power of 1200 or 1500 passes, while 1199 shows
		/// the low label.
		/// </summary>
		public bool CheckPower( uint _power )
		{
			bool bPassed;
			if ( bPassed = ( _power >= m_questData.FloorDetail.recommended_forces ) )
			{
				m_textRecommendPassed.gameObject.SetActive( true );
				m_textRecommendLow.gameObject.SetActive( false );
			}
			else
			{
				m_textRecommendPassed.gameObject.SetActive( false );
				m_textRecommendLow.gameObject.SetActive( true );
			}

			return bPassed;
		}



		/// <summary>
		/// Both recommended labels get the same number; CheckPower later decides which one is
		/// visible.
		/// </summary>
		private void SetFloorDetail( QmaTableTypes.DungeonFloorDetail _floor )
		{
			m_textFloorName.text = _floor.name;
			m_imageWeekIcon.sprite = IconUtility.attackType.GetSprite( _floor.weak_attack_type );
			m_textRequiredStamina.text = _floor.need_ap.ToString();
			m_textRecommendPassed.text = _floor.recommended_forces.ToString();
			m_textRecommendLow.text = _floor.recommended_forces.ToString();

			// The background sprite is loaded synchronously from the floor's icon name. For
			// example, icon "stage01" gives "SceneData/BattleStage/stage01.png".
			string path = "SceneData/BattleStage/" + _floor.icon + ".png";

			m_imageBg.sprite = AbUtil.CreateResourceDefault<Sprite>( path );
		}

		private System.Collections.IEnumerator CoLoadBG( string _dataName )
		{
			var req = AbUtil.CreateResourceDefaultAsync<Sprite>( "SceneData/BattleStage/" + _dataName + ".png" );
			if ( null == req )
			{
				m_imageBg.sprite = null;
				yield break;
			}
			yield return new WaitWhile( () => !req.isDone );

			var texture = req.GetAsset<Sprite>();

			m_imageBg.sprite = texture;

		}

	}
}
