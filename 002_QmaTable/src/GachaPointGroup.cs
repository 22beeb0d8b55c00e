/*
 * Shows one point row made of an icon, a name and an amount followed by its unit; SetDisp shows or
 * hides the row.
 */
using static ObjNullChecker;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// ガチャクラス
/// </summary>
public class GachaPointGroup : MonoBehaviour
{

	[SerializeField]
	[NotNull]
	public Image m_imgIcon;

	[SerializeField]
	[NotNull]
	public TextMeshProUGUI m_textName;

	[SerializeField]
	[NotNull]
	public TextMeshProUGUI m_textNum;

	public void SetInfo(Sprite icon, string costName, string costNum, string costUnit)
	{
		if (icon == null)
		{
			// A null icon hides the image object instead of showing an empty sprite.
			m_imgIcon.gameObject.SetActive(false);
		}
		else
		{
			m_imgIcon.sprite = icon;
		}
		m_textName.text = costName;
		// The amount and unit are joined with no separator; for example, "300" and "pt" become
		// "300pt".
		m_textNum.text = costNum + costUnit;
	}
	public void SetDisp(bool flag)
	{
		this.gameObject.SetActive(flag);
	}

	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
	}

	/// <summary>
	/// 終了
	/// </summary>
	void Exit()
	{
	}
}
