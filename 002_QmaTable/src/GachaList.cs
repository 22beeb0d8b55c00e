/*
 * Builds a gacha selection screen from a server response. A request for the current layout type
 * returns a list of layouts. Each layout is parsed into a banner, a period, recommended fragments
 * and its draw options, then drawn as one select button per layout with one decide button per draw
 * option. Callers run Init, then updateGachaList, then poll isFinishUpdateGachaList; three flags
 * carry the state between the request callback, that poll and Update. After the banners finish,
 * Update rotates each layout's recommended thumbnail on a timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;
using QmaEnums;
using static QmaNet;
using Thumbnail;
using static Master;
using QmaTableTypes;

public class GachaList : MonoBehaviour
{
	public enum NgType
	{
		None,
		Short,
		Date
	}

	/// <summary>
	/// One draw option from a layout's gacha_list entry; any key missing from the response leaves
	/// its field at the default (0, false or null).
	/// </summary>
	private class GachaListInfo
	{
		public int gachaId;

		public string name;

		public int itemNum;

		public int costType;

		public int cost;

		public bool isLimit;

		public int limitType;

		public int limitNum;

		public int nowStep;

		public int maxStep;

		public List<int> allCost;

		public bool isInteractable;

		public NgType ngTypeDialog;

		public ItemCategory iconCategoryType;

		public uint iconId;

		public string iconName;

		public string iconUnitName;

		public uint havePoint;
	}

	private class RecommendInfo
	{
		public QmaTableTypes.FragmentsDetail fragmentsDetail;

		public string comment1;
	}

	/// <summary>
	/// One banner layout. The fields down to detailUrl come from the response; fragmentsThumb,
	/// recommendIdx and timeElapsed are reset by UpdateDisp and advanced by Update.
	/// </summary>
	private class LayoutList
	{
		public int infoId;

		public string bannerImagePathName;

		public string comment;

		public DateTime startTime;

		public DateTime endTime;

		public List<RecommendInfo> recommendList;

		public QmaNetDownloadRawImage image;

		public FragmentsThumbnail fragmentsThumb;

		public int recommendIdx;

		public float timeElapsed;

		public string detailUrl;

		public List<GachaListInfo> gacha_list;
	}

	private List<LayoutList> m_layoutList;

	private QmaEnums.GachaLayoutType m_gachaLayoutType;

	/// <summary>
	/// Set only by Init. While false, UpdateDisp does nothing and isFinishUpdateGachaList reports
	/// finished at once.
	/// </summary>
	private bool m_flagInit;

	/// <summary>
	/// Becomes true once waitBannerImage2 sees no unfinished banner download; Update does nothing
	/// until then.
	/// </summary>
	private bool m_flagFinishImage;

	[SerializeField]
	[NotNull]
	private Transform m_transformButtonParent;

	[SerializeField]
	[NotNull]
	private GachaSelectButton m_srcTemplateGachaButton;

	[SerializeField]
	[NotNull]
	private GachaDecideButton m_srcTemplateGachaDecideButton;

	[SerializeField]
	[NotNull]
	private GachaSelect m_gachaSelect;

	/// <summary>
	/// Seconds each recommended fragment stays on screen before Update moves to the next one.
	/// </summary>
	private float m_timeOut = 10f;

	/// <summary>
	/// Cleared when a request starts and set again only by a successful callback. After an error or
	/// maintenance dialog it stays false, so isFinishUpdateGachaList keeps returning false.
	/// </summary>
	private bool m_flagUpdate = true;

	/// <summary>
	/// Turns the response's gacha/layout_list into LayoutList objects in response order, starting a
	/// banner download for each layout that names one. It returns an empty list when the nested
	/// value is missing or not a list.
	/// </summary>
	private List<LayoutList> InitGachaListInfo(RequestParameter _parameter)
	{
		List<LayoutList> result = new List<LayoutList>();
		IList layoutArray = Utils.FindDictionaryValueNested((IDictionary)_parameter.Response["result"], "gacha/layout_list", false) as IList;
		string imgPath = ResponseCacheBase<ServerURLCache>.Instance.Get().ImgPath;
		if (layoutArray != null)
		{
			foreach (object layoutObject in layoutArray)
			{
				LayoutList layout = new LayoutList();
				Dictionary<string, object> layoutDict = layoutObject as Dictionary<string, object>;
				if (layoutDict.ContainsKey("info_id"))
				{
					// Appending string.Empty turns any boxed value into text before parsing, so
					// the value may arrive as a number or a string.
					layout.infoId = int.Parse(layoutDict["info_id"] + string.Empty);
				}
				if (layoutDict.ContainsKey("banner_image_path_name"))
				{
					layout.bannerImagePathName = layoutDict["banner_image_path_name"].ToString();
					layout.image = QmaNetDownloadRawImage.CreatePath(imgPath, layout.bannerImagePathName);
				}
				else
				{
					layout.image = null;
				}
				layout.detailUrl = null;
				if (layoutDict.ContainsKey("prob_page_url"))
				{
					string probPageUrl = layoutDict["prob_page_url"].ToString();
					layout.detailUrl = probPageUrl;
				}
				if (layoutDict.ContainsKey("comment"))
				{
					layout.comment = layoutDict["comment"].ToString();
				}
				if (layoutDict.ContainsKey("start_time"))
				{
					// DateTime.Parse reads the text with the current culture; a missing key leaves
					// DateTime.MinValue.
					layout.startTime = DateTime.Parse(layoutDict["start_time"].ToString());
				}
				if (layoutDict.ContainsKey("end_time"))
				{
					layout.endTime = DateTime.Parse(layoutDict["end_time"].ToString());
				}
				layout.recommendList = new List<RecommendInfo>();
				if (layoutDict.ContainsKey("recommend_item_id_list"))
				{
					// The id lists under every key are flattened into one recommendList, in
					// dictionary enumeration order.
					IDictionary<string, object> recommendDict = layoutDict["recommend_item_id_list"] as Dictionary<string, object>;
					foreach (KeyValuePair<string, object> entry in recommendDict)
					{
						IList idList = entry.Value as IList;
						foreach (object id in idList)
						{
							RecommendInfo recommend = new RecommendInfo();
							recommend.fragmentsDetail = FragmentsAccessor.Find(uint.Parse(id.ToString()));
							recommend.comment1 = recommend.fragmentsDetail.name;
							layout.recommendList.Add(recommend);
						}
					}
				}
				// Unlike the other keys, gacha_list is read without a key check, so each layout
				// entry must carry it.
				IList gachaArray = layoutDict["gacha_list"] as IList;
				layout.gacha_list = new List<GachaListInfo>();
				if (gachaArray != null)
				{
					foreach (object gachaObject in gachaArray)
					{
						GachaListInfo gacha = new GachaListInfo();
						Dictionary<string, object> gachaDict = gachaObject as Dictionary<string, object>;
						if (gachaDict.ContainsKey("gacha_id"))
						{
							gacha.gachaId = int.Parse(gachaDict["gacha_id"] + string.Empty);
						}
						if (gachaDict.ContainsKey("name"))
						{
							gacha.name = gachaDict["name"].ToString();
						}
						if (gachaDict.ContainsKey("item_num"))
						{
							gacha.itemNum = int.Parse(gachaDict["item_num"] + string.Empty);
						}
						if (gachaDict.ContainsKey("cost_type"))
						{
							gacha.costType = int.Parse(gachaDict["cost_type"] + string.Empty);
						}
						if (gachaDict.ContainsKey("cost"))
						{
							gacha.cost = int.Parse(gachaDict["cost"] + string.Empty);
						}
						if (gachaDict.ContainsKey("is_limit"))
						{
							gacha.isLimit = bool.Parse(gachaDict["is_limit"] + string.Empty);
						}
						if (gachaDict.ContainsKey("limit_type"))
						{
							gacha.limitType = int.Parse(gachaDict["limit_type"] + string.Empty);
						}
						if (gachaDict.ContainsKey("limit_num"))
						{
							gacha.limitNum = int.Parse(gachaDict["limit_num"] + string.Empty);
						}
						// Picks the cost item and its unit suffix from the cost type; Stone and
						// Paid share one item. A cost type outside these cases leaves the category
						// at its default, iconId at 0 and both names null.
						switch ((GachaCostType)gacha.costType)
						{
						case GachaCostType.Kiseki:
							gacha.iconCategoryType = ItemCategory.GachaPoint;
							gacha.iconId = 50u;
							gacha.iconName = ItemAccessor.Find(gacha.iconId).name;
							gacha.iconUnitName = "個";
							break;
						case GachaCostType.Stone:
						case GachaCostType.Paid:
							gacha.iconCategoryType = ItemCategory.Stone;
							gacha.iconId = 1u;
							gacha.iconName = ItemAccessor.Find(gacha.iconId).name;
							gacha.iconUnitName = "個";
							break;
						case GachaCostType.Ticket:
							gacha.iconCategoryType = ItemCategory.Item;
							gacha.iconId = 10000u;
							gacha.iconName = ItemAccessor.Find(gacha.iconId).name;
							gacha.iconUnitName = "枚";
							break;
						}
						// The held amount is read once, at parse time. A later change in holdings
						// shows only after the list is requested and parsed again.
						gacha.havePoint = m_gachaSelect.getHavePoint(gacha.iconCategoryType, gacha.iconId);
						gacha.isInteractable = false;
						gacha.ngTypeDialog = NgType.None;
						if (gachaDict.ContainsKey("step_info_list"))
						{
							Dictionary<string, object> stepDict = gachaDict["step_info_list"] as Dictionary<string, object>;
							if (stepDict.ContainsKey("now_step"))
							{
								gacha.nowStep = int.Parse(stepDict["now_step"] + string.Empty);
							}
							if (stepDict.ContainsKey("max_step"))
							{
								gacha.maxStep = int.Parse(stepDict["max_step"] + string.Empty);
							}
							// Only entries carrying a cost key are kept, so allCost can be shorter
							// than max_step. It stays null when all_cost is absent.
							if (stepDict.ContainsKey("all_cost"))
							{
								gacha.allCost = new List<int>();
								IList costArray = stepDict["all_cost"] as IList;
								if (costArray != null)
								{
									foreach (object costObject in costArray)
									{
										Dictionary<string, object> costDict = costObject as Dictionary<string, object>;
										if (costDict.ContainsKey("cost"))
										{
											gacha.allCost.Add(int.Parse(costDict["cost"] + string.Empty));
										}
									}
								}
							}
						}
						layout.gacha_list.Add(gacha);
					}
				}
				result.Add(layout);
			}
		}
		return result;
	}

	/// <summary>
	/// Unity's Destroy takes effect at the end of the frame, so the old children still exist while
	/// UpdateDisp builds the new ones.
	/// </summary>
	private void ClearItemList(Transform transformButtonParent)
	{
		foreach (Transform child in transformButtonParent)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Rebuilds all buttons from m_layoutList. The template is switched on while it is cloned so
	/// the clones start active, then switched off again at the end.
	/// </summary>
	public void UpdateDisp()
	{
		if (!m_flagInit)
		{
			return;
		}
		m_srcTemplateGachaButton.gameObject.SetActive(value: true);
		ClearItemList(m_transformButtonParent);
		DateTime now = ServerTime.GetDateTime;
		if (m_layoutList != null)
		{
			using (List<LayoutList>.Enumerator enumerator = m_layoutList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					LayoutList layout = enumerator.Current;
					GameObject buttonObject = UnityEngine.Object.Instantiate(m_srcTemplateGachaButton.gameObject);
					GachaSelectButton selectButton = buttonObject.GetComponent<GachaSelectButton>();
					buttonObject.transform.SetParent(m_transformButtonParent, worldPositionStays: false);
					// Remaining time is measured against server time, not device time. A layout
					// whose end time is at or before now gets no further setup after its clone is
					// parented.
					System.TimeSpan remaining = layout.endTime - now;
					if (remaining.Ticks <= 0)
					{
						continue;
					}
					if (selectButton.buttonInfo != null)
					{
						// The info button is hidden when the response had no prob_page_url;
						// otherwise it opens that URL in the detail web view.
						if (layout.detailUrl == null)
						{
							selectButton.buttonInfo.gameObject.SetActive(value: false);
						}
						else
						{
							selectButton.buttonInfo.onClick.AddListener(delegate
							{
								m_gachaSelect.CallCoDialogDetailWebView(layout.detailUrl);
							});
						}
					}
					// A banner still downloading or failed leaves the button's default banner;
					// isFinishUpdateGachaList calls this method again on each poll until every
					// download finishes.
					if (layout.image != null && layout.image.IsFinish() && !layout.image.IsError())
					{
						selectButton.gachaBanner = layout.image.GetSprite();
					}
					selectButton.gachaEndDate = layout.endTime.ToString("期間:～yyyy/MM/dd HH:mm:ss");
					string strTimeLimit = GachaSelect.GetStrTimeLimit(remaining);
					// GetStrTimeLimit returning null hides the remaining-time label.
					if (strTimeLimit == null)
					{
						selectButton.visibleTimeLimit = false;
					}
					else
					{
						selectButton.visibleTimeLimit = true;
						selectButton.gachaTimeLimit = GachaSelect.GetStrTimeLimit(remaining);
					}
					selectButton.visibleDecideButton = false;
					layout.timeElapsed = 0f;
					layout.recommendIdx = 0;
					layout.fragmentsThumb = null;
					// The thumbnail starts at the first recommended fragment. It is built only
					// when the button has a card root and the layout has at least one
					// recommendation.
					if (selectButton.transformRecommendCardRoot != null && layout.recommendList.Count > 0)
					{
						layout.fragmentsThumb = Factory.CreateFragmentsThumbnail(selectButton.transformRecommendCardRoot, Factory.ThumbnailSize.Normal);
						layout.fragmentsThumb.SetFromDetail(layout.recommendList[layout.recommendIdx].fragmentsDetail);
						layout.fragmentsThumb.buttonState = FragmentsThumbnail.ButtonState.View;
						layout.fragmentsThumb.SetCollisionEnable(false);
						layout.fragmentsThumb.SetRectType(ThumbnailBase.RectType.Default);
						layout.fragmentsThumb.isNew = false;
						layout.fragmentsThumb.thumbnailNameVisible = false;
					}
					foreach (GachaListInfo gacha in layout.gacha_list)
					{
						// A draw option with an item count of 0 gets no decide button.
						if (gacha.itemNum == 0)
						{
							continue;
						}
						GameObject decideObject = UnityEngine.Object.Instantiate(m_srcTemplateGachaDecideButton.gameObject);
						GachaDecideButton decideButton = decideObject.GetComponent<GachaDecideButton>();
						decideObject.transform.SetParent(selectButton.gachaButtonParent, worldPositionStays: false);
						// Any category other than Stone or GachaPoint, including an unmatched cost
						// type, gets the ticket icon.
						if (gacha.iconCategoryType == ItemCategory.Stone)
						{
							decideButton.imageIcon = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_gem.png");
						}
						else if (gacha.iconCategoryType == ItemCategory.GachaPoint)
						{
							decideButton.imageIcon = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_kiseki.png");
						}
						else
						{
							decideButton.imageIcon = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_ticket.png");
						}
						if (gacha.isLimit)
						{
							decideButton.textMain = "実行済み";
						}
						else
						{
							decideButton.textMain = gacha.itemNum + "回召喚する";
						}
						if (gacha.cost == 0)
						{
							decideButton.textCost = "無料";
						}
						else
						{
							decideButton.textCost = gacha.cost + gacha.iconUnitName;
						}
						// The discount panel belongs to the select button, so when several options
						// in one layout have steps, the last one processed sets what it shows.
						// Only the first three step costs are placed.
						if (gacha.maxStep > 0)
						{
							selectButton.gachaDiscount.visibleDiscount = true;
							selectButton.gachaDiscount.visibleDiscountTitle = false;
							selectButton.gachaDiscount.visibleDiscountFirst = false;
							selectButton.gachaDiscount.visibleDiscountSecond = false;
							selectButton.gachaDiscount.visibleDiscountThird = false;
							// Counts steps from 1. With allCost [300, 200, 100] the panel fills
							// first, second and third with those costs in order, and a fourth cost
							// would be skipped.
							int step = 1;
							foreach (int stepCost in gacha.allCost ?? new List<int>())
							{
								uint cost = (uint)stepCost;
								switch (step)
								{
								case 1:
									selectButton.gachaDiscount.DiscountFirst1 = step + "回目";
									selectButton.gachaDiscount.DiscountFirst2 = cost + gacha.iconUnitName;
									selectButton.gachaDiscount.visibleDiscountFirst = true;
									break;
								case 2:
									selectButton.gachaDiscount.DiscountSecond1 = step + "回目";
									selectButton.gachaDiscount.DiscountSecond2 = cost + gacha.iconUnitName;
									selectButton.gachaDiscount.visibleDiscountSecond = true;
									break;
								case 3:
									selectButton.gachaDiscount.DiscountThird1 = step + "回目";
									selectButton.gachaDiscount.DiscountThird2 = cost + gacha.iconUnitName;
									selectButton.gachaDiscount.visibleDiscountThird = true;
									break;
								}
								step++;
							}
						}
						else
						{
							selectButton.gachaDiscount.visibleDiscount = false;
						}
						// Picks the button's action in order: an already used option is disabled,
						// enough currency opens the confirm dialog, a stone shortfall opens the
						// gem shop dialog, and any other shortfall is disabled. With havePoint 150
						// and a stone cost of 300, the shop dialog is chosen. A cost of 0 always
						// passes the holdings check.
						int gachaId = gacha.gachaId;
						if (gacha.isLimit)
						{
							decideButton.button.interactable = false;
						}
						else if (gacha.havePoint >= gacha.cost)
						{
							decideButton.button.onClick.AddListener(delegate
							{
								m_gachaSelect.CallCoDialog((uint)gachaId, (uint)gacha.itemNum, (uint)gacha.cost, gacha.havePoint, gacha.iconName, gacha.iconUnitName);
							});
						}
						else if (gacha.iconCategoryType == ItemCategory.Stone)
						{
							decideButton.button.onClick.AddListener(delegate
							{
								m_gachaSelect.CallCoDialogNgShopGem((uint)gachaId);
							});
						}
						else
						{
							decideButton.button.interactable = false;
						}
					}
				}
			}
		}
		m_srcTemplateGachaButton.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Returns true only when no layout has an unfinished banner download; layouts without a banner
	/// count as finished. Only a true result sets m_flagFinishImage, and a null list counts as
	/// finished.
	/// </summary>
	private bool waitBannerImage2(List<LayoutList> LayoutList)
	{
		bool result = true;
		if (LayoutList != null)
		{
			foreach (LayoutList layout in LayoutList)
			{
				if (layout.image != null && !layout.image.IsFinish())
				{
					result = false;
				}
			}
		}
		if (result)
		{
			m_flagFinishImage = true;
		}
		return result;
	}

	/// <summary>
	/// Passed as the last callback of the gacha list request; its body is empty.
	/// </summary>
	private void close(RequestParameter _parameter)
	{
	}

	/// <summary>
	/// An error or partial gacha maintenance shows a dialog and returns without touching
	/// m_layoutList or m_flagUpdate. Only the success path stores the parsed list and lets polling
	/// continue.
	/// </summary>
	private void GachaListCallback(RequestParameter _parameter)
	{
		if (QmaRequest.IsErrorResponse(_parameter))
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			dialog.AddButtonSetOK(delegate
			{
				// Exit has an empty body here, so pressing OK runs no further code in this class.
				Exit();
			});
			return;
		}
		if (QmaRequest.IsPartialMaintenance(_parameter, QmaRequest.PartialMaintenanceType.Gacha))
		{
			Dialog dialog2 = QmaRequest.CreatePartialMaintenanceDialogWithoutCanvas(_parameter);
			dialog2.AddButtonSetOK(delegate
			{
				Exit();
			});
			return;
		}
		m_layoutList = InitGachaListInfo(_parameter);
		m_flagUpdate = true;
	}

	/// <summary>
	/// Clearing both flags first makes isFinishUpdateGachaList return false until the new response
	/// arrives and its banners finish.
	/// </summary>
	public void updateGachaList()
	{
		m_flagUpdate = false;
		m_flagFinishImage = false;
		GameRequest.Gacha.GachaList((int)m_gachaLayoutType, delegate(RequestParameter _parameter)
		{
			GachaListCallback(_parameter);
		}, null, close);
	}

	/// <summary>
	/// Meant to be polled. It returns false until the callback runs, then rebuilds the display on
	/// each call until all banners are done, and after that returns true without rebuilding.
	/// </summary>
	public bool isFinishUpdateGachaList()
	{
		if (!m_flagInit)
		{
			return true;
		}
		if (!m_flagUpdate)
		{
			return false;
		}
		if (!m_flagFinishImage)
		{
			UpdateDisp();
			waitBannerImage2(m_layoutList);
		}
		return m_flagFinishImage;
	}

	/// <summary>
	/// Must run before updateGachaList; until it does, UpdateDisp and isFinishUpdateGachaList do
	/// nothing.
	/// </summary>
	public void Init(QmaEnums.GachaLayoutType gachaLayoutType)
	{
		m_gachaLayoutType = gachaLayoutType;
		m_flagUpdate = false;
		m_flagInit = true;
		m_flagFinishImage = false;
	}

	public QmaEnums.GachaLayoutType GetGachaLayoutType()
	{
		return m_gachaLayoutType;
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (!m_flagFinishImage)
		{
			return;
		}
		if (m_layoutList != null)
		{
			foreach (LayoutList layout in m_layoutList)
			{
				// Layouts with no recommendations, or whose button had no card root, are left
				// alone.
				if (layout.recommendList.Count <= 0 || !(layout.fragmentsThumb != null))
				{
					continue;
				}
				layout.timeElapsed += Time.deltaTime;
				if (layout.timeElapsed > m_timeOut)
				{
					// Wraps around the list: with 3 recommendations, index 2 advances to 3 and
					// becomes 0.
					layout.recommendIdx++;
					if (layout.recommendIdx >= layout.recommendList.Count)
					{
						layout.recommendIdx -= layout.recommendList.Count;
					}
					layout.fragmentsThumb.SetFromDetail(layout.recommendList[layout.recommendIdx].fragmentsDetail);
					// Subtracting the timeout instead of zeroing keeps the leftover time, so an
					// elapsed 10.02 s becomes 0.02 s and the cycle does not drift.
					layout.timeElapsed -= m_timeOut;
				}
			}
		}
	}

	private void Exit()
	{
	}
}
