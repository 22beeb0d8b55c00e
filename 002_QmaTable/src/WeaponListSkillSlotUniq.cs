/*
 * Holds one unique skill slot icon; unlike the free slot, a null sprite leaves the image object
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;

public class WeaponListSkillSlotUniq : MonoBehaviour
{
	[SerializeField, NotNull] [Header("GameObjects")]
	private Image m_imageSkill;				// スキルアイコン

	public Sprite	SkillIcon
	{
		get{ return m_imageSkill.sprite; }
		set{ m_imageSkill.sprite = value; }
	}

	// Use this for initialization
	void Start ()
	{
	}
}
