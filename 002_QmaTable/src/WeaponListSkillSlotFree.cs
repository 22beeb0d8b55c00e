/*
 * Holds one free skill slot icon; a null sprite hides the image and marks the slot as empty in the
 * slot row's counts.
 */
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;

public class WeaponListSkillSlotFree : MonoBehaviour
{
	[SerializeField, NotNull] [Header("GameObjects")]
	private Image m_imageSkill;				// スキルアイコン
	[SerializeField, NotNull]
	private Image m_imageHole;				// 穴

	public Sprite	SkillIcon
	{
		get{ return m_imageSkill.sprite; }
		set
		{
			m_imageSkill.sprite = value;
			m_imageSkill.gameObject.SetActive( value != null );
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
}
