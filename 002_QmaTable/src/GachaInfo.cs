/*
 * Drives the detail panel of a draw screen: a remaining-count text, currency balances in the two
 * slots of m_gachaPoint, draw buttons cloned from a template, and a discount table of up to three
 * price steps. Init must pass the GachaSelect2 before any button is clicked, since every click
 * listener calls into it. Both kinds of draw button are tracked in m_listButton, so
 * ClearDecideButton can destroy them before the next build. Start hides the optional parts and the
 * template, and wires the point display to its group and to the history panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using static ObjNullChecker;

public class GachaInfo : MonoBehaviour
{
	[SerializeField, NotNull]
	public RectTransform m_transRest;
	[SerializeField, NotNull]
	public TextMeshProUGUI m_textRest;
	[SerializeField, NotNull]
	public GachaPoint m_gachaPoint;
	[SerializeField, NotNull]
	public GachaPointGroup m_gachaPointGroup;
	[SerializeField, NotNull]
	public GachaHistory m_gachaHistory;
	[SerializeField, NotNull]
	public GachaTips m_gachaTips;

	[SerializeField, NotNull]
	private GachaDiscount m_gachaDiscount;
	[SerializeField, NotNull]
	private Button m_buttonDetailDiscount;
	[SerializeField, NotNull]
	private Transform m_transformButtonParent;
	[SerializeField, NotNull]
	private GachaDecideButton m_decideButton;


	/// <summary>
	/// Set only by Init; read by the click listeners when they fire.
	/// </summary>
	private GachaSelect2 m_gachaSelect2;

	/// <summary>
	/// Every cloned button, plain or discount, kept until ClearDecideButton destroys it.
	/// </summary>
	private System.Collections.Generic.List<GachaDecideButton> m_listButton = new System.Collections.Generic.List<GachaDecideButton>();

	public void SetDispRest(bool flag)
	{
		m_transRest.gameObject.SetActive(flag);
	}

	public void SetStrRest(string str)
	{
		m_textRest.text = str;
	}

	public void SetDispHelp(bool flag)
	{
	}

	public void SetStrHelp(string str1, string str2)
	{
	}

	/// <summary>
	/// Slot 0 shows the paid stone balance with the stone icon; slot 1 shows the free balance
	/// without an icon.
	/// </summary>
	public void SetNumVmAmounts(uint vmAmounts, uint vmAmountsFree)
	{
		m_gachaPoint.SetDispAll(true);

		m_gachaPoint.SetDisp(0, true);
		m_gachaPoint.SetInfo(0, GachaSelect2.GetIcon(QmaEnums.GachaLayoutType.Stone), Master.StringAccessor.Get("GACHA_STONE_PAY_SHORT"), vmAmounts.ToString(),
			Master.StringAccessor.Get("GACHA_ITEM_UNIT1"));

		m_gachaPoint.SetDisp(1, true);
		m_gachaPoint.SetInfo(1, null, Master.StringAccessor.Get("GACHA_STONE_FREE_SHORT"), vmAmountsFree.ToString(),
			Master.StringAccessor.Get("GACHA_ITEM_UNIT1"));
	}

	/// <summary>
	/// Single-balance variant: slot 0 only, with slot 1 hidden.
	/// </summary>
	public void SetNumVmAmountsPaid(uint vmAmounts)
	{
		m_gachaPoint.SetDispAll(true);

		m_gachaPoint.SetDisp(0, true);
		m_gachaPoint.SetInfo(0, GachaSelect2.GetIcon(QmaEnums.GachaLayoutType.Stone), Master.StringAccessor.Get("GACHA_STONE_FREE_SHORT"), vmAmounts.ToString(),
			Master.StringAccessor.Get("GACHA_ITEM_UNIT1"));

		m_gachaPoint.SetDisp(1, false);
	}

	/// <summary>
	/// Same single-slot layout, with the Kiseki icon and label.
	/// </summary>
	public void SetNumKiseki(uint kiseki)
	{
		m_gachaPoint.SetDispAll(true);

		m_gachaPoint.SetDisp(0, true);
		m_gachaPoint.SetInfo(0, GachaSelect2.GetIcon(QmaEnums.GachaLayoutType.Kiseki), Master.StringAccessor.Get("GACHA_KISEKI_SHORT"), kiseki.ToString(),
			Master.StringAccessor.Get("GACHA_ITEM_UNIT1"));

		m_gachaPoint.SetDisp(1, false);
	}

	public void SetDispOffPoint()
	{
		m_gachaPoint.SetDispAll(false);
	}

	/// <summary>
	/// Fills a freshly cloned button with its main text, cost text, click behavior and special
	/// note. A click opens the confirm dialog when costBefore covers cost, and the shortage dialog
	/// when a Stone or Paid cost falls short. In every other case the button is disabled, as it
	/// also is when isLimit is set.
	/// </summary>
	private void SetDecideButton(ref GachaDecideButton itemDecide, Gacha.ExecParam execParam, bool isLimit, string comment)
	{
		// メーンのテキスト
		itemDecide.imageIcon = GachaSelect2.GetIcon(execParam);

		string unit; // 単位
		string unitName; // 単位
		uint iconId;

		// 1回当たりの単価
		if (execParam.costCategory == QmaEnums.ItemCategory.Stone) 
		{
			unit = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
			iconId = 1;
		}
		else if (execParam.costCategory == QmaEnums.ItemCategory.GachaPoint)
		{
			unit = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
			iconId = 50;
		}
		else
		{
			iconId = 10000;
			unit = Master.StringAccessor.Get("GACHA_ITEM_UNIT2");
		};
		unitName = Master.ItemAccessor.Find(iconId).name;

		if (isLimit)
		{
			itemDecide.textMain = Master.StringAccessor.Get("GACHA_ALREADY");
		}
		else
		{
			// 連続実行回数
			itemDecide.textMain = string.Format(Master.StringAccessor.Get("GACHA_EXEC"), execParam.num);
		}
		// 費用
		if (execParam.cost == 0)
		{
			// A free draw also shows a number badge of 0; the caller adds the QmaBadge before this
			// runs.
			itemDecide.textCost = "(" + Master.StringAccessor.Get("GACHA_FREE") + ")";
			var badge = itemDecide.button.GetComponent<QmaBadge>();
			badge.ShowRequest(QmaBadge.Type.Number, 0);
		}
		else
		{
			// Example: cost 300 gives "(300" + the consume label + ")".
			itemDecide.textCost = "(" + execParam.cost + Master.StringAccessor.Get("GACHA_CONSUME") + ")";
		}

		// 選択可否
		itemDecide.button.interactable = true;
		if (isLimit)
		{
			itemDecide.button.interactable = false;
		}
		else if (execParam.costBefore >= execParam.cost)
		{
			// 確認ダイアログ表示
			itemDecide.button.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialog(execParam);
			});
		}
		else if (execParam.costType == QmaEnums.GachaCostType.Stone || execParam.costType == QmaEnums.GachaCostType.Paid)
		{
			// 石足りないダイアログ表示
			itemDecide.button.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialogNgShopGem(execParam.gachaId);
			});
		}
		else
		{
			itemDecide.button.interactable = false;
		}

		// 特記表示
		if(comment == null || comment == string.Empty){
			itemDecide.visibleSpecial = false;
		}
		else
		{
			itemDecide.visibleSpecial = true;
			itemDecide.textSpecial = comment;
		}

	}

	/// <summary>
	/// Discount-table variant of SetDecideButton with the same click rules. Only the text differs:
	/// a fixed end-of-day label when isLimit, the cost still shown when limited, and otherwise the
	/// step prefixed to the cost.
	/// </summary>
	private void SetDecideDiscountButton(ref GachaDecideButton itemDecide, Gacha.ExecParam execParam, bool isLimit, string comment, int nowStep, System.Collections.Generic.List<uint> allCost, string indexName)
	{
		// メーンのテキスト
		itemDecide.imageIcon = GachaSelect2.GetIcon(execParam);

		string unit; // 単位
		string unitName; // 単位
		uint iconId;

		// 1回当たりの単価
		if (execParam.costCategory == QmaEnums.ItemCategory.Stone)
		{
			unit = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
			iconId = 1;
		}
		else if (execParam.costCategory == QmaEnums.ItemCategory.GachaPoint)
		{
			unit = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
			iconId = 50;
		}
		else
		{
			iconId = 10000;
			unit = Master.StringAccessor.Get("GACHA_ITEM_UNIT2");
		};
		unitName = Master.ItemAccessor.Find(iconId).name;

		if (isLimit)
		{
			itemDecide.textMain = "本日終了";
		}
		else
		{
			// 連続実行回数
			itemDecide.textMain =  string.Format(Master.StringAccessor.Get("GACHA_EXEC"), execParam.num);
		}
		// 費用
	
		if (isLimit)
		{
			int numStep = nowStep+1;
			if (allCost.Count < (nowStep))
			{
				numStep = allCost.Count;
			}
			itemDecide.textCost = "(" + execParam.cost + Master.StringAccessor.Get("GACHA_CONSUME") + ")";
		}
		else if (execParam.cost == 0)
		{
			// Unlike SetDecideButton, the free label here is not wrapped in parentheses.
			itemDecide.textCost = Master.StringAccessor.Get("GACHA_FREE");
			var badge = itemDecide.button.GetComponent<QmaBadge>();
			badge.ShowRequest(QmaBadge.Type.Number, 0);
		}
		else
		{
			// Example: nowStep 2, indexName "回" and cost 300 give "(2回:300" + the consume label +
			// ")".
			itemDecide.textCost = "("+nowStep + indexName + ":" + execParam.cost + Master.StringAccessor.Get("GACHA_CONSUME") + ")";
		}

		// 選択可否
		itemDecide.button.interactable = true;
		if (isLimit)
		{
			itemDecide.button.interactable = false;
		}
		else if (execParam.costBefore >= execParam.cost)
		{
			// 確認ダイアログ表示
			itemDecide.button.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialog(execParam);
			});
		}
		else if (execParam.costType == QmaEnums.GachaCostType.Stone || execParam.costType == QmaEnums.GachaCostType.Paid)
		{
			// 石足りないダイアログ表示
			itemDecide.button.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialogNgShopGem(execParam.gachaId);
			});
		}
		else
		{
			itemDecide.button.interactable = false;
		}

		// 特記表示
		if (comment == null || comment == string.Empty)
		{
			itemDecide.visibleSpecial = false;
		}
		else
		{
			itemDecide.visibleSpecial = true;
			itemDecide.textSpecial = comment;
		}

	}


	public void AddDecideButton(Gacha.ExecParam execParam, bool isLimit, string comment)
	{
		var transformParent = m_transformButtonParent;
		transformParent.gameObject.SetActive(true);
		// Start deactivated the template, so the clone is activated after parenting; SetParent
		// with false keeps the template's local layout.
		GameObject root = GameObject.Instantiate(m_decideButton.gameObject) as GameObject;
		var itemDecide = root.GetComponent<GachaDecideButton>();

		root.transform.SetParent(transformParent, false);
		root.SetActive(true);

		// ボタンにバッジ追加
		itemDecide.button.gameObject.AddComponent<QmaBadge>();

		SetDecideButton(ref itemDecide, execParam, isLimit, comment);

		// 管理用に保存
		m_listButton.Add(itemDecide);
	}

	public void SetDiscountDecideButton(Gacha.ExecParam execParam, bool isLimit, string comment, int nowStep, System.Collections.Generic.List<uint> allCost, string indexName)
	{
		// Discount buttons go under the discount panel's own parent, which this method does not
		// activate.
		var transformParent = m_gachaDiscount.gachaButtonParent;
		GameObject root = GameObject.Instantiate(m_decideButton.gameObject) as GameObject;
		var itemDecide = root.GetComponent<GachaDecideButton>();

		root.transform.SetParent(transformParent, false);
		root.SetActive(true);

		// ボタンにバッジ追加
		itemDecide.button.gameObject.AddComponent<QmaBadge>();

		SetDecideDiscountButton(ref itemDecide, execParam, isLimit, comment, nowStep, allCost, indexName);

		// 管理用に保存
		m_listButton.Add(itemDecide);
	}

	/// <summary>
	/// Resets all three rows and their cursors, then fills one row per entry of allCost up to
	/// three; further entries reach the default case and are ignored. Rows 1 and 2 get the cursor
	/// only when nowStep equals their step, and row 3 whenever nowStep is 3 or more. Row 3 also
	/// gets a trailing "～" unless isLoop. Example: allCost [500, 300, 100], nowStep 5 and indexName
	/// "回" give rows 1回, 2回 and 3回～, with the cursor on the third.
	/// </summary>
	public void SetDiscountInfo(int nowStep, System.Collections.Generic.List<uint> allCost,string unitName,string indexName,bool isLoop,string urlDetail,string Tips)
	{
		//引数
		//nowStep 今何回目か
		//cost 次回必要なジェム
		//unitname ジェムの名称（”ジェム”と表示したい）
		//indexName 回数の表記（”回”とか”週”とかを入れる予定）
		//urlDetail ガチャ一覧へのリンク

		m_gachaDiscount.visibleDiscount = true;
		m_gachaDiscount.visibleDiscountTitle = false;
		m_gachaDiscount.visibleDiscountFirst = false;
		m_gachaDiscount.visibleDiscountSecond = false;
		m_gachaDiscount.visibleDiscountThird = false;
		m_gachaDiscount.isActiveDiscountCursorFirst = false;
		m_gachaDiscount.isActiveDiscountCursorSecond = false;
		m_gachaDiscount.isActiveDiscountCursorThird = false;

		m_gachaDiscount.DiscountTips = Tips;

		int stepIndex = 1;
		foreach (uint itemCost in allCost)
		{
			switch (stepIndex)
			{
				case 1:
					m_gachaDiscount.DiscountFirst1 = stepIndex.ToString() + indexName;
					m_gachaDiscount.DiscountFirst2 = itemCost.ToString() + unitName;
					m_gachaDiscount.visibleDiscountFirst = true;

					if (nowStep == stepIndex)
					{
						m_gachaDiscount.isActiveDiscountCursorFirst = true;
					}

					break;
				case 2:
					m_gachaDiscount.DiscountSecond1 = stepIndex.ToString() + indexName;
					m_gachaDiscount.DiscountSecond2 = itemCost.ToString() + unitName;
					m_gachaDiscount.visibleDiscountSecond = true;

					if (nowStep == stepIndex)
					{
						m_gachaDiscount.isActiveDiscountCursorSecond = true;
					}
					break;
				case 3:
					if (!isLoop)
					{
						m_gachaDiscount.DiscountThird1 = stepIndex.ToString() + indexName + "～";
					}
					else
					{
						m_gachaDiscount.DiscountThird1 = stepIndex.ToString() + indexName;
					}
					m_gachaDiscount.DiscountThird2 = itemCost.ToString() + unitName;
					m_gachaDiscount.visibleDiscountThird = true;

					if (nowStep >= stepIndex)
					{
						m_gachaDiscount.isActiveDiscountCursorThird = true;
					}

					break;
				default:
					break;
			}
			stepIndex++;
		}
		// A null url hides the button. Otherwise earlier listeners are replaced by one for
		// this url.
		if(urlDetail == null)
		{
			m_buttonDetailDiscount.gameObject.SetActive(false);
		}
		else
		{
			m_buttonDetailDiscount.onClick.RemoveAllListeners();
			m_buttonDetailDiscount.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialogDetailWebView(urlDetail);
			});
		}
	}

	public void ClearDecideButton()
	{
		// Destroys plain and discount buttons alike; call it before rebuilding, or new clones pile
		// up next to the old ones.
		if(m_listButton.Count > 0)
		{
			foreach(var itemDecide in m_listButton)
			{
				GameObject.Destroy(itemDecide.gameObject);
			}
		}
		m_listButton.Clear();
	}

	public void SetDispOffDiscount()
	{
		m_gachaDiscount.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows or hides the remaining text, the plain button area and the discount panel together.
	/// </summary>
	public void SetDisp(bool flag)
	{
		m_transRest.gameObject.SetActive(flag);
		m_transformButtonParent.gameObject.SetActive(flag);
		m_gachaDiscount.gameObject.SetActive(flag);
	}

	public void Init(GachaSelect2 gachaSelect2)
	{
		m_gachaSelect2 = gachaSelect2;
	}

	// Use this for initialization
	void Start()
	{
		m_listButton.Clear();
		m_transRest.gameObject.SetActive(false);
		m_gachaDiscount.gameObject.SetActive(false);
		// The template is hidden so that only clones are ever visible; each clone is activated
		// explicitly.
		m_decideButton.gameObject.SetActive(false);
		m_gachaPointGroup.SetDisp(false);
		m_gachaPoint.Init(m_gachaPointGroup, m_gachaHistory);
	}

	// Update is called once per frame
	void Update()
	{

	}

	void Exit()
	{
	}
}
