/*
 * Runs the gacha selection screen. Start reads balances, fills the gacha list, hooks the tab
 * scroller, and either locks the screen down for the tutorial or marks sealed tabs. Dialogs and
 * screen flows share one IEnumerator slot, m_coDialog, which Update steps by hand each frame, so a
 * new flow starts only when the slot is empty. A draw runs CoDialog, GameRequest.Gacha.Exec, then
 * execCallback, which parses rewards into scene arguments and opens GachaProduct. Its end queues
 * CoWaitResult, which opens GachaResult; that scene's end may queue the redraw dialog, which
 * either re-executes the draw or calls ReceiveRetry.
 */
using static Master;
using static ObjNullChecker;
using QmaEnums;
using QmaTableTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ガチャ選択.
/// </summary>
public class GachaSelect : MyPageSceneBase
{
	/// <summary>
	/// An exchange item and its count; getHavePoint reads these for categories other than stones
	/// and gacha points.
	/// </summary>
	private class ExchangeInfo
	{
		public ItemCategory itemCategoryType;
		public uint itemId;
		public uint itemNum;
	}

	private class GachaInfo
	{
		public uint gachaId;
		public string name;
		public uint cost;
		public ExchangeInfo exchange;
	}

	/// <summary>
	/// 各画面へ渡す情報.
	/// </summary>
	private GachaResult.SceneArgs m_sceneArgResult = new GachaResult.SceneArgs();
	/// <summary>
	/// Searched by getHavePoint, matching on itemId alone whatever itemCategoryType holds.
	/// </summary>
	private List<ExchangeInfo> m_exchangeList = new List<ExchangeInfo>();

	/// <summary>
	/// ロック.
	/// </summary>
	bool m_flagLock = false;
	/// <summary>
	/// コルーチン.
	/// </summary>
	private IEnumerator m_coDialog = null;
	/// <summary>
	/// 輝石.
	/// </summary>
	private uint m_vmAmounts = 0;
	/// <summary>
	/// Free stones. getHavePoint and the top counter add them to m_vmAmounts, but the gem_now label
	/// shows m_vmAmounts only.
	/// </summary>
	private uint m_vmAmountsFree = 0;
	/// <summary>
	/// キセキ.
	/// </summary>
	private uint m_kiseki = 0;
	/// <summary>
	/// Created in Start and replaced after each draw outside the tutorial; it stays null in the
	/// tutorial, where no redraw check runs.
	/// </summary>
	private GachaRetry m_gachaRetry;
	private const string BACK_KEY_GACHA_SELECT = "gacha_select";

	// チュートリアルガチャ関係
	private TutorialScript m_tutorialScript = null;
	/// <summary>
	/// Set once the tutorial script has loaded; Update consumes it so CoExecTutorial starts a
	/// single time.
	/// </summary>
	private bool m_flagTuto = false;
	private UInt32 m_gachaIdTutorial = 0;
	private const string FILENAME_TS_GACHA_SELECT = "SceneData/Tutorial/TutorialScript/Tutorial13_1.txt";

	/// <summary>
	/// ガチャ種類.
	/// </summary>
	public static Gacha.KindOfPayment kindOfPayment { get; set; }
	/// <summary>
	/// 封印のチケットを設定,外部から使用不可.
	/// </summary>
	public static bool isSealTicket { get; set; }
	/// <summary>
	/// 封印のチケットを設定,外部から使用不可.
	/// </summary>
	public static bool isSealPay { get; set; }

	/// <summary>
	/// Payment kind of the page now centered, written by tabScroll.
	/// </summary>
	private Gacha.KindOfPayment m_paymentDispNow = Gacha.KindOfPayment.Pay;

	/// <summary>
	/// Parameters for gacha
	/// </summary>
	private uint m_gachaIdExec = 0;

	/// <summary>
	/// Parent of the paid stone counter (child named gem_now) and its shop button (child named
	/// Button); hidden in the tutorial.
	/// </summary>
	[SerializeField] [NotNull] private GameObject m_objVmAmountsPay = null;
	/// <summary>
	/// You can set target ad of ScrollRect in client
	/// </summary>
	[SerializeField] [NotNull] public ScrollRectAdsorb m_scrollAdsorb = null;
	[SerializeField] [NotNull] private TextMeshProUGUI m_textPointPay = null;
	[SerializeField] [NotNull] private TextMeshProUGUI m_textPointFree = null;
	[SerializeField] [NotNull] private Button m_buttonBuyStone = null;
	[SerializeField] [NotNull] private Button m_buttonTab1 = null;
	[SerializeField] [NotNull] private Button m_buttonTab2 = null;
	[SerializeField] [NotNull] private Button m_buttonTab3 = null;
	[SerializeField] [NotNull] private Button m_buttonHistory = null;
	[SerializeField] [NotNull] public GachaList m_gachaList1 = null;
	[SerializeField] [NotNull] public GachaList m_gachaList2 = null;
	[SerializeField] [NotNull] public GachaList m_gachaList3 = null;
	[SerializeField] [NotNull] public GachaMarquee m_gachaMarquee = null;

	/// <summary>
	/// Lists that Start refreshes and CoWaitUpdateResult waits on; Start puts only m_gachaList1
	/// into it.
	/// </summary>
	private List<GachaList> m_gachaList = new List<GachaList>();

	/// <summary>
	/// Returns the balance to compare against a cost. Stones count paid plus free, and gacha points
	/// use m_kiseki. Any other category takes itemNum of the last exchange entry whose itemId
	/// matches, or 0 if none does. Values come from the fields cached by updateUserData, not from a
	/// fresh cache read.
	/// </summary>
	public uint getHavePoint(ItemCategory category, uint id)
	{
		uint result = 0;
		if (category == ItemCategory.Stone)
		{
			result = m_vmAmounts + m_vmAmountsFree;
		}
		else if (category == ItemCategory.GachaPoint)
		{
			result = m_kiseki;
		}
		else
		{
			foreach (ExchangeInfo ei in m_exchangeList)
			{
				if (ei.itemId == id)
				{
					result = ei.itemNum;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns null for any payment kind not listed.
	/// </summary>
	private static string getTitle(Gacha.KindOfPayment payment)
	{
		string retStr = null;
		switch (payment)
		{
		case Gacha.KindOfPayment.Magica:
			retStr = "輝石ガチャ";
			break;
		case Gacha.KindOfPayment.Pay:
			retStr = "魔法石ガチャ";
			break;
        case Gacha.KindOfPayment.Tutorial:
            retStr = "チュートリアルガチャ";
            break;
		case Gacha.KindOfPayment.Ticket:
			retStr = "チケットガチャ";
			break;
		default:
			break;
		}
		return retStr;
	}

	/// <summary>
	/// Maps a payment kind to the scroll page index used in Start: Pay and Tutorial go to page 0,
	/// Magica to 1, Ticket to 2, and anything else to 0.
	/// </summary>
	private static int getContentIdx(Gacha.KindOfPayment payment)
	{
		int retInt = 0; // 魔法石
		switch (payment)
		{
        case Gacha.KindOfPayment.Magica:
            retInt = 1; // 輝石
            break;
		case Gacha.KindOfPayment.Pay:
        case Gacha.KindOfPayment.Tutorial:
            retInt = 0; // 魔法石, チュートリアル
			break;
		case Gacha.KindOfPayment.Ticket:
			retInt = 2; // チケット
			break;
		default:
			break;
		}
		return retInt;
	}

	/// <summary>
	/// Copies balances from UserDataCache into the fields. m_textPointPay shows paid plus free
	/// stones and m_textPointFree shows m_kiseki. It runs at start and after each draw result, so
	/// later cost checks see the new values.
	/// </summary>
	private void updateUserData()
	{
		QmaUserInstanceData userData = UserDataCache.Instance.Get();
		m_vmAmounts = userData.StoneBuy;
		m_vmAmountsFree = userData.StoneFree;
		m_kiseki = userData.Kiseki;
		m_textPointPay.text = (m_vmAmounts+m_vmAmountsFree).ToString();
		m_textPointFree.text = m_kiseki.ToString();
	}

	private void close(RequestParameter _parameter)
	{
	}

	/// <summary>
	/// Writes str into every TextMeshProUGUI on obj and its active descendants, so all labels under
	/// a tab button get the same text.
	/// </summary>
	void setTextButton(
		GameObject obj,
		string str)
	{
		Transform[] aryTransform = obj.gameObject.GetComponentsInChildren<Transform>();
		foreach (Transform t in aryTransform)
		{
			TextMeshProUGUI textMeshPro = t.gameObject.GetComponent<TextMeshProUGUI>();
			if (textMeshPro != null)
			{
				textMeshPro.text = str;
			}
		}
	}

	private void UpdateGachaListDispNow()
	{
	}

	/// <summary>
	/// Start is a Unity coroutine, so the yields here (retry data, list loading, script loading)
	/// are really awaited; outside the tutorial the retry data is fetched before the list is built.
	/// </summary>
	protected override IEnumerator Start()
	{
		updateUserData();

		updateVmAmounts();

		m_gachaList.Clear();
		if (kindOfPayment == Gacha.KindOfPayment.Tutorial)
		{
			m_gachaList1.Init(GachaLayoutType.Tutorial);
			m_gachaList.Add(m_gachaList1);
		}
		else
		{
			m_gachaRetry = new GachaRetry();
			yield return m_gachaRetry.updateRetryData();

			m_gachaList1.Init(GachaLayoutType.All);
			m_gachaList.Add(m_gachaList1);
		}

		if (m_gachaList.Count > 0)
		{
			// All lists begin updating first and are then awaited one by one, so their loads
			// overlap.
			foreach (GachaList gachaList in m_gachaList)
			{
				gachaList.updateGachaList();
			}

			foreach(GachaList gachaList in m_gachaList)
			{
				yield return new WaitWhile(delegate ()
				{
					return gachaList.isFinishUpdateGachaList() == false;
				});
			}
		}

		// The listener is added only once the lists are ready, then the scroller jumps to the page
		// for kindOfPayment, e.g. Ticket goes to page 2.
		m_scrollAdsorb.onCenterChange.AddListener(tabScroll);
		m_scrollAdsorb.SetAdorbTargetByContentIdx(GachaSelect.getContentIdx(GachaSelect.kindOfPayment));

		if (kindOfPayment == Gacha.KindOfPayment.Tutorial)
		{
			m_tutorialScript = TutorialScript.GetInstance();
			m_tutorialScript.Initialize();
			m_tutorialScript.LoadScript(FILENAME_TS_GACHA_SELECT);
			yield return m_tutorialScript.IsLoadedScript();
			m_flagTuto = true;
			// Tab 1 is switched off through enabled, while tabs 2 and 3 and the back, shop and
			// history buttons are made non-interactable.
			m_buttonTab1.enabled = false;
			m_buttonTab2.interactable = false;
			m_buttonTab3.interactable = false;
			setTextButton(m_buttonTab1.gameObject, "チュートリアル");
			setTextButton(m_buttonTab2.gameObject, "???");
			setTextButton(m_buttonTab3.gameObject, "???");
			m_backButton.interactable = false;
			if(m_buttonBuyStone != null)
			{
				m_buttonBuyStone.interactable = false;
			}
			m_buttonHistory.interactable = false;
		}
		else
		{
			// ロックタブはその旨を表す
			if (isSealTicket)
			{
				// A sealed ticket tab is made non-interactable with a placeholder label, while a
				// sealed pay tab below is only relabelled and stays usable.
				m_buttonTab3.interactable = false;
				setTextButton(m_buttonTab3.gameObject, "???");
			}
			if (isSealPay)
			{
				setTextButton(m_buttonTab1.gameObject, "魔法石");
			}
		}

		{
			// A pending redraw (non-zero id) queues the redraw dialog; it resumes after the
			// CoWaitWipe flow below has finished.
			if (m_gachaRetry != null && m_gachaRetry.GetGachaId() != 0)
			{
				m_coDialog = CoDialogRetry();
			}
		}

		// base.Start runs first, then the wipe-out flow takes the slot. A queued redraw dialog is
		// put back only after Update has finished and cleared the wipe flow, so the dialog follows
		// the screen reveal.
		yield return base.Start();
		IEnumerator coRetry = m_coDialog;
		m_coDialog = CoWaitWipe();
		if (coRetry != null)
		{
			yield return new WaitWhile(delegate () { return m_coDialog != null; });
			m_coDialog = coRetry;
		}
	}

	/// <summary>
	/// 更新.
	/// </summary>
	protected override void Update()
	{
		// 一連の流れを制御するためのコルーチン
		if (m_coDialog != null)
		{
			// Each MoveNext runs the flow to its next yield and the yielded object is not
			// interpreted, so inside this slot every yield, whatever its value, lasts one frame.
			// When the flow ends the slot is freed for the next Call* request.
			if (!m_coDialog.MoveNext())
			{
				m_coDialog = null;
			}
		}

		// When m_flagTuto is true and the script still exists, this starts CoExecTutorial once
		// and clears the flag.
		if (m_flagTuto && m_tutorialScript != null)
		{
			m_flagTuto = false;
			StartCoroutine(CoExecTutorial());
		}

		// The marquee advances every frame, whether or not a flow is running.
		m_gachaMarquee.exevMarquee();
		base.Update();
	}

	public override void Exit()
	{
		// もしチュートリアルスクリプトのインスタンスが生き残っていたら
		// ここで流し込みの状態を強制終了させる
		if (m_tutorialScript != null)
		{
			// This only drops the reference, which keeps Update from starting CoExecTutorial;
			// DestroyInstance is not called here.
			m_tutorialScript = null;
		}

		base.Exit();
	}

	/// <summary>
	/// Get a string of period
	/// </summary>
	/// <param name="span"></param>
	/// <returns></returns>
	public static string GetStrTimeLimit(System.TimeSpan span)
	{
		// Builds a remaining-time label, or returns null for 365 days or more. Days and hours
		// appear when non-zero, minutes only when days are 0, and seconds only when days and hours
		// are 0. E.g. 2d 5h 30m gives あと2日5時間, 3h 15m 20s gives あと3時間15分, and 5m 0s gives あと5分0秒.
		string built = string.Empty;

		if (span.Days >= 365) return null;

		built = "あと";
		if (span.Days > 0) built += span.Days.ToString() + "日";
		if (span.Hours > 0) built += span.Hours.ToString() + "時間";
		if (span.Days == 0)
		{
			if (span.Minutes > 0) built += span.Minutes.ToString() + "分";
			if (span.Hours == 0) built += span.Seconds.ToString() + "秒";
		}
		return built;
	}

	/// <summary>
	/// Fills the paid stone counter with purchased stones only and wires its shop button; in the
	/// tutorial the whole counter is hidden instead.
	/// </summary>
	private void updateVmAmounts()
	{
		if (kindOfPayment != Gacha.KindOfPayment.Tutorial)
		{
			Transform[] aryTransform = m_objVmAmountsPay.gameObject.GetComponentsInChildren<Transform>();
			foreach (Transform t in aryTransform)
			{
				if (t.gameObject.name.CompareTo("gem_now") == 0)
				{
					TextMeshProUGUI textMeshPro = t.gameObject.GetComponent<TextMeshProUGUI>();
					textMeshPro.text = m_vmAmounts.ToString();
				}
				else if (t.gameObject.name.CompareTo("Button") == 0)
				{
					Button btn = t.gameObject.GetComponent<Button>();
					// This runs again after every draw, so the listener is removed before it is
					// added to keep a single one.
					btn.onClick.RemoveListener(CallSceneShopGem);
					btn.onClick.AddListener(CallSceneShopGem);
				}

			}
		}
		else
		{
			m_objVmAmountsPay.SetActive(false);
		}
	}

	/// <summary>
	/// Called by the tab buttons. While locked it does nothing; otherwise it plays the touch sound
	/// and scrolls to page idx.
	/// </summary>
	public void tabSetAdorbTargetByContentIdx(int idx)
	{
		if (m_flagLock)
		{
			return;
		}

		SoundPlayer.PlaySe("SD_TOUCH");
		m_scrollAdsorb.SetAdorbTargetByContentIdx(idx);
	}

	/// <summary>
	/// Called when the page was changed
	/// </summary>
	/// <param name="a">prev. index</param>
	/// <param name="b">current index</param>
	public void tabScroll(int a, int b)
	{
		// Maps the new page back to a payment kind: 0 is Pay, 1 is Tutorial during the tutorial
		// and Magica otherwise, and every other index is Ticket.
		if (b == 0)
		{
			m_paymentDispNow = Gacha.KindOfPayment.Pay; //魔法石
		}
		else if(b == 1)
		{
			if (kindOfPayment == Gacha.KindOfPayment.Tutorial)
			{
				m_paymentDispNow = Gacha.KindOfPayment.Tutorial; //チュートリアル
			}
			else
			{
				m_paymentDispNow = Gacha.KindOfPayment.Magica; //輝石
			}
		}
		else
		{
			m_paymentDispNow = Gacha.KindOfPayment.Ticket; //チケット
		}
	}

	/// <summary>
	/// Confirmation for a normal draw, run in the m_coDialog slot. With a cost it shows the balance
	/// change, e.g. before 300 and cost 50 reads 300 → 250; with cost 0 it offers a free draw
	/// instead.
	/// </summary>
	private IEnumerator CoDialog(uint gachaId, uint num, uint cost, uint before, string costName, string costUnitName)
	{
		QmaUserInstanceData userData = UserDataCache.Instance.Get();
		int numFragments = FragmentsCache.Instance.List.Count;
		string strButton = (num).ToString() + "回";
		strButton += "(gacha_id:" + gachaId.ToString() + ")";
		if (cost > 0)
		{
			strButton += costName + "を" + cost.ToString() + costUnitName + "消費して召喚しますか？";
			strButton += "\n\n所持" + costName + "";
			strButton += "\n" + before.ToString() + costUnitName + " → <color=#ff0000ff>" + (before - cost).ToString() + "</color>" + costUnitName;
		}
		else
		{
			strButton += "無料で召喚しますか？";
		}
		// Warns when the draw may overflow fragment storage. E.g. trunk size 100 with 98 held and
		// num 10: 100 < 108, so a free space of 2 is shown.
		if ((userData.FragmentsTrunkSize < numFragments + num))
		{
			int capaOther = (int)userData.FragmentsTrunkSize - numFragments;
			strButton += "\n\n<color=#ff0000ff>" + "フラグメンツの空きが" + capaOther.ToString() + "です。\n" + "入りきれないフラグメンツはプレゼントに送られます。</color>";
		}

		Dialog dialog = Dialog.Create(gameObject);
		dialog.SetTitle("確認");
		dialog.SetMessage(strButton);
		dialog.AddButtonSetYesNo(null, null);
		while (!dialog.IsSelected())
		{
			yield return new WaitForEndOfFrame();
		}

		if (dialog.GetSelectedButton() == Dialog.Button.Yes)
		{
			// ガチャ実行
			m_gachaIdExec = gachaId;
			// The id was stored just above so execCallback can read it once the request returns; a
			// failed request exits the scene.
			List<ulong> ids = new List<ulong>();
			ids.Add((ulong)0);
			GameRequest.Gacha.Exec(gachaId, ids, execCallback, null, delegate (RequestParameter _parameter)
			{
				Exit();
			});
		}

		yield return null;
	}

	private
		IEnumerator CoDialogNg(uint gachaId)
	{
		// Shows a plain OK notice and ends once it is dismissed.
		Dialog dialog = Dialog.Create(gameObject);
		dialog.SetTitle("確認");
		dialog.SetMessage("このガチャは現在引けません");
		dialog.AddButtonSetOK(null);
		while (!dialog.IsSelected())
		{
			yield return new WaitForEndOfFrame();
		}

		yield return null;
	}

	private
		IEnumerator CoDialogNgShopGem(uint gachaId)
	{
		Dialog dialog = Dialog.Create(gameObject);
		dialog.SetTitle("確認");
		dialog.SetMessage("魔法石が足りません｡\n購入しますか？");
		dialog.AddButtonSetYesNo(null, null);
		while (!dialog.IsSelected())
		{
			yield return new WaitForEndOfFrame();
		}
		// Yes opens the ShopGem sub scene, and its return runs OnSceneResultEndCallback, which can
		// queue the redraw dialog.
		if (dialog.GetSelectedButton() == Dialog.Button.Yes)
		{
			AddSubScene("ShopGem", null, OnSceneResultEndCallback);
		}
		yield return null;
	}

	/// <summary>
	/// WebView
	/// </summary>
	/// <param name="url"></param>
	/// <returns></returns>
	private IEnumerator CoDialogDetailWebView(string url)
	{
		bool bOk = false;
		// bOk is set only by the webview's close callback, and the WaitWhile polls it.
		WebviewManager.Instance.Open(url, "詳細", WebviewManager.WindowType.FullScreen, () =>
		{
			bOk = true;
		});
		yield return new WaitWhile(delegate () { return bOk == false; });
		yield return null;
	}

	/// <summary>
	/// 更新を待つ
	/// </summary>
	private IEnumerator CoWaitUpdateResult()
	{
		// Refreshes state after a draw. CoWaitResult starts it as a real coroutine, so it runs
		// alongside the result scene.
		if (kindOfPayment == Gacha.KindOfPayment.Tutorial)
		{
			// チュートリアルの場合はガチャ画面を戻る
			m_backButton.onClick.Invoke();
		}
		else
		{
			if (m_gachaRetry != null)
			{
				// A fresh GachaRetry replaces the old one before its data is reloaded.
				m_gachaRetry = new GachaRetry();
			}
			yield return m_gachaRetry.updateRetryData();

			// Only waits for each list to report finished; it does not itself ask the lists to
			// update.
			if (m_gachaList.Count > 0)
			{
				foreach (GachaList gachaList in m_gachaList)
				{
					yield return new WaitWhile(delegate ()
					{
						return gachaList.isFinishUpdateGachaList() == false;
					});
				}
			}
		}

		yield return null;
	}

	private void OnSceneResultEndCallback(UserData _userData)
	{
		GachaResult.SceneReturn sceneRet = _userData.sceneReturn as GachaResult.SceneReturn;
		// Runs when GachaResult or ShopGem closes. The tutorial leaves through the back button;
		// otherwise a pending redraw (non-zero id) replaces whatever flow holds m_coDialog with
		// the redraw dialog.
		if (kindOfPayment == Gacha.KindOfPayment.Tutorial)
		{
			// チュートリアルの場合はガチャ画面を戻る
			m_backButton.onClick.Invoke();
		}
		else
		{
			if (m_gachaRetry.GetGachaId() != 0)
			{
				m_coDialog = CoDialogRetry();
			}
		}
	}

	//プレゼント追加アニメ演出を待つ
	private IEnumerator CoWaitResult()
	{
		// Runs in the m_coDialog slot after GachaProduct ends. The refresh is started separately,
		// and GachaResult opens with the arguments built by execCallback.
		yield return ScreenInfo.WaitWipe();

		if (kindOfPayment == Gacha.KindOfPayment.Tutorial)
		{
			// チュートリアルの場合は待たない
		}
		else
		{
			StartCoroutine(CoWaitUpdateResult());
		}

		AddSubScene("GachaResult", m_sceneArgResult, OnSceneResultEndCallback);
		yield return null;
	}

	// 召喚演出を待つ
	private void OnSceneEndCallback(UserData _userData)
	{
		// Called when GachaProduct closes.
		m_coDialog = CoWaitResult();
	}

	private void execCallback(RequestParameter _parameter)
	{
		// The stored id is read and cleared first, so it is reset even when the response is an
		// error.
		uint _gachaId = m_gachaIdExec;
		m_gachaIdExec = 0;
		bool bError = QmaRequest.IsErrorResponse(_parameter);
		// On an error response only the dialog appears: no scene opens and balances are not
		// refreshed.
		if (bError == true)
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);

			dialog.AddButtonSetOK(null);
			return;
		}

		// Both argument sets are rebuilt for every draw. The product scene gets fragments and
		// extras, while the result scene also gets opened characters and the gift count.
		GachaProduct.SceneArgs _argument = new GachaProduct.SceneArgs();
		m_sceneArgResult = new GachaResult.SceneArgs();
		m_sceneArgResult.numGift = 0;

		if (kindOfPayment == Gacha.KindOfPayment.Tutorial)
		{
			// チュートリアルか?
			m_sceneArgResult.isTutorial = true;
		}

		if (_parameter.Response["result"] is System.Collections.IDictionary)
		{
			Hashtable result = new Hashtable((System.Collections.IDictionary)_parameter.Response["result"]);
			if (result.ContainsKey("reward_list"))
			{
				IList rewardList = result["reward_list"] as IList;
				for (int i = 0; i < rewardList.Count; i++)
				{
					Dictionary<string, object> rewardItemDic = rewardList[i] as Dictionary<string, object>;
					QmaRewardInstanceData rewardItem = new QmaRewardInstanceData();
					rewardItem.Parse(rewardItemDic);
					// For fragments, isPresent is the inverse of isDirect and each non-direct one
					// adds 1 to numGift, e.g. 10 fragments with 3 direct give numGift 7. The same
					// param instance goes into both lists.
					if (rewardItem.Category == ItemCategory.Fragments)
					{
						Gacha.FragmentsParam param = new Gacha.FragmentsParam();
						param.id = rewardItem.Id;
						param.serial = rewardItem.ExId;
						param.isNew = rewardItem.IsNew;
						param.isDirect = rewardItem.IsDirect;
						if (param.isDirect == false)
						{
							param.isPresent = true;
						}
						else
						{
							param.isPresent = false;
						}
						param.rarity_first = rewardItem.PerformanceBefore;
						param.rarity_after = rewardItem.PerformanceAfter;
						if (rewardItem.IsDirect == false) {
							m_sceneArgResult.numGift++;
						}

						_argument.fragmentsParamList.Add(param);
						m_sceneArgResult.fragmentsParamList.Add(param);
					}
					else if (rewardItem.Category == ItemCategory.Chara)
					{
						// Characters are recorded only for the result scene, cast to CharaId
						// through int.
						m_sceneArgResult.listOpenChara.Add((CharaId)(int)rewardItem.Id);
					}
					else
					{
						// Other rewards become ExtraParam in both lists; unlike fragments they do
						// not add to numGift.
						Gacha.ExtraParam param = new Gacha.ExtraParam();
						param.category = rewardItem.Category;
						param.id  = rewardItem.Id;
						param.num = rewardItem.Num;
						param.serial = rewardItem.ExId;
						param.isNew = rewardItem.IsNew;
						param.isDirect = rewardItem.IsDirect;
						if (param.isDirect == false)
						{
							param.isPresent = true;
						}
						else
						{
							param.isPresent = false;
						}
						_argument.ExtraParamList.Add(param);
						m_sceneArgResult.ExtraParamList.Add(param);
					}
				}
			}

			// Extra fragments from a retry block, nested as result.retry.data.add.result, map keys
			// to lists of fragment ids. Each id is parsed from its string form and looked up in
			// the master table. It is added with the master rarity before and after, serial 0 and
			// all flags false.
			if (result.ContainsKey("retry"))
			{
				Dictionary<string, object> retry = result["retry"] as Dictionary<string, object>;
				if (retry.ContainsKey("data"))
				{
					Dictionary<string, object> _data = retry["data"] as Dictionary<string, object>;
					if (_data.ContainsKey("add"))
					{
						Dictionary<string, object> _add = _data["add"] as Dictionary<string, object>;
						if (_add.ContainsKey("result"))
						{
							Dictionary<string, object> _result = _add["result"] as Dictionary<string, object>;
							foreach (KeyValuePair<string, object> keyvalue in _result)
							{
								IList reward_list = keyvalue.Value as IList;
								foreach (System.Object reward in reward_list)
								{
									Gacha.FragmentsParam param = new Gacha.FragmentsParam();

									param.id = uint.Parse(reward + string.Empty);

									FragmentsDetail data = Master.FragmentsAccessor.Find(param.id);

									param.serial = 0;
									param.isNew = false;
									param.rarity_first = data.rarity;
									param.rarity_after = data.rarity;
									param.isDirect = false;
									param.isPresent = false;

									_argument.fragmentsParamList.Add(param);
									m_sceneArgResult.fragmentsParamList.Add(param);
								}
							}
						}
					}
				}
			}
		}

		// 情報を更新してからシーン繊維
		updateUserData();
		updateVmAmounts();
		UpdateGachaListDispNow();

		// A black wipe covers the screen while GachaProduct is added; CoWaitResult later waits on
		// the wipe before the result scene opens.
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, TipsType.Other);

		// ガチャ演出シーンへ
		AddSubScene("GachaProduct", _argument, OnSceneEndCallback);
	}

	/// <summary>
	/// チュートリアル制御
	/// </summary>
	/// <returns></returns>
	private IEnumerator CoExecTutorial()
	{
		// Update starts this with StartCoroutine, so the wait on the script cuts is honored.
		// Afterwards the script instance is destroyed and the tutorial draw is queued in the slot.
		yield return m_tutorialScript.CoPlayCutAll();
		// アニメーション演出終了
		TutorialScript.DestroyInstance();
		m_tutorialScript = null;
		m_coDialog = CoDoGachaTutorial();

		yield return null;
	}

	/// <summary>
	/// 汎用的なwipeのコールバック制御
	/// </summary>
	/// <returns></returns>
	public IEnumerator CoWaitWipe()
	{
		// Waits a frame, starts the wipe-out that reveals the screen, then yields the wipe wait.
		yield return null;
		ScreenInfo.WipeOut();
		yield return ScreenInfo.WaitWipe();
		yield return null;
	}

	/// <summary>
	/// チュートリアルガチャを引く
	/// </summary>
	/// <returns></returns>
	public IEnumerator CoDoGachaTutorial()
	{
		// Sends the tutorial draw after the touch-break wait. Results go through execCallback like
		// any draw, which sets isTutorial for the result scene.
		yield return Utils.CoTouchBreakWait(1.0f);

		List<ulong> mixer_serial_id_list = new List<ulong>();
		mixer_serial_id_list.Add((ulong)0);
		GameRequest.Gacha.Exec(m_gachaIdTutorial, mixer_serial_id_list, execCallback,
			null, (RequestParameter _parameter) =>
			{
				// リクエスト自体が失敗した場合はここへ。
				Exit();
				return;
			});

		yield return null;
	}

	// リトライ確認
	private IEnumerator CoDialogRetry()
	{
		// Redraw prompt. Yes executes the retry gacha again through execCallback, so it passes
		// through GachaProduct. No fetches a nonce and then calls ReceiveRetry, whose result goes
		// straight to GachaResult. A request failure in either path exits the scene.
		Dialog retryDialog = Dialog.Create(gameObject);
		retryDialog.SetTitle("確認");
		retryDialog.SetMessage("引きなおしガチャがあります｡\n引きなおしますか？");
		retryDialog.AddButtonSetYesNo(
			delegate ()
			{
				List<ulong> mixer_serial_id_list = new List<ulong>();
				mixer_serial_id_list.Add((ulong)0);
				GameRequest.Gacha.Exec(m_gachaRetry.GetGachaId(), mixer_serial_id_list, execCallback,
					null, (RequestParameter _parameter) =>
					{
						// リクエスト自体が失敗した場合はここへ。
						Exit();
						return;
					});


			},
			delegate ()
			{
				GameRequest.Account.GetNonce(execCallbackRetryNonce, null, (RequestParameter _parameter) =>
				{
					// リクエスト自体が失敗した場合はここへ。
					Exit();
					return;
				});


			}
		);

		while (!retryDialog.IsSelected())
		{
			yield return new WaitForEndOfFrame();
		}
		yield return null;
	}

	private void execCallbackRetryNonce(RequestParameter _parameter)
	{
		// Errors show a dialog; a response without a nonce does nothing further.
		bool bError = QmaRequest.IsErrorResponse(_parameter);
		if (bError == true)
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);

			dialog.AddButtonSetOK(null);
			return;
		}

		if (_parameter.Response["result"] is System.Collections.IDictionary)
		{
			Hashtable result = new Hashtable((System.Collections.IDictionary)_parameter.Response["result"]);
			if (result.ContainsKey("nonce"))
			{
				string _nonce = result["nonce"].ToString();
				GameRequest.Gacha.ReceiveRetry(m_gachaRetry.GetGachaId(), _nonce, execCallbackRetry,
					null, (RequestParameter _parameter2) =>
					{
						// リクエスト自体が失敗した場合はここへ。
						Exit();
						return;
					});
			}
		}

	}


	/// <summary>
	/// Handles ReceiveRetry. It clears the retry data and builds result arguments from fragment
	/// rewards only, skipping other categories. It then opens GachaResult directly, without
	/// GachaProduct.
	/// </summary>
	private void execCallbackRetry(RequestParameter _parameter)
	{
		bool bError = QmaRequest.IsErrorResponse(_parameter);
		if (bError == true)
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);

			dialog.AddButtonSetOK(null);
			return;
		}

		m_gachaRetry.ClearRetryData();

		// ガチャ結果画面に渡すデータ
		m_sceneArgResult = new GachaResult.SceneArgs();

		if (kindOfPayment == Gacha.KindOfPayment.Tutorial)
		{
			// チュートリアルか?
			m_sceneArgResult.isTutorial = true;
		}

		m_sceneArgResult.numGift = 0;
		if (_parameter.Response["result"] is System.Collections.IDictionary)
		{
			Hashtable result = new Hashtable((System.Collections.IDictionary)_parameter.Response["result"]);
			if (result.ContainsKey("reward_list"))
			{
				IList rewardList = result["reward_list"] as IList;
				for (int i = 0; i < rewardList.Count; i++)
				{
					Dictionary<string, object> rewardItemDic = rewardList[i] as Dictionary<string, object>;
					QmaRewardInstanceData rewardItem = new QmaRewardInstanceData();
					rewardItem.Parse(rewardItemDic);
					if (rewardItem.Category != ItemCategory.Fragments) continue;

					Gacha.FragmentsParam param = new Gacha.FragmentsParam();
					param.id = rewardItem.Id;
					param.serial = rewardItem.ExId;
					param.isNew = rewardItem.IsNew;
					param.isDirect = rewardItem.IsDirect;
					if (param.isDirect == true)
					{
						param.isPresent = false;
					}
					else
					{
						param.isPresent = true;
					}
					param.rarity_first = rewardItem.PerformanceBefore;
					param.rarity_after = rewardItem.PerformanceAfter;
					// numGift counts non-direct fragments, as in execCallback.
					if (rewardItem.IsDirect == false) {
						m_sceneArgResult.numGift++;
					}

					m_sceneArgResult.fragmentsParamList.Add(param);
				}
			}
		}

		// 情報を更新してからシーン繊維
		updateUserData();
		updateVmAmounts();
		UpdateGachaListDispNow();

		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, TipsType.Other);
		// ガチャ結果画面に移行
		AddSubScene("GachaResult", m_sceneArgResult, OnSceneResultEndCallback);
	}

	/// <summary>
	/// Opens the stone shop; called from the counter's button, and CoDialogNgShopGem does the same
	/// on Yes.
	/// </summary>
	public void CallSceneShopGem()
	{
		AddSubScene("ShopGem", null, OnSceneResultEndCallback);
	}

	/// <summary>
	/// ガチャダイアログ.
	/// </summary>
	public void CallCoDialog(uint gachaId, uint num, uint cost, uint before, string costName, string costUnitName)
	{
		// Each Call* entry point does nothing while locked, plays the touch sound, and starts its
		// flow only if m_coDialog is empty. A tap during another flow therefore plays the sound
		// but is otherwise dropped.
		if (m_flagLock)
		{
			return;
		}

		SoundPlayer.PlaySe("SD_TOUCH");
		if (m_coDialog == null)
		{
			m_coDialog = CoDialog(gachaId, num, cost, before, costName, costUnitName);
		}
	}

	/// <summary>
	/// ガチャダイヤログ
	/// </summary>
	public void  CallCoDialogNgShopGem(uint gachaId)
	{
		if (m_flagLock)
		{
			return;
		}

		SoundPlayer.PlaySe("SD_TOUCH");
		if (m_coDialog == null)
		{
			m_coDialog = CoDialogNgShopGem(gachaId);
		}
	}

	public void CallCoDialogDetailWebView(string url)
	{
		if (m_flagLock)
		{
			return;
		}

		SoundPlayer.PlaySe("SD_TOUCH");
		if (m_coDialog == null)
		{
			m_coDialog = CoDialogDetailWebView(url);
		}
	}

	/// <summary>
	/// Lockの状態を変化させます
	/// </summary>
	public void SetFlagLock(bool flag)
	{
		// The lock is checked only by tabSetAdorbTargetByContentIdx and the Call* entry points;
		// flows already running continue.
		m_flagLock = flag;
	}
}
