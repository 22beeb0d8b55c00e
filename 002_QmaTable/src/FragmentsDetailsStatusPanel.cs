/*
 * Fills a fragment status panel with attack, defense, their sum, the attack-type emblem and the
 * skill name, either from an owned fragment instance or from a master detail record. The instance
 * path reads base stats through ResponseCacheUtil and names the skill at the owned skill level.
 * The master path shows min_atk and min_def and names the stored skill_id as is.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// かけらの詳細パネル
/// </summary>
public class FragmentsDetailsStatusPanel : MonoBehaviour
{
	/// <summary>
	/// マスター読み込み系なので、SerializeField + Resourcesからのロードにしてと怒られてしまった
	/// </summary>
	[SerializeField]
	[ObjNullChecker.NotNull]
	[Header("GameObjects")]
	private TextMeshProUGUI m_totalStatusText = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private TextMeshProUGUI m_atkStatusText = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private TextMeshProUGUI m_defStatusText = default;


	

	


	[SerializeField]
	[ObjNullChecker.NotNull]
	private Image m_attributeIcon = default;
	

	[SerializeField]
	[ObjNullChecker.NotNull]
	private TextMeshProUGUI m_skillText = default;

	/// <summary>
	/// 総合値表示
	/// </summary>
	private uint TotalStatusText
	{
		set { m_totalStatusText.text = value.ToString(); }
	}

	/// <summary>
	/// 攻撃値表示
	/// </summary>
	private uint AtkStatusText
	{
		set { m_atkStatusText.text = value.ToString(); }
	}

	/// <summary>
	/// 防衛値表示
	/// </summary>
	private uint DefStatusText
	{
		set { m_defStatusText.text = value.ToString(); }
	}

	/// <summary>
	/// スキル名表示
	/// </summary>
	private string SkillNameText
	{
		set { m_skillText.text = value; }
	}

	private void Start()
	{
		
	}

	/// <summary>
	/// インスタンスのデータで表示
	/// </summary>
	public void SetFragmentsDetailsStatusFromInstance(QmaFragmentsData _data)
	{
		

		//-----------------------------------------------------------------
		//攻撃値
		//-----------------------------------------------------------------
		uint atk = ResponseCacheUtil.GetFragmentsBaseStatus(_data, ResponseCacheUtil.Status.Atk);
		// Precondition: _data and its Detail must be non-null, since Detail supplies the emblem
		// and the skill id.
		AtkStatusText = atk;

		//-----------------------------------------------------------------
		//防衛値
		//-----------------------------------------------------------------
		uint def = ResponseCacheUtil.GetFragmentsBaseStatus(_data, ResponseCacheUtil.Status.Def);
		DefStatusText = def;


		//-----------------------------------------------------------------
		//攻撃力属性アイコン表示
		//-----------------------------------------------------------------
		Sprite typeEmblem = IconUtility.attackType.GetSpriteSmall(_data.Detail.emblem);
		m_attributeIcon.sprite = typeEmblem;


		//-----------------------------------------------------------------
		//総合値計算
		//-----------------------------------------------------------------
		uint statusTotal = atk + def;
		// The total is the plain sum of the two shown values, e.g. atk 120 and def 80 display 200.
		TotalStatusText = statusTotal;


		//-----------------------------------------------------------------
		//かけらのスキルを取得できない場合はハイフンを返す
		//-----------------------------------------------------------------
		if (_data.Detail.skill_id != 0)
		{
			QmaTableTypes.SkillDetail skill = Master.SkillAccessor.Find(_data.Detail.skill_id);
			// The stored skill id is moved to the owned level by subtracting its own level and
			// adding SkillLevel: skill_id 2002 at level 2 with SkillLevel 4 gives 2004.
			uint skillId = _data.Detail.skill_id - skill.level + (uint)_data.SkillLevel;
			string skillName = Master.SkillAccessor.Find(skillId).name;


			SkillNameText = skillName;
		}
		else
		{
			// A skill_id of 0 means no skill; this path shows a dash while the master path shows
			// an empty string.
			SkillNameText = "ー";
		}


		
	}


	/// <summary>
	/// マスタのデータで表示
	/// </summary>
	public void SetFragmentsDetailsStatusFromDetail(QmaTableTypes.FragmentsDetail _detail)
	{
		//攻撃値表示
		AtkStatusText = _detail.min_atk;

		//防衛値表示
		DefStatusText = _detail.min_def;
		
		
		//武器属性アイコン表示
		Sprite typeEmblem = IconUtility.attackType.GetSpriteSmall(_detail.emblem);
		m_attributeIcon.sprite = typeEmblem;

		//-----------------------------------------------------------------
		//かけらのスキルがない場合は空文字を表示
		//-----------------------------------------------------------------
		if (_detail.skill_id != 0)
		{
			// No level adjustment here: the master record's own skill id is named directly.
			QmaTableTypes.SkillDetail skill = Master.SkillAccessor.Find(_detail.skill_id);
			string skillName = skill.name;

			SkillNameText = skillName;
		}
		else
		{
			SkillNameText = string.Empty;
		}

		

		//------------------------------------
		//Sumし、表示
		//------------------------------------
		TotalStatusText = _detail.min_atk + _detail.min_def;
	}
}
