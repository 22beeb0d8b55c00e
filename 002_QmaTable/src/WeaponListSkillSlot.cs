using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;

/// <summary>
/// Holds one skill icon reference for a slot prefab.
/// </summary>
public class WeaponListSkillSlot : MonoBehaviour
{
	[SerializeField, NotNull] [Header("GameObjects")]
	private Image m_imageSkill;				// スキルアイコン

	// Use this for initialization
	void Start ()
	{
	}
}
