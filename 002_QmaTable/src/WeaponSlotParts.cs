/*
 * One skill slot button showing a skill name, a type icon and a selection marker, and exposing the
 * button's click event. SetParameter with skill_id 0 shows the empty-slot label and icon. Any
 * other id stores the detail and picks the battle or status icon by type.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponSlotParts : MonoBehaviour
{
	[SerializeField, ObjNullChecker.NotNull, Header("GameObjects")]
	Button m_buttonSlot;
	[SerializeField, ObjNullChecker.NotNull]
	TMPro.TextMeshProUGUI m_textSkillName;
	[SerializeField, ObjNullChecker.NotNull]
	Image m_imageSkillIcon;
	[SerializeField, ObjNullChecker.NotNull]
	Image m_imageSelectIcon;

	[Space(20.0f), Header("スキルスロット用アイコン")]
	[SerializeField, Header("原初必殺技")]
	Sprite m_originalSkillSprite;
	[SerializeField, Header("バトルスキル")]
	Sprite m_battleSkillSprite;
	[SerializeField, Header("ステータススキル")]
	Sprite m_statusSkillSprite;
	[SerializeField, Header("空")]
	Sprite m_emptySkillSlotSprite;

	/// <summary>
	/// Assigned only for a non-zero skill_id; an empty-slot call leaves the previous value, so
	/// GetSkillDetail may return the last real skill.
	/// </summary>
	QmaTableTypes.SkillDetail m_detail;

	public bool Interactable
	{
		set
		{
			m_buttonSlot.interactable = value;
		}
	}

	public Button.ButtonClickedEvent OnClickSlot
	{
		get
		{
			return m_buttonSlot.onClick;
		}
	}

	public string SetSkillName
	{
		set
		{
			m_textSkillName.text = value;
		}
	}

	public Sprite SetIconImage
	{
		set
		{
			m_imageSkillIcon.sprite = value;
		}
	}

	public bool SelectSlot
	{
		set
		{

			m_imageSelectIcon.gameObject.SetActive(value);

		}
	}

	public QmaTableTypes.SkillDetail GetSkillDetail
	{
		get
		{
			return m_detail;
		}
	}

	public void SetParameter(QmaTableTypes.SkillDetail detail)
	{
		if (detail.skill_id != 0)
		{
			m_detail = detail;

			SetSkillName = m_detail.name;

			// Skill types other than Battle and Status leave the current icon in place.
			if(m_detail.type == QmaEnums.SkillType.Battle)
			{
				// Each assignment makes a new copy of the serialized sprite rather than using it
				// directly.
				SetIconImage = Object.Instantiate<Sprite>(m_battleSkillSprite);
			}else if(m_detail.type == QmaEnums.SkillType.Status)
			{
				SetIconImage = Object.Instantiate<Sprite>(m_statusSkillSprite);
			}
		}
		else
		{
			SetSkillName = "空スロット";
			SetIconImage = Object.Instantiate<Sprite>(m_emptySkillSlotSprite);
		}
	}

	void Start()
	{
	}

	void Update()
	{
	}
}
