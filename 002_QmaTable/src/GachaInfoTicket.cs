/*
 * Builds a ticket panel as rows. AddNode clones a select-button template into the parent and
 * returns its index. AddDecideButton then places a cloned decide button inside that row's button
 * area and fills the row's banner, held amount and name from execParam, so AddNode must have
 * created the row for each idx first. SetDecideButton follows the same cost and click rules as the
 * count-based panel, but hides the icon and takes every label from Master.StringAccessor keys.
 * ClearButton destroys every clone in both lists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class GachaInfoTicket : MonoBehaviour
{
	[SerializeField]
	[ObjNullChecker.NotNull]
	private RectTransform m_transformButtonParent = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private GachaSelectButton m_selectButton = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private GachaDecideButton m_decideButton = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private GachaHistory m_History = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	public GachaSelect2 m_gachaSelect2 = null;

	/// <summary>
	/// Rows from AddNode, addressed by the index it returns.
	/// </summary>
	private List<GachaSelectButton> m_listSelectButton = new List<GachaSelectButton>();
	private List<GachaDecideButton> m_listButton = new List<GachaDecideButton>();

	public void ClearButton()
	{
		if (m_listButton.Count > 0)
		{
			foreach (var val in m_listButton)
			{
				MonoBehaviour.Destroy(val.gameObject);
			}
		}
		if (m_listSelectButton.Count > 0)
		{
			foreach (var val in m_listSelectButton)
			{
				MonoBehaviour.Destroy(val.gameObject);
			}
		}
		m_listSelectButton.Clear();
		m_listButton.Clear();
	}


	// BUTTON
	private void SetDecideButton(ref GachaDecideButton itemDecide, Gacha.ExecParam execParam, bool isLimit, string comment)
	{
		// The icon is hidden, so no branch below loads a sprite.
		itemDecide.visibleimageIcon = false;

		string disptextCost;
		uint disp_id;
		if (execParam.costCategory == QmaEnums.ItemCategory.Stone)
		{
			disptextCost = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
			disp_id = 1;
		}
		else if (execParam.costCategory == QmaEnums.ItemCategory.GachaPoint)
		{
			disptextCost = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
			disp_id = 50;
		}
		else
		{
			// Costs outside Stone and GachaPoint use the item id carried in execParam rather than
			// a fixed id.
			disp_id = execParam.costId;
			disptextCost = Master.StringAccessor.Get("GACHA_ITEM_UNIT2");
		}
		var disp_name = Master.ItemAccessor.Find(disp_id).name;

		if (isLimit == true)
		{
			itemDecide.textMain = Master.StringAccessor.Get("GACHA_ALREADY");
		}
		else
		{
			// execParam.num is passed as format argument {0} of the GACHA_EXEC text.
			itemDecide.textMain = string.Format(Master.StringAccessor.Get("GACHA_EXEC"), execParam.num);
		}
		if (execParam.cost == 0)
		{
			itemDecide.textCost = Master.StringAccessor.Get("GACHA_FREE");
		}
		else
		{
			// For cost 5 this builds "(" + "5" + unit + consume text + ")".
			itemDecide.textCost = "(" + execParam.cost.ToString() + disptextCost + Master.StringAccessor.Get("GACHA_CONSUME") + ")";
		}

		if (isLimit == true)
		{
			itemDecide.button.interactable = false;
		}
		else if (execParam.costBefore >= execParam.cost)
		{
			// Click rules: costBefore >= cost opens CallCoDialog, a Stone shortfall routes to the
			// shop dialog, and any other shortfall disables the button.
			itemDecide.button.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialog(execParam);
			});
		}
		else if (execParam.costCategory == QmaEnums.ItemCategory.Stone)
		{
			itemDecide.button.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialogNgShopGem(execParam.gachaId);
			});
		}
		else
		{
			itemDecide.button.interactable = false;
		}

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

	/// <summary>
	/// idx must be a value returned by AddNode; an index past the end of m_listSelectButton throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public void AddDecideButton(int idx, Gacha.ExecParam execParam, bool isLimit, string comment)
	{
		m_decideButton.gameObject.SetActive(true);

		var instance = MonoBehaviour.Instantiate(m_decideButton.gameObject);
		var instanceComponent = instance.GetComponent<GachaDecideButton>();
		// Parents the clone into the row's own gachaButtonParent, not the panel parent, so the
		// decide button sits inside its row.
		instance.transform.SetParent(m_listSelectButton[idx].gachaButtonParent, false);

		// The banner, held-amount text (the key's text followed by costBefore) and name are
		// overwritten on each call for the same idx.
		m_listSelectButton[idx].gachaBanner = GachaSelect2.GetIcon(execParam, true);
		m_listSelectButton[idx].gachaHavePoint = Master.StringAccessor.Get("GACHA_TICKET_HAVE") + execParam.costBefore.ToString();
		m_listSelectButton[idx].gachaName = execParam.costName;

		SetDecideButton(ref instanceComponent, execParam, isLimit, comment);

		m_listButton.Add(instanceComponent);
		m_decideButton.gameObject.SetActive(false);
	}







	// SELECT
	public int AddNode(Sprite banner, string urlDetail)
	{
		m_transformButtonParent.gameObject.SetActive(true);
		m_selectButton.gameObject.SetActive(true);

		var instance = MonoBehaviour.Instantiate(m_selectButton.gameObject);
		var instanceComponent = instance.GetComponent<GachaSelectButton>();
		instance.transform.SetParent(m_transformButtonParent, false);

		// The info button is optional on the template. When it is present, a null urlDetail hides
		// it; otherwise a click opens the detail web view for that URL.
		if (instanceComponent.buttonInfo != null)
		{
			if (urlDetail == null)
			{
				instanceComponent.buttonInfo.gameObject.SetActive(false);
			}
			else
			{
				instanceComponent.buttonInfo.onClick.AddListener(() =>
				{
					m_gachaSelect2.CallCoDialogDetailWebView(urlDetail);
				});
			}
		}

		m_listSelectButton.Add(instanceComponent);
		m_selectButton.gameObject.SetActive(false);
		// This index is what AddDecideButton expects as idx.
		return m_listSelectButton.Count - 1;
	}

	public void SetDisp(bool flag)
	{
		// Hides this whole object rather than only child areas.
		gameObject.SetActive(flag);
	}

	// Use this for initialization
	void Start()
	{
		m_listButton.Clear();
		m_selectButton.gameObject.SetActive(false);
		m_History.SetActive(true);
	}

	// Update is called once per frame
	void Update()
	{

	}

	void Exit()
	{

	}
}
