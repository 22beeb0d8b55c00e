/*
 * Holds a reward row's image and count text and looks up a fragment level bonus. SetItem first
 * applies the SetRewardData defaults of id 101, level 10 and the UpHp category. It then replaces
 * the id with the fragment's lv_bonus_id and the level with the given one, and the lookup uses
 * those with the category left at UpHp.
 */
using static ObjNullChecker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// PresentPrefabを元に作成
/// </summary>
public class FragmentsRewardPrefub : MonoBehaviour
{
	[SerializeField]
	[NotNull]
	[Header("GameObjects")]
	public Image m_itemImage;
	[SerializeField]
	[NotNull]
	public TextMeshProUGUI m_itemNum;

	private QmaTableTypes.FragmentsBonusDetail m_fragmentsBonusDetail;
	private QmaTableTypes.ItemDetail m_itemDetail;

	private uint m_lvBonusId;	// レベルボーナスID
	private uint m_bonusLv;		// 報酬Lv
	private QmaEnums.LevelBonusType m_bonusCategory;	//カテゴリ

	private QmaEnums.LevelBonusType SetBonusCategory {
		set {
			m_bonusCategory = value;
		}
	}

	public void SetRewardData() {
		m_lvBonusId = 101;
		m_bonusLv = 10;
		m_bonusCategory = QmaEnums.LevelBonusType.UpHp;
	}	

	public void SetItem(QmaFragmentsData data, uint level){
		// Runs the defaults first, so the category stays UpHp for the lookup below.
		SetRewardData();
		m_lvBonusId = data.Detail.lv_bonus_id;
		m_bonusLv = level;
		// For example, lv_bonus_id 5 with level 20 looks up (5, 20, UpHp).
		m_fragmentsBonusDetail = Master.FragmentsBonusAccessor.Find(m_lvBonusId, m_bonusLv, m_bonusCategory);
	}




	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
