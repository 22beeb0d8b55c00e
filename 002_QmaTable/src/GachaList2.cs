/*
 * Drives one gacha tab and the gacha panels it shares with other tabs. Init binds the shared
 * panels, sets the tab's look for its layout type and marks the tab as initialised; nothing is
 * drawn before that. updateGachaList stores new layouts and clears the loaded flag. The next
 * isFinishUpdateGachaList call then runs waitBannerImage2, which redraws the badge and, when the
 * tab is active, the panel. Setting active to true calls UpdateDispAlways and then UpdateDisp.
 * UpdateDisp walks the unexpired layouts, fills the banner or ticket nodes, and builds an
 * ExecParam for each entry it shows; the last one built is kept for GetLastExecParam.
 */
using System;
using System.Collections.Generic;
using static ObjNullChecker;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// ガチャクラス
/// </summary>
public class GachaList2 : MonoBehaviour
{
	// ガチャ情報
	private List<Gacha.LayoutList> m_layoutList;
	// ガチャ種類
	private QmaEnums.GachaLayoutType m_gachaLayoutType;

	/// <summary>
	/// Set true by updateGachaList and false by Init, so after Init isFinishUpdateGachaList reports
	/// false until a list has been supplied.
	/// </summary>
	private bool m_flagUpdate = true;
	// フラグ初期化済み
	private bool m_flagInit = false;
	// フラグ画像イメージの読み込みフラグ
	private bool m_flagFinishImage = false;
	// フラグ表示中
	private bool m_isActive = false;
	// 最終情報
	Gacha.ExecParam m_lastParam = null;

	[SerializeField]
	[NotNull]
	private QmaBadge m_badgeButtonTab;

	[SerializeField]
	[NotNull]
	private Button m_buttonTab;

	[SerializeField]
	[NotNull]
	private Image m_imageButton;

	[SerializeField]
	[NotNull]
	private TextMeshProUGUI m_textButton;

	[SerializeField]
	[NotNull]
	private GameObject m_cursor;

	/// <summary>
	/// Shared panels handed in by Init. UpdateDisp and UpdateDispAlways return early until
	/// m_flagInit is set, so these are not touched before then.
	/// </summary>
	GachaSelect2 m_gachaSelect2;
	GachaInfo m_gachaInfo;
	GachaInfoBanner m_gachaInfoBanner;
	GachaInfoTicket m_gachaInfoTicket;
	GachaLink m_gachaLink;

	/// <summary>
	/// 初期化
	/// </summary>
	void Start()
	{
		// ガチャへのボタンを押下可能とする
		m_buttonTab.interactable = true;

		// ボタンの反射SpriteをActiveSelfに
		m_cursor.SetActive(false);
	}

	/// <summary>
	/// アクティブ
	/// </summary>
	public bool active
	{
		get
		{
			return m_isActive;
		}
		set	// active = hoge; でこっち
		{
			m_isActive = value;
			// The badge is refreshed before the panel; turning the tab off only hides the cursor
			// and, for Kiseki, the link panel.
			if (value)
			{
				UpdateDispAlways();
				UpdateDisp();
			}
			else
			{
				// カーソル反射を非表示
				m_cursor.SetActive(false);
				UpdateDispOff();
			}
		}
	}

	/// <summary>
	/// アイテムリストを削除する
	/// </summary>
	private void ClearItemList(Transform _transformButtonParent)
	{
		// 子要素をすべて消す
		foreach (Transform trans_child in _transformButtonParent)
		{
			UnityEngine.Object.Destroy(trans_child.gameObject);
		}
	}
	/// <summary>
	/// Compared with each entry's gachaId in UpdateDispAlways to decide whether the tab shows a
	/// number badge.
	/// </summary>
	uint GACHAID_DAILY_FREE = 0x00000002;
	/// <summary>
	/// Raises the tab badge when any unexpired layout contains the matching gacha id. It only ever
	/// requests the badge; updateGachaList is what clears it.
	/// </summary>
	private void UpdateDispAlways()
	{
		if (!m_flagInit)
		{
			return;
		}
		// Uses server time so that expiry follows the server clock, not the device clock.
		System.DateTime currentTime = ServerTime.GetDateTime;
		if (null != m_layoutList)
		{
			foreach (Gacha.LayoutList layout in m_layoutList)
			{
				// A positive span means the layout has not ended yet. For example, endTime 12:00
				// and now 11:59 gives +1 minute, so the layout counts; at 12:01 it is skipped.
				if (0 < (layout.endTime - currentTime).Ticks)
				{

					foreach (Gacha.GachaListInfo gacha01 in layout.gacha_list)
					{
						if (GACHAID_DAILY_FREE == gacha01.gachaId)
						{
							// This can be requested once for each matching entry; repeated
							// requests ask for the same badge type.
							m_badgeButtonTab.ShowRequest(QmaBadge.Type.Number);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// 表示の更新
	/// </summary>
	private void UpdateDispOff()
	{
		if (m_gachaLayoutType == QmaEnums.GachaLayoutType.Kiseki)
		{
			m_gachaLink.SetDisp(false);
		}
	}

	/// <summary>
	/// 表示の更新
	/// </summary>
	private void UpdateDisp()
	{
		// リストが指定されていない
		if (!m_flagInit)
		{
			return;
		}
		// 現在時刻
		System.DateTime currentTime = ServerTime.GetDateTime;
		// パラメータ作成
		if (m_gachaLayoutType == QmaEnums.GachaLayoutType.Kiseki)
		{
			m_gachaLink.SetDisp(true);
		}

		// ガチャの決定ボタンを非表示
		m_gachaInfo.ClearDecideButton();
		m_gachaInfoTicket.ClearButton();
		// ガチャボタン
		bool flag_set = false;
		m_gachaInfo.SetDisp(false);

		// Picks which currency line to show for the layout type. Only Ticket sets flag_set, which
		// sends every layout into ticket nodes instead of the banner.
		if (m_gachaLayoutType == QmaEnums.GachaLayoutType.Timesale)
        {
			m_gachaInfo.SetNumVmAmountsPaid(m_gachaSelect2.vmAmounts);
			m_gachaInfoBanner.SetDisp(true);
			m_gachaInfoTicket.SetDisp(false);
		}
		else if (m_gachaLayoutType == QmaEnums.GachaLayoutType.Opening ||
						 m_gachaLayoutType == QmaEnums.GachaLayoutType.Stone)
		{
			m_gachaInfo.SetNumVmAmounts(m_gachaSelect2.vmAmounts, m_gachaSelect2.vmAmountsFree);
			m_gachaInfoBanner.SetDisp(true);
			m_gachaInfoTicket.SetDisp(false);
		}
		else if (m_gachaLayoutType == QmaEnums.GachaLayoutType.Kiseki)
		{
			m_gachaInfo.SetNumKiseki(m_gachaSelect2.kiseki);
			m_gachaInfoBanner.SetDisp(true);
			m_gachaInfoTicket.SetDisp(false);
		}
		else if (m_gachaLayoutType == QmaEnums.GachaLayoutType.Ticket)
		{
			m_gachaInfo.SetDispOffPoint();
			m_gachaInfoBanner.SetDisp(false);
			m_gachaInfoTicket.SetDisp(true);
			flag_set = true;
		}
		else
        {
			m_gachaInfoBanner.SetDisp(true);
			m_gachaInfoTicket.SetDisp(false);
			m_gachaInfo.SetDispOffPoint();
		}
		

		// Banner parts are hidden before the loop, so if no unexpired layout supplies an image or
		// title, nothing from the previous redraw stays visible.
		m_gachaInfoBanner.SetBannerImgDispOff();
		m_gachaInfoBanner.SetBannerFragmentsDispOff();
		m_gachaInfoBanner.SetBannerImgTitleDispOff();
		m_gachaInfo.SetDispOffDiscount();
		m_gachaInfo.SetDispHelp(false);

		if (m_gachaLayoutType != QmaEnums.GachaLayoutType.Tutorial)
		{
			m_cursor.SetActive(true);
		}

		// ステップガチャ
		bool flag_step = false;

		// 通常ガチャ
		bool flag_normal = false;
		// Only the first unexpired layout sets the banner URL and image; later layouts are ignored
		// for the banner.
		bool flag_decide_event = false;
		// レイアウトリスト
		if (null != m_layoutList)
		{
			foreach (Gacha.LayoutList layout in m_layoutList)
			{
				// ガチャ終了チェック
				System.TimeSpan restTime = layout.endTime - currentTime;
				// Stays -1 unless ticket mode creates a node for this layout.
				int ticketNode = -1;
				if (0 < restTime.Ticks)
				{
					// 残り時間
					string strRest = GachaSelect.GetStrTimeLimit(restTime);

					// A null string hides the remaining-time label. Each unexpired layout
					// overwrites this label, so the last one in the list is what shows.
					if( null == strRest )
                    {
						m_gachaInfo.SetDispRest(false);
					}
					else
                    {
						m_gachaInfo.SetDispRest(true);
						m_gachaInfo.SetStrRest(strRest);
					}
					// バナー画像が無い場合 
					if (layout.image == null)
					{
						if (flag_set)
						{
							ticketNode = m_gachaInfoTicket.AddNode(null, layout.detailUrl);
						}
						else if (!flag_decide_event)
						{
							flag_decide_event = true;
							m_gachaInfoBanner.SetDetailUrl(layout.detailUrl);
						}
					}
					else
					{
						if (flag_set)
						{
							ticketNode = m_gachaInfoTicket.AddNode(null, layout.detailUrl);
						}
						else if (!flag_decide_event)
						{
							flag_decide_event = true;
							m_gachaInfoBanner.SetDetailUrl(layout.detailUrl);
							m_gachaInfoBanner.SetBannerImg(layout.image);
						}
					}
					// Unlike the banner image, the title is set for every layout that has one, so
					// the last such layout wins.
					if (layout.image_title != null && !(flag_set))
					{
						m_gachaInfoBanner.SetBannerImgTitle(layout.image_title);
					}
					// These per-layout flags are moved into flag_step and flag_normal only after
					// the entry loop. As a result, every step or normal entry in the first layout
					// that has them gets a button. Example: layout A has normal entries x and y
					// and layout B has z; buttons are made for x and y only.
					bool flag_normal_one_step = false;
					bool flag_one_step = false;

					foreach (Gacha.GachaListInfo gacha in layout.gacha_list)
					{
						// 個数が 0 で表示しない
						if (0 == gacha.itemNum)
						{
							// Entries with zero items get no button and do not replace
							// m_lastParam.
							continue;
						}
						Gacha.ExecParam exec_param = new Gacha.ExecParam();

						exec_param.gachaLayoutType = m_gachaLayoutType;
						exec_param.costType = gacha.costType;
						exec_param.gachaId = gacha.gachaId;
						exec_param.num = gacha.itemNum;
						exec_param.cost = gacha.cost;
						exec_param.costBefore = gacha.havePoint;
						exec_param.costName = gacha.iconName;
						exec_param.costUnitName = gacha.iconUnitName;
						exec_param.costCategory = gacha.iconCategoryType;
						exec_param.costId = gacha.iconId;
						// For example, havePoint 300 and cost 250 give 50; a cost larger than the
						// holding gives a negative value, such as 100 - 250 = -150.
						exec_param.costAfter = gacha.havePoint - gacha.cost;
						exec_param.limitNum = gacha.limitNum;
						m_lastParam = exec_param;
						if (flag_set)
						{
							// In ticket mode, each entry is attached to the node made for its own
							// layout.
							m_gachaInfoTicket.AddDecideButton(ticketNode, exec_param, gacha.isLimit, null);
							continue;
						}
						else
						{
							// A maxStep above zero marks a step gacha, which uses the discount
							// button and discount info instead of a plain decide button.
							if (0 < gacha.maxStep)
							{
								if (!flag_step)
								{
									flag_one_step = true;

									m_gachaInfo.SetDiscountDecideButton(exec_param, gacha.isLimit, null, gacha.nowStep, gacha.allCost, Master.StringAccessor.Get("GACHA_STEP_UNIT1"));
									m_gachaInfo.SetDiscountInfo(gacha.nowStep, gacha.allCost, Master.StringAccessor.Get("GACHA_ITEM_UNIT1"), Master.StringAccessor.Get("GACHA_STEP_UNIT1"), false, layout.detailUrlDiscount, gacha.comment);
								}
							}
							else
							{
								if (!flag_normal)
								{
									flag_normal_one_step = true;

									// 決定ボタンを追加する
									m_gachaInfo.AddDecideButton(exec_param, gacha.isLimit, gacha.comment);
								}
							}
						}
					}
					if (flag_one_step)
					{
						flag_step = true;
					}
					if (flag_normal_one_step)
					{
						flag_normal = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Marks the images as loaded straight away, re-enables the tab, refreshes the badge and
	/// redraws the panel if the tab is active. It returns true.
	/// </summary>
	private bool waitBannerImage2(List<Gacha.LayoutList> LayoutList)
	{
		bool ret = true;

		if(ret)
		{
			m_buttonTab.interactable = true;
			m_flagFinishImage = true;

			UpdateDispAlways();
			if (this.m_isActive)
			{
				UpdateDisp();
			}
		}
		return ret;
	}

	private void close(RequestParameter _parameter)
	{
	}

	/// <summary>
	/// ガチャ情報を更新する
	/// </summary>
	public void updateGachaList(List<Gacha.LayoutList> layoutList)
	{
		// Does not redraw anything; the redraw happens on the next isFinishUpdateGachaList call,
		// on updateReDisp, or when active is set.
		m_layoutList = layoutList;
		m_flagUpdate = true;
		m_flagFinishImage = false;		// 画像が未読み込みであることにする
		// The badge is cleared so UpdateDispAlways can rebuild it from the new list.
		m_badgeButtonTab.Clear();
	}
	
	/// <summary>
	/// 表示の更新を行う
	/// </summary>
	public void updateReDisp()
	{
		this.UpdateDisp();
	}

	/// <summary>
	/// 指定したレイアウトと更新、読み込みが直リストの更新が完了しているかを返す
	/// </summary>
	public bool isFinishUpdateGachaList()
	{
		// 初期化されていない
		if (!m_flagInit)
		{
			// An uninitialised tab reports done, so it never holds up a caller that is polling for
			// completion.
			return true;
		}
		// リストが更新されていない
		if (!m_flagUpdate)
		{
			return false;
		}
		// 画像が読み込まれていない
		if (!m_flagFinishImage)
		{
			// The first call after an update finishes loading and redraws; later calls just return
			// the flag, which is already true.
			waitBannerImage2(m_layoutList);
		}
		return m_flagFinishImage;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(QmaEnums.GachaLayoutType gachaLayoutType, bool isActive, GachaSelect2 gachaSelect2, GachaInfo gachaInfo, GachaInfoBanner gachaInfoBanner, GachaInfoTicket gachaInfoTicket, GachaLink gachaLink)
	{
		m_gachaLayoutType = gachaLayoutType;
		m_flagUpdate = false;
		m_flagInit = true;
		m_flagFinishImage = false;
		m_isActive = isActive;

		m_gachaSelect2 = gachaSelect2;
		m_gachaInfo = gachaInfo;
		m_gachaInfoBanner = gachaInfoBanner;
		m_gachaInfoTicket = gachaInfoTicket;
		m_gachaLink = gachaLink;

		// Chooses the tab sprite and label for each layout type; any type not listed keeps the
		// prefab's sprite. Tutorial also hides the tab button.
		switch (m_gachaLayoutType)
		{
			case QmaEnums.GachaLayoutType.Kiseki:
				m_imageButton.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/topButton_gachakisekisyoukan.png");
				m_textButton.text = Master.StringAccessor.Get("GACHA_LAYOUT5");
				break;
			case QmaEnums.GachaLayoutType.Opening:
				m_imageButton.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/topButton_gachaopenning.png");
				m_textButton.text = Master.StringAccessor.Get("GACHA_LAYOUT1");
				break;
			case QmaEnums.GachaLayoutType.Timesale:
				m_imageButton.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/topButton_gachatimesale.png");
				m_textButton.text = Master.StringAccessor.Get("GACHA_LAYOUT2");
				break;
			case QmaEnums.GachaLayoutType.Stone:
				m_imageButton.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/topButton_gachamahousekisyoukan.png");
				m_textButton.text = Master.StringAccessor.Get("GACHA_LAYOUT4");
				break;
			case QmaEnums.GachaLayoutType.Tutorial:
				m_buttonTab.gameObject.SetActive(false);

				m_imageButton.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/topButton_gachamhouishi.png");
				m_textButton.text = Master.StringAccessor.Get("GACHA_LAYOUT7");
				break;
			case QmaEnums.GachaLayoutType.Ticket:
				m_imageButton.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/topButton_gachatickesyoukan.png");
				m_textButton.text = Master.StringAccessor.Get("GACHA_LAYOUT6");
				break;
			case QmaEnums.GachaLayoutType.Event:
				m_imageButton.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/topButton_gachaevent.png");
				m_textButton.text = Master.StringAccessor.Get("GACHA_LAYOUT3");
				break;
			case QmaEnums.GachaLayoutType.Mixer:
				m_imageButton.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Icon/medium/shop_gem6.png");
				m_textButton.text = Master.StringAccessor.Get("GACHA_LAYOUT10");
				break;
		}

		m_textButton.text = string.Empty;

		// ボタンを押したとき
		m_buttonTab.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallChangeAvtive(gachaLayoutType, true);
			}
		);
	}

	/// <summary>
	/// ガチャレイアウトの取得
	/// </summary>
	public QmaEnums.GachaLayoutType GetGachaLayoutType()
	{
		return m_gachaLayoutType;
	}

	/// <summary>
	/// 最終実行情報取得
	/// </summary>
	public Gacha.ExecParam GetLastExecParam()
	{
		return m_lastParam;
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
		if (!m_flagFinishImage)
		{
			return;
		}
	}

	/// <summary>
	/// 終了
	/// </summary>
	void Exit()
	{
	}
}
