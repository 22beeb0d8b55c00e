/*
 * Fills one reward row of a fragment detail view for a single reward level. It shows the level
 * label, dims the row and hides the check mark while the owned fragment's level is below that
 * reward level, and adds one cloned text object under m_rewardRoot for each added skill or skill
 * level-up entry in the master bonus list. SetAlfa writes sample_float and m_alfaCount together.
 * Update reapplies alpha to the level and story texts whenever sample_float drifts from
 * m_alfaCount, for example after an Inspector edit. CreateRewardPanel calls SetAlfa before cloning
 * so each clone takes the row's alpha.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// かけら詳細の報酬パネル
/// </summary>
public class FragmentsDetailsRewardPanel : MonoBehaviour
{
	/// <summary>
	/// マスター読み込み系なので、SerializeField + Resourcesからのロードにしてと怒られてしまった
	/// </summary>
	[SerializeField]
	[ObjNullChecker.NotNull]
	[Header("GameObjects")]
	private TextMeshProUGUI m_LvText = default;


	[SerializeField]
	[ObjNullChecker.NotNull]
	private FragmentsDetailsRewardText m_statusText = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private FragmentsDetailsRewardText m_skillText = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private TextMeshProUGUI m_storyText = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private Image m_checkImage = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private Transform m_rewardRoot = default;

	
	[Range(0, 1)]
	public float sample_float;
	/// <summary>
	/// Last applied alpha, also handed to every cloned reward text; when CreateRewardPanel gets a
	/// null _data it keeps whatever value the previous call left.
	/// </summary>
	private float m_alfaCount;

	/// <summary>
	/// 報酬プレファブのリスト
	/// </summary>
	private List<FragmentsRewardPrefub> m_rewardPrefubList = new List<FragmentsRewardPrefub>();

	/// <summary>
	/// LV表示
	/// </summary>
	public uint LvText {
		set { m_LvText.text = "Lv" + value.ToString(); }
	}
	/// <summary>
	/// lv表示ON/OFF
	/// </summary>
	public bool LvTextEnable {
		set { m_LvText.gameObject.SetActive(value); }
	}

	/// <summary>
	/// ストーリー表示ON/OFF
	/// </summary>
	public bool StoryTextEnable
	{
		set { m_storyText.gameObject.SetActive(value); }
	}

	public bool CheckMarkEnable
	{
		set { m_checkImage.gameObject.SetActive(value); }
	}

	private void Start()
	{
		
	}

	void Update () {
        
        // Comparing with the last applied value limits color writes to frames where sample_float
        // changed; only the level and story texts are touched here, not the clones.
        if (m_alfaCount != sample_float)
        {
            m_alfaCount = sample_float;

            m_LvText.color = new Color(m_LvText.color.r, m_LvText.color.g, m_LvText.color.b, m_alfaCount);
            m_storyText.color = new Color(m_storyText.color.r, m_storyText.color.g, m_storyText.color.b, m_alfaCount);
        }
	}


    /// <summary>
    /// 表示リセット
    /// </summary>
    private void ResetDisp()
	{
		// Hides the fixed elements only; clones created under m_rewardRoot by earlier calls stay
		// in place.
		LvTextEnable = false;
		m_statusText.SetTextEnable = false;
		m_skillText.SetTextEnable = false;
		StoryTextEnable = false;
		CheckMarkEnable = false;

	}

	/// <summary>
	/// 報酬テキスト生成
	/// </summary>
	/// <param name="_data">所持しているかけら</param>
	/// <param name="_rewardLevel">レベル</param>
	/// <param name="_category">カテゴリ</param>
	/// <param name="_details">かけら詳細</param>
	public void CreateRewardPanel(QmaFragmentsData _data , uint _rewardLevel, QmaEnums.LevelBonusType _category ,QmaTableTypes.FragmentsDetail _details)
	{
        ResetDisp();

        uint bonusId = _details.lv_bonus_id;

		QmaTableTypes.FragmentsBonusDetail fragmentsBonusDetail = Master.FragmentsBonusAccessor.Find(bonusId, _rewardLevel, _category);


		//LV表示
		LvText = _rewardLevel;
		LvTextEnable = true;


		//部分的に取得
		QmaTableTypes.FragmentsBonusDetail PartialBonusDetail = Master.FragmentsBonusAccessor.Find(bonusId, _rewardLevel, _category);


		// With no owned fragment, alpha and check mark keep their previous state; e.g. owned level
		// 5 with reward level 7 gives alpha 0.5 and no check mark, reward level 5 gives 1.0 and a
		// check mark.
		if (_data != null)
		{
			SetAlfa((uint)_data.Level, _rewardLevel);
			SetCheckMark((uint)_data.Level, _rewardLevel);
		}


		// Every bonus entry for this bonus id and level regardless of category; the loop creates
		// text only for AddSkill and SkillLevelUp, so stat bonuses and other categories produce
		// nothing.
		List<QmaTableTypes.FragmentsBonusDetail> ADlist = Master.FragmentsBonusAccessor.FindLvBonusList(bonusId, _rewardLevel);

		//リストカウントさせて各カテゴリごとにテキストを生成
		for (int i = 0; i < ADlist.Count; i++)
		{
			switch (ADlist[i].category)
			{
				//ステータス全部
				case QmaEnums.LevelBonusType.UpHp:
				case QmaEnums.LevelBonusType.UpAtk:
				case QmaEnums.LevelBonusType.UpDef:
				case QmaEnums.LevelBonusType.UpTec:
				case QmaEnums.LevelBonusType.UpMnd:
					break;
				//スキル名
				case QmaEnums.LevelBonusType.AddSkill:
					GameObject statusTextObj = m_statusText.gameObject;
					// The status text is the template for skill names; parenting with
					// worldPositionStays false lets the clone take its layout from m_rewardRoot.
					GameObject addSkillObj = Instantiate(statusTextObj);
					addSkillObj.transform.SetParent(m_rewardRoot, false);
					FragmentsDetailsRewardText addSkillText = addSkillObj.GetComponent<FragmentsDetailsRewardText>();
					addSkillText.SetAlfaColor(m_alfaCount);
					addSkillText.SetText = Master.SkillAccessor.Find(ADlist[i].bonus).name;
					addSkillText.SetTextEnable = true;
					break;

				//スキルレベルアップ
				case QmaEnums.LevelBonusType.SkillLevelUp:
					GameObject skillTextObj = m_skillText.gameObject;
					for (int j = 0; _data != null && j < _data.SkillDetails.Count; j++)
					{
						if (Master.SkillAccessor.Find(_data.SkillDetails[j]).level != 0)
						{
							GameObject skillLevelUpObj = Instantiate(skillTextObj);
							skillLevelUpObj.transform.SetParent(m_rewardRoot, false);
							QmaTableTypes.SkillDetail skill = Master.SkillAccessor.Find(_data.SkillDetails[j]);
							// Subtracting the current level from the skill id gives a base id,
							// then the bonus is added: skill_id 1003 at level 3 with bonus 2
							// yields 1002, whose name is shown.
							uint skillId = skill.skill_id - skill.level;
							skillId += ADlist[i].bonus;
							FragmentsDetailsRewardText skillLevelUpText = skillLevelUpObj.GetComponent<FragmentsDetailsRewardText>();
							string skillName = Master.SkillAccessor.Find(skillId).name + " ";
							skillLevelUpText.SetAlfaColor(m_alfaCount);
							skillLevelUpText.SetText = skillName;
							skillLevelUpText.SetTextEnable = true;
						}
					}
					break;

				default:

					break;
			}
		}
	}



    /// <summary>
    /// Text-building variant of CreateRewardPanel that joins added skill names and level-up lines
    /// into strings instead of cloning text objects, and applies alpha and check mark after the
    /// loop rather than before it.
    /// </summary>
    public void CreateRewardPanelOld(QmaFragmentsData _data, uint _rewardLevel, QmaEnums.LevelBonusType _category, QmaTableTypes.FragmentsDetail _details)
	{
		//リセット
		ResetDisp();

		uint bonusId = _details.lv_bonus_id;


		QmaTableTypes.FragmentsBonusDetail fragmentsBonusDetail = Master.FragmentsBonusAccessor.Find(bonusId, _rewardLevel, _category);


		//LV表示
		LvText = _rewardLevel;
		LvTextEnable = true;


		//部分的に取得
		QmaTableTypes.FragmentsBonusDetail PartialBonusDetail = Master.FragmentsBonusAccessor.Find(bonusId, _rewardLevel, _category);



		string skillText = string.Empty;

		string skillLevelUpText = string.Empty;

		string storyText = string.Empty;


		List<QmaTableTypes.FragmentsBonusDetail> ADlist = Master.FragmentsBonusAccessor.FindLvBonusList(bonusId, _rewardLevel);

		//リストカウントさせて各カテゴリごとに処理を分けて、テキストに代入
		for(int i = 0; i < ADlist.Count; i++)
		{
			switch (ADlist[i].category)
			{
				//ステータス全部
				case QmaEnums.LevelBonusType.UpHp:
				case QmaEnums.LevelBonusType.UpAtk:
				case QmaEnums.LevelBonusType.UpDef:
				case QmaEnums.LevelBonusType.UpTec:
				case QmaEnums.LevelBonusType.UpMnd:
					break;
				//スキル名
				case QmaEnums.LevelBonusType.AddSkill:
					// Names get a trailing space, e.g. "A B ", and only the final space is trimmed
					// after the loop; level-up lines likewise lose only their last newline.
					skillText = skillText + Master.SkillAccessor.Find(ADlist[i].bonus).name + " ";
					break;

				//スキルレベルアップ
				case QmaEnums.LevelBonusType.SkillLevelUp:
					for (int j=0; _data != null && j < _data.SkillDetails.Count; j++)
					{
						if (Master.SkillAccessor.Find(_data.SkillDetails[j]).level != 0)
						{
							skillLevelUpText = skillLevelUpText + Master.SkillAccessor.Find(_data.SkillDetails[j]).name ;
							// Each line is the skill name, a space, the label for the passed-in
							// _category and PartialBonusDetail's bonus, not values from the list
							// entry being looped over.
							skillLevelUpText = (skillLevelUpText + " " + Utils.GetFragmentsBonusName(_category) + PartialBonusDetail.bonus + "\n");
						}
					}
					
					break;

				default:

					break;
			}


		}
		//テキストから末尾の空白を消す
		skillText = skillText.TrimEnd(' ');
		//テキストから改行を消す
		skillLevelUpText = skillLevelUpText.TrimEnd('\n');


		if (_data != null)
		{
			SetAlfa((uint)_data.Level, _rewardLevel);
			SetCheckMark((uint)_data.Level, _rewardLevel);
		}



	}

	/// <summary>
	/// alfa値決定
	/// </summary>
	public void SetAlfa(uint _nowLevel, uint _rewardLevel)
	{

		// Strictly greater means not yet reached, so owned level 5 with reward level 5 is full
		// opacity; both fields are set so Update sees no change and does not reapply.
		if (_rewardLevel > _nowLevel)
		{
			sample_float = 0.5f;
			m_alfaCount = sample_float;
		}
		else
		{
			sample_float = 1.0f;
			m_alfaCount = sample_float;
		}

		//色を決定
		m_LvText.color = new Color(m_LvText.color.r, m_LvText.color.g, m_LvText.color.b, m_alfaCount);
		m_storyText.color = new Color(m_storyText.color.r, m_storyText.color.g, m_storyText.color.b, m_alfaCount);

	}

	/// <summary>
	/// チェックマーク出す
	/// </summary>
	public void SetCheckMark(uint _nowLevel, uint _rewardLevel)
	{
		// Same threshold as SetAlfa, so a dimmed row never shows the check mark and a full-opacity
		// row always does.
		if (_rewardLevel > _nowLevel)
		{
			CheckMarkEnable = false;
		}
		else
		{
			CheckMarkEnable = true;
		}
	}
}
