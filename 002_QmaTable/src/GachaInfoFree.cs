/*
 * Builds a panel showing a currency count and a list of decide buttons, each cloned from one
 * hidden template button into a shared parent. AddDecideButton makes a copy, fills and wires it
 * through SetDecideButton so clicks reach GachaSelect2 dialogs, and records it in m_listButton so
 * that ClearDecideButton can destroy every clone before a new set is added. Start hides the count,
 * the button parent and the template until content arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class GachaInfoFree : MonoBehaviour
{
	[SerializeField]
	[ObjNullChecker.NotNull]
	public RectTransform m_transKiseki = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	public TextMeshProUGUI m_textKiseki = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private Transform m_transformButtonParent = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private GachaDecideButton m_decideButton = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	public GachaSelect2 m_gachaSelect2 = null;

	/// <summary>
	/// Holds only clones made by AddDecideButton, never the template, so ClearDecideButton destroys
	/// copies alone.
	/// </summary>
	private List<GachaDecideButton> m_listButton = new List<GachaDecideButton>();

	public void SetDispKiseki(bool flag)
	{
		m_transKiseki.gameObject.SetActive(flag);
	}

	public void SetNumKiseki(uint kiseki)
	{
		m_textKiseki.text = kiseki.ToString();
	}

	/// <summary>
	/// Fills one cloned button from execParam. The icon and unit suffix follow the cost category,
	/// the main text shows either the done label or the summon count, and the click action depends
	/// on whether costBefore covers cost. Listeners are only added here, so it relies on getting a
	/// fresh clone each call.
	/// </summary>
	private void SetDecideButton(ref GachaDecideButton itemDecide, Gacha.ExecParam execParam, bool isLimit, string comment)
	{
		string disptextCost;
		uint disp_id;
		if (execParam.costCategory == QmaEnums.ItemCategory.Stone)
		{
			itemDecide.imageIcon = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/icon_gem.png");
			disptextCost = "個";

			disp_id = 1;
		}
		else if (execParam.costCategory == QmaEnums.ItemCategory.GachaPoint)
		{
			itemDecide.imageIcon = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/icon_kiseki.png");
			disptextCost = "個";

			disp_id = 50;
		}
		else
		{
			// Any other category gets its icon from IconUtility by a fixed item id instead of a
			// sprite path.
			disp_id = 10000;
			itemDecide.imageIcon = IconUtility.reward.GetSpriteFromId(IconUtility.IconSize.Small, execParam.costCategory, disp_id);
			disptextCost = "枚";

		}
		var disp_name = Master.ItemAccessor.Find(disp_id).name;

		if (isLimit == true)
		{
			itemDecide.textMain = "実行済み";
		}
		else
		{
			itemDecide.textMain = execParam.num.ToString() + "回召喚する";
		}
		// A zero cost shows the free label instead of "0" plus the unit.
		if (execParam.cost == 0)
		{
			itemDecide.textCost = "無料";
		}
		else
		{
			itemDecide.textCost = execParam.cost.ToString() + disptextCost;
		}

		if (isLimit == true)
		{
			itemDecide.button.interactable = false;
		}
		else if (execParam.costBefore >= execParam.cost)
		{
			// Enough balance, including equality: costBefore 300 with cost 250, or 250 with 250,
			// opens CallCoDialog with the full parameters.
			itemDecide.button.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialog(execParam);
			});
		}
		else if (execParam.costCategory == QmaEnums.ItemCategory.Stone)
		{
			// A Stone shortfall keeps the button clickable and routes to CallCoDialogNgShopGem,
			// while a shortfall in any other currency disables it.
			itemDecide.button.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialogNgShopGem(execParam.gachaId);
			});
		}
		else
		{
			itemDecide.button.interactable = false;
		}

		// Only null hides the special label; an empty string still shows it.
		if (comment != null)
		{
			itemDecide.visibleSpecial = true;
			itemDecide.textSpecial = comment;
		}
		else
		{
			itemDecide.visibleSpecial = false;
		}
	}

	public void AddDecideButton(Gacha.ExecParam execParam, bool isLimit, string comment)
	{
		// Activates the parent so the new button is visible even after Start or SetDisp(false) hid
		// it.
		m_transformButtonParent.gameObject.SetActive(true);
		m_decideButton.gameObject.SetActive(true);

		// The template is active only during cloning, so the copy starts active; it is hidden
		// again once the copy is filled.
		var instance = MonoBehaviour.Instantiate(m_decideButton.gameObject);
		var instanceComponent = instance.GetComponent<GachaDecideButton>();
		instance.transform.SetParent(m_transformButtonParent, false);

		SetDecideButton(ref instanceComponent, execParam, isLimit, comment);

		m_listButton.Add(instanceComponent);
		m_decideButton.gameObject.SetActive(false);
	}

	public void ClearDecideButton()
	{
		if (m_listButton.Count > 0)
		{
			foreach (var val in m_listButton)
			{
				MonoBehaviour.Destroy(val.gameObject);
			}
		}
		m_listButton.Clear();
	}

	/// <summary>
	/// Toggles the count and button area together; clones and template keep their own active state.
	/// </summary>
	public void SetDisp(bool flag)
	{
		m_transKiseki.gameObject.SetActive(flag);
		m_transformButtonParent.gameObject.SetActive(flag);
	}


	// Use this for initialization
	void Start()
	{
		m_listButton.Clear();

		m_transKiseki.gameObject.SetActive(false);
		m_transformButtonParent.gameObject.SetActive(false);
		m_decideButton.gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update()
	{

	}

	void Exit()
	{

	}
}
