/*
 * Runs a page where the user checks whether their account is linked to an AC profile, requests a
 * timed linkage code, polls for the link, or removes it. Start loads the localized texts, fetches
 * the AC data and an optional banner, then wires the buttons. A linkStatus state machine in Update
 * moves a fill gauge through a wait phase and a code countdown, and updateDisp redraws every
 * widget for the current state. Server callbacks and the dialog coroutines write m_status back.
 * Only one dialog runs at a time: m_coDialog is advanced by hand in Update rather than started as
 * a Unity coroutine.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NotNull = ObjNullChecker.NotNull;

public class ArcadeLink : MyPageSceneBase {
	// GameObject
	[SerializeField, NotNull]
	[Header("GameObject")]
	TextMeshProUGUI m_textMain;
	[SerializeField, NotNull]
	TextMeshProUGUI m_textItemName;
	[SerializeField, NotNull]
	TextMeshProUGUI m_textSub;
	[SerializeField, NotNull]
	TextMeshProUGUI m_textButton;
	[SerializeField, NotNull]
	TextMeshProUGUI m_textButtonGlay;
	[SerializeField, NotNull]
	TextMeshProUGUI m_textButtonUnregist;
	[SerializeField, NotNull]
	TextMeshProUGUI m_textInfoCheck;
	[SerializeField, NotNull]
	Button m_ButtonGauge;
	[SerializeField, NotNull]
	Button m_ButtonUnregist;
	[SerializeField, NotNull]
	Button m_ButtonCheck;
	[SerializeField, NotNull]
	Button m_ButtonBanner;
	[SerializeField, NotNull]
	Image m_imgGauge;
	[SerializeField, NotNull]
	Image m_imgGray;
	[SerializeField, NotNull]
	Image m_imgBanner;

	/// <summary>
	/// The dialog coroutine currently being stepped by Update. Button listeners only assign a new
	/// one while this is null, so dialogs cannot overlap. Update clears it once MoveNext returns
	/// false.
	/// </summary>
	private IEnumerator m_coDialog;
	/// <summary>
	/// Gauge increment per Update call while waiting for a code. The gauge restarts at 0 and must
	/// pass 1.0, which takes about 50 to 51 frames.
	/// </summary>
	private static float addGauge = 0.02f;
	/// <summary>
	/// Placeholder linkage code meaning "no code received yet". When the gauge fills, Update
	/// compares m_linkageCode against this exact string.
	/// </summary>
	private static string nocode = "???? ???? ????";
	/// <summary>
	/// Lifetime of a displayed linkage code in seconds. Both the countdown text and the gauge fill
	/// in Update are derived from it.
	/// </summary>
	private static int timeActiveCode = 120;
	/// <summary>
	/// Seconds the check button stays disabled after reUpdate sends a request.
	/// </summary>
	private static int timeReupdate = 5;

	/// <summary>
	/// Page states read by Update and updateDisp. NoLinkCodeWait is the gauge-filling wait for a
	/// code, and NoLinkCodeDisp is the countdown while a code is shown. UnRegist is transient:
	/// updateDisp turns it into NoLinkNoCode straight away.
	/// </summary>
	private enum linkStatus {
		NoCheck,
		NoLinkNoCode,
		NoLinkCodeWait,
		NoLinkCodeDisp,
		UnRegist,
		Link
	}

	/// <summary>
	/// One display string. label_l is the key used by getStr and the master string table. label_s
	/// is the lowercase key looked up in the AC data response. str holds the resolved text.
	/// </summary>
	public class stringInfo {
		public string str = string.Empty;
		public string label_s = string.Empty;
		public string label_l = string.Empty;
	}

	/// <summary>
	/// Start fills every str from the master table. updateAcData then overwrites any entry whose
	/// label_s key appears in the server response, so server text takes precedence.
	/// </summary>
	private List<stringInfo> m_listStr = new List<stringInfo> () {
		new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SENTENCE1",
			label_s = "arcade_link_sentence1",

		},  new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SENTENCE2",
			label_s = "arcade_link_sentence2",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SENTENCE3",
			label_s = "arcade_link_sentence3",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SENTENCE4",
			label_s = "arcade_link_sentence4",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SENTENCE5",
			label_s = "arcade_link_sentence5",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SENTENCE6",
			label_s = "arcade_link_sentence6",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SENTENCE7",
			label_s = "arcade_link_sentence7",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SENTENCE8",
			label_s = "arcade_link_sentence8",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_TITLE1",
			label_s = "arcade_link_title1",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_TITLE2",
			label_s = "arcade_link_title2",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_NO_LINK",
			label_s = "arcade_link_no_link",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_LINK_LINK",
			label_s = "arcade_link_link_link",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_ID",
			label_s = "arcade_link_id",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_REGIST",
			label_s = "arcade_link_regist",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_UNREGIST",
			label_s = "arcade_link_unregist",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_PLAYER_NAME",
			label_s = "arcade_link_player_name",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_SCHOOL_CODE",
			label_s = "arcade_link_school_code",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_CODE",
			label_s = "arcade_link_code",

		},new stringInfo() {
			str = string.Empty,
			label_l = "ARCADE_LINK_NO_LINK_RETRY",
			label_s = "arcade_link_no_link_retry",

		}
	};

	/// <summary>
	/// Returns the cached text for a label_l key. A key not in m_listStr goes straight to the
	/// master string table, so such labels never take server overrides.
	/// </summary>
	private string getStr(string label) {
		foreach (var item in m_listStr) {
			if(item.label_l == label) {
				return item.str;
			}
		}
		return Master.StringAccessor.Get(label);
	}

	private linkStatus m_status;
	private float m_rateGauge;
	/// <summary>
	/// True while the wait gauge is advancing in NoLinkCodeWait. GenerateLinkageCode also uses it
	/// so a second press cannot start another request.
	/// </summary>
	private bool m_flagGauge = false;
	private bool m_isAcLinked;
	private string m_acName;
	private string m_acStudentNumber;
	private string m_linkageCode;

	/// <summary>
	/// Server-time moment when the displayed linkage code expires. It is set when the wait gauge
	/// completes with a real code.
	/// </summary>
	private DateTime m_endTime = new DateTime (0);

	/// <summary>
	/// Blocks reUpdate while a check request is pending or the cooldown is running.
	/// </summary>
	private bool m_flagCheck = false;
	/// <summary>
	/// MaxValue means no cooldown is active.
	/// </summary>
	private DateTime m_reUpdateTime = DateTime.MaxValue;
	public List<QmaRewardInstanceData> m_rewardList = new List<QmaRewardInstanceData>();
	/// <summary>
	/// Set when a shown code expired without a link, so NoLinkNoCode shows the retry text. It is
	/// cleared after an unregister response.
	/// </summary>
	private bool m_isRetryCode;

	private string m_bannerImagePathName;
	private string m_bannerUrl;

	// ------------------------------------------------------

	protected override IEnumerator Start() {
		// Strings must be resolved before the first updateAcData overrides and before any getStr
		// call.
		foreach (var item in m_listStr) {
			item.str = Master.StringAccessor.Get(item.label_l);
		}

		bool flagEnableBanner = false;

		// The gauge button stays disabled until the AC data decides the state. NoLinkNoCode then
		// re-enables it.
		m_status = linkStatus.NoCheck;
		m_ButtonGauge.interactable = false;
		updateDisp();
		yield return updateAcData();

		// The banner is fetched only when the response supplied both a non-empty image path and a
		// web URL. If the download yields no sprite, the banner button is hidden below.
		if (m_bannerImagePathName != null && m_bannerUrl != null) {
			string urlImg = ResponseCacheBase<ServerURLCache>.Instance.Get().ImgPath;
			QmaNetDownloadRawImage image = QmaNetDownloadRawImage.CreatePath(urlImg, m_bannerImagePathName);
			yield return image.IsFinish();
			Sprite sp = image.GetSprite();
			if (sp != null) {
				flagEnableBanner = true;
				m_imgBanner.sprite = image.GetSprite();
			}
		}

		// The second updateDisp runs after the banner fields are known, so the banner visibility
		// reflects the response.
		m_rateGauge = 0.0f;
		m_flagGauge = false;
		m_imgGauge.fillAmount = m_rateGauge;
		updateDisp();

		// Buttonの設定
		m_ButtonGauge.onClick.AddListener (() => {
			// The listener only queues the confirmation coroutine. Update advances it, and it
			// calls GenerateLinkageCode only on Yes.
			if (m_coDialog == null) {
				m_coDialog = CoDialogCode ();
			}
		});

		m_ButtonUnregist.onClick.AddListener (() => {
			if (m_coDialog == null) {
				m_coDialog = CoDialogUnregist ();
			}
		});

		m_ButtonCheck.onClick.AddListener (() => {
			reUpdate();
		});

		// The banner click handler is registered only when the sprite actually loaded.
		if (flagEnableBanner) {
			m_ButtonBanner.onClick.AddListener (() => {
				if (m_coDialog == null) {
					string urlEncoded = Utils.CombineUri(m_bannerUrl).ToString();
					m_coDialog = CoDialogWebView(urlEncoded);
				}
			});
		} else {
			m_ButtonBanner.gameObject.SetActive(false);
		}

		// The base page start and the wipe-out run only after all data loading and button setup.
		yield return base.Start();

		ScreenInfo.WipeOut();
		yield return ScreenInfo.WaitWipe();

		yield return null;
	}

	/// <summary>
	/// Advances the gauge or countdown for the current state, then steps the active dialog
	/// coroutine once per frame.
	/// </summary>
	protected override void Update() {

		switch (m_status) {
		case linkStatus.NoCheck:
		break;

		case linkStatus.NoLinkNoCode:
		break;

		case linkStatus.NoLinkCodeWait:
			// The gauge fills independently of the network. Whatever m_linkageCode holds when it
			// passes 1.0 decides the outcome: the placeholder sends the page back to NoLinkNoCode.
			if (m_flagGauge) {
				m_rateGauge += addGauge;
				if (m_rateGauge > 1.0f) {
					m_flagGauge = false;
					m_rateGauge = 0.0f;
					if(m_linkageCode == nocode) {
						m_status = linkStatus.NoLinkNoCode;
					} else {
						// A real code arrived, so its 120-second window starts from server time
						// now.
						m_ButtonGauge.interactable = false;
						DateTime dt = ServerTime.GetDateTime;
						m_endTime = dt.AddSeconds(timeActiveCode);
						m_status = linkStatus.NoLinkCodeDisp;
					} 
					updateDisp();
				}
				m_imgGauge.fillAmount = m_rateGauge;
			}
		break;

		case linkStatus.NoLinkCodeDisp:
			// Remaining lifetime of the displayed code, measured against server time.
			TimeSpan nowSpan = m_endTime - ServerTime.GetDateTime;
			long leftSec = 0;
			if (nowSpan.Ticks > 0) {
				// Hours are ignored, which is sufficient for a 120-second window. For example, 1
				// minute 5 seconds gives 65.
				leftSec = nowSpan.Minutes * 60 + nowSpan.Seconds;
				m_textButtonGlay.text = "あと" + leftSec.ToString() + "秒";
				// The fill is the elapsed fraction of the window. With 60 s left, 600,000,000
				// ticks / 120 / 10^7 = 0.5 remaining, so the fill is 0.5. Ticks / timeActiveCode
				// is long division done before the float divide.
				m_imgGauge.fillAmount = 1.0f - (nowSpan.Ticks / timeActiveCode / 10000000.0f);
			} else {
				// On expiry the page drops to NoCheck and clears the check lock. It then runs one
				// final status check, whose callback moves NoCheck to NoLinkNoCode if still
				// unlinked.
				m_status = linkStatus.NoCheck;
				m_ButtonGauge.interactable = true;
				m_isRetryCode = true;
				updateDisp();
				m_imgGauge.fillAmount = 0.0f;
				m_flagCheck = false;
				reUpdate();

			}
			// The check-button cooldown is only counted down in this state.
			if(m_reUpdateTime != DateTime.MaxValue) {
				nowSpan = m_reUpdateTime - ServerTime.GetDateTime;
				if(nowSpan.Ticks < 0) {
					m_reUpdateTime = DateTime.MaxValue;
					m_ButtonCheck.interactable = true;
					m_flagCheck = false;
				}
			}
			break;

		case linkStatus.Link:
		break;

		case linkStatus.UnRegist:
		break;
		}
		
		// Dialogs are stepped manually here, so a dialog only progresses while this page's Update
		// runs.
		if(m_coDialog != null) {
			if (!m_coDialog.MoveNext()) {
				m_coDialog = null;
			}
		}
		base.Update();
	}

	public override void Exit() {
		base.Exit();
	}

	/// <summary>
	/// Sets texts, button visibility and interactability for m_status. The banner image is only
	/// touched when both banner fields are present. Callers change m_status first, then call this.
	/// </summary>
	private void updateDisp() {
		switch (m_status) {
		case linkStatus.NoCheck:
			m_textMain.text = string.Empty;
			m_textItemName.text = string.Empty;
			m_textSub.text = string.Empty;
			m_textButton.text = string.Empty;
			m_ButtonUnregist.gameObject.SetActive(false);
			if (m_bannerImagePathName != null && m_bannerUrl != null) {
				m_imgBanner.gameObject.SetActive(true);
			}
			m_ButtonCheck.gameObject.SetActive (true);
			m_ButtonCheck.interactable = false;
			m_textInfoCheck.gameObject.SetActive (false);
			m_imgGray.gameObject.SetActive(false);
			break;

		case linkStatus.NoLinkNoCode:
			m_ButtonGauge.interactable = true;
			m_textMain.text = getStr ("ARCADE_LINK_SENTENCE1");
			m_textSub.text = string.Empty;
			if(m_isRetryCode) {
				m_textItemName.text = "\n" + getStr ("ARCADE_LINK_NO_LINK_RETRY");
			} else {
				m_textItemName.text = "\n" + getStr ("ARCADE_LINK_NO_LINK");
			}
			m_textButton.text = getStr ("ARCADE_LINK_REGIST");
			m_ButtonUnregist.gameObject.SetActive(false);
			if (m_bannerImagePathName != null && m_bannerUrl != null) {
				m_imgBanner.gameObject.SetActive(true);
			}
			m_ButtonCheck.gameObject.SetActive (true);
			m_ButtonCheck.interactable = false;
			m_textInfoCheck.gameObject.SetActive (false);
			m_imgGray.gameObject.SetActive(false);
			break;

		case linkStatus.NoLinkCodeWait:
			m_textSub.text = string.Empty;
			m_textMain.text = string.Empty;
			m_ButtonGauge.interactable = false;
			m_textItemName.text = "\n" + getStr ("ARCADE_LINK_NO_LINK");
			m_ButtonUnregist.gameObject.SetActive(false);
			if (m_bannerImagePathName != null && m_bannerUrl != null) {
				m_imgBanner.gameObject.SetActive(true);
			}
			m_ButtonCheck.gameObject.SetActive (true);
			m_ButtonCheck.interactable = true;
			m_textInfoCheck.gameObject.SetActive (true);
			m_imgGray.gameObject.SetActive(false);
			break;

		case linkStatus.NoLinkCodeDisp:
			m_textMain.text = getStr ("ARCADE_LINK_SENTENCE2");
			m_textSub.text = getStr ("ARCADE_LINK_ID");
			m_ButtonGauge.interactable = false;
			m_textItemName.text = m_linkageCode + "\n" + getStr ("ARCADE_LINK_NO_LINK");
			m_ButtonUnregist.gameObject.SetActive(false);
			if (m_bannerImagePathName != null && m_bannerUrl != null) {
				m_imgBanner.gameObject.SetActive(true);
			}
			m_ButtonCheck.gameObject.SetActive (true);
			m_ButtonCheck.interactable = true;
			m_textInfoCheck.gameObject.SetActive (true);
			m_imgGray.gameObject.SetActive(true);
			break;

		case linkStatus.Link:
			m_textMain.text = getStr ("ARCADE_LINK_SENTENCE3");
			m_textSub.text = getStr ("ARCADE_LINK_LINK");
			m_ButtonGauge.interactable = false;
			m_textItemName.text = getStr ("ARCADE_LINK_PLAYER_NAME") + ":" + m_acName;
			m_textItemName.text += "\n" + getStr ("ARCADE_LINK_SCHOOL_CODE") + ":" + m_acStudentNumber; 
			m_ButtonUnregist.gameObject.SetActive(true);
			m_ButtonCheck.gameObject.SetActive (false);
			if (m_bannerImagePathName != null && m_bannerUrl != null) {
				m_imgBanner.gameObject.SetActive(false);
			}
			m_textInfoCheck.gameObject.SetActive (false);
			m_imgGray.gameObject.SetActive(false);
			break;

		// Shows the unlinked layout, queues the "unlinked" confirmation, and moves directly to
		// NoLinkNoCode. This overwrites m_coDialog whatever it held.
		case linkStatus.UnRegist:
			m_ButtonGauge.interactable = true;
			m_textMain.text = getStr ("ARCADE_LINK_SENTENCE1");
			m_textSub.text = string.Empty;
			m_textItemName.text = "\n" + getStr ("ARCADE_LINK_NO_LINK");
			m_textButton.text = getStr ("ARCADE_LINK_REGIST");
			m_ButtonUnregist.gameObject.SetActive(false);
			if (m_bannerImagePathName != null && m_bannerUrl != null) {
				m_imgBanner.gameObject.SetActive(true);
			}
			m_ButtonCheck.gameObject.SetActive (true);
			m_ButtonCheck.interactable = false;
			m_textInfoCheck.gameObject.SetActive (false);
			m_imgGray.gameObject.SetActive(false);
			m_coDialog = CoDialogUnregistOk();
			m_status = linkStatus.NoLinkNoCode;
			break;
		}
	}

	/// <summary>
	/// Fetches the AC data once at start-up. On an error it shows the error dialog and returns
	/// without changing m_status, so the page stays in NoCheck.
	/// </summary>
	private IEnumerator updateAcData() {
		var responseCallBack = new ResponseCallback();
		GameRequest.Ac.GetACData(responseCallBack.Callback, null, responseCallBack.CloseCallback);
		yield return responseCallBack.CoWaitForFinish();

		if (responseCallBack.isError) {
			yield return responseCallBack.CoErrorDialog();
			yield break;
		}

		var responseResult = responseCallBack.responseResult;
		// The trailing true argument is passed on every scalar lookup. reward_list is looked up
		// without it and cast to IList.
		var linked = Utils.FindDictionaryValueNested(responseResult, "linked", true);
		var name = Utils.FindDictionaryValueNested(responseResult, "name", true);
		var student_no = Utils.FindDictionaryValueNested(responseResult, "student_no", true);
		var rewardList = Utils.FindDictionaryValueNested(responseResult, "reward_list") as IList;
		var webview = Utils.FindDictionaryValueNested(responseResult, "webview", true);
		var banner = Utils.FindDictionaryValueNested(responseResult, "banner", true);

		m_rewardList.Clear();
		if(rewardList != null) {
			for(int i = 0;i < rewardList.Count;i++) {
				QmaRewardInstanceData data = new QmaRewardInstanceData();
				data.Parse(rewardList[i]);
				m_rewardList.Add(data);
			}
		}

		// A missing "linked" value is treated as not linked.
		m_isAcLinked = linked == null ? false : System.Convert.ToBoolean(linked);

		// Any localized string the response carries under a label_s key replaces the master text.
		foreach (var item in m_listStr) {
			var retObj = Utils.FindDictionaryValueNested(responseResult, item.label_s, true);
			if (retObj != null) {
				item.str = System.Convert.ToString(retObj);
			}
		}
		m_textButtonUnregist.text = getStr ("ARCADE_LINK_UNREGIST");

		// Empty strings are normalized to null, so the null checks elsewhere are the only banner
		// test needed.
		m_bannerImagePathName = banner == null ? null : System.Convert.ToString(banner);
		if(string.IsNullOrEmpty(m_bannerImagePathName)) {
			m_bannerImagePathName = null;
		}
		m_bannerUrl = (webview == null ? null : System.Convert.ToString(webview));
		if(string.IsNullOrEmpty(m_bannerUrl)) {
			m_bannerUrl = null;
		}

		if (m_isAcLinked) {
			m_acName = name == null ? null : System.Convert.ToString(name);
			m_acStudentNumber = student_no == null ? null : System.Convert.ToString(student_no);
			m_status = linkStatus.Link;
			updateDisp();
		} else {
			m_status = linkStatus.NoLinkNoCode;
			updateDisp();
		}
		yield return null;
	}

	/// <summary>
	/// Response handler for code generation. It only stores m_linkageCode. The state change happens
	/// later in Update when the gauge completes. On an error response, confirming the error dialog
	/// exits the page.
	/// </summary>
	private void ExecCallbackCode(RequestParameter _parameter) {
		if (QmaRequest.IsErrorResponse(_parameter)) {
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			dialog.AddButtonSetOK(() => {
				Exit();
			});
			return;
		}

		var responseResult = _parameter.Response["result"] as IDictionary;
		var linkage_code = Utils.FindDictionaryValueNested(responseResult, "linkage_code", true);
		// A missing linkage_code is treated as 0, which means no code.
		ulong linkage_code_data = (ulong)(linkage_code != null ? System.Convert.ToUInt64(linkage_code) : 0);

		if(linkage_code_data == 0) {
			m_linkageCode = nocode;
			return;
		}

		// Splits the number into three four-digit groups passed to the localized format. For
		// example, 123456789012 gives 1234, 5678 and 9012. Values of 10^12 or more leave a first
		// group above four digits.
		m_linkageCode = string.Format(getStr ("ARCADE_LINK_CODE"), (linkage_code_data / 10000 / 10000), (linkage_code_data / 10000 % 10000), (linkage_code_data % 10000));
	}

	/// <summary>
	/// Starts the wait phase and sends the request at the same time. The placeholder code is set
	/// first so a slow or empty response ends in NoLinkNoCode when the gauge fills.
	/// </summary>
	private void GenerateLinkageCode() {
		if (!m_flagGauge) {
			SoundPlayer.PlaySe ("SD_QUIZ_GENRE_SELECT");
			m_flagGauge = true;
			m_ButtonGauge.interactable = false;
			m_linkageCode = nocode;
			m_status = linkStatus.NoLinkCodeWait;
			updateDisp();
			// The last callback exits the page.
			GameRequest.Ac.GenerateLinkageCode(ExecCallbackCode, null, _parameter => {
				Exit ();
			});
		}
	}

	/// <summary>
	/// Asks for confirmation before requesting a linkage code. It polls the dialog once per frame.
	/// </summary>
	private IEnumerator CoDialogCode() {
		var dialog = Dialog.Create(gameObject);
		dialog.SetTitle(getStr ("ARCADE_LINK_TITLE1"));
		dialog.SetMessage (getStr ("ARCADE_LINK_SENTENCE4"));
		dialog.AddButtonSetYesNo();

		while (!(dialog.IsSelected())) {
			yield return new WaitForEndOfFrame();
		}

		if (dialog.GetSelectedButton() == Dialog.Button.Yes) {
			GenerateLinkageCode ();
		}

		yield return null;
	}

	/// <summary>
	/// Sends the unregister request. ExecCallbackUnregist handles the result, and the last callback
	/// exits the page.
	/// </summary>
	private void Unregist() {
		SoundPlayer.PlaySe ("SD_QUIZ_GENRE_SELECT");
		GameRequest.Ac.UnregistLinkage(ExecCallbackUnregist, null, _parameter => {
			Exit ();
		});
	}

	/// <summary>
	/// Confirmation dialog for removing the link. Only a Yes answer sends the request.
	/// </summary>
	private IEnumerator CoDialogUnregist() {
		var dialog = Dialog.Create(gameObject);
		dialog.SetTitle(getStr ("ARCADE_LINK_TITLE2"));
		dialog.SetMessage (getStr ("ARCADE_LINK_SENTENCE5"));
		dialog.AddButtonSetYesNo();
		dialog.SetUseTextComponent(Dialog.TextComponent.TMP);

		while (!(dialog.IsSelected())) {
			yield return new WaitForEndOfFrame();
		}

		if (dialog.GetSelectedButton() == Dialog.Button.Yes) {
			Unregist();
		}
		yield return null;
	}

	/// <summary>
	/// Informs the user that the link was removed and returns the state to NoLinkNoCode once they
	/// confirm.
	/// </summary>
	private IEnumerator CoDialogUnregistOk() {
		var dialog = Dialog.Create(gameObject);
		dialog.SetMessage(getStr ("ARCADE_LINK_SENTENCE6"));
		dialog.AddButtonSetOK();

		while (!(dialog.IsSelected())) {
			yield return new WaitForEndOfFrame();
		}
		m_status = linkStatus.NoLinkNoCode;
		yield return null;
	}

	/// <summary>
	/// Success dialog shown when a check finds the account linked. If rewards were returned, a
	/// thumbnail is added for each one and their names are appended, joined with "、", through the
	/// SENTENCE8 format.
	/// </summary>
	private IEnumerator CoDialogRegistOk() {
		var dialog = Dialog.Create(gameObject);
		var sentence = getStr ("ARCADE_LINK_SENTENCE7"); 
		if (m_rewardList.Count > 0) {
			string rewardNameAll = string.Empty;
			int i = 0;
			foreach (QmaRewardInstanceData data in m_rewardList) {
				Thumbnail.ThumbnailBase rewardThumbnail = Thumbnail.Factory.CreateRewardThumbnail(dialog.transform, data);
				dialog.AddUserContentsForThumbnail(rewardThumbnail);
				if (i > 0) {
					rewardNameAll += "、";
				}
				rewardNameAll = rewardNameAll + rewardThumbnail.thumbnailName;
				i++;
			}
			sentence += string.Format (getStr ("ARCADE_LINK_SENTENCE8"), rewardNameAll);
		}

		dialog.SetMessage(sentence);
		dialog.AddButtonSetOK();

		while (!(dialog.IsSelected())) {
			yield return new WaitForEndOfFrame();
		}
		// The status is set to NoLinkNoCode after confirmation, even though the caller had set
		// Link.
		m_status = linkStatus.NoLinkNoCode;
		yield return null;
	}

	/// <summary>
	/// Opens the banner URL in a dialog web view and blocks this dialog slot until the close
	/// callback fires.
	/// </summary>
	private IEnumerator CoDialogWebView(string url) {
		bool bOk = false;
		SingletonBehaviour<WebviewManager>.Instance.Open(url, " ", WebviewManager.WindowType.Dialog, () => {
			bOk = true;
		});
		yield return new WaitWhile (() => {
			return !bOk;
		});

		yield return null;
	}

	/// <summary>
	/// Status 0, or a missing status, means the unlink succeeded and goes to UnRegist. Any other
	/// value returns to NoLinkNoCode.
	/// </summary>
	private void ExecCallbackUnregist(RequestParameter _parameter) {
		if (QmaRequest.IsErrorResponse(_parameter)) {
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			dialog.AddButtonSetOK(() => {
				Exit();
			});
			return;
		}

		var responseResult = _parameter.Response["result"] as IDictionary;
		var status = Utils.FindDictionaryValueNested(responseResult, "status", true);
		int status_data = (status != null ? System.Convert.ToInt32(status) : 0);
		if (status_data == 0) {
			m_status = linkStatus.UnRegist;
		} else {
			m_status = linkStatus.NoLinkNoCode;
		}
		updateDisp ();
		m_isRetryCode = false;
	}

	/// <summary>
	/// Handles the response of a manual or expiry-triggered link check. Finding a link switches to
	/// Link and shows the reward dialog.
	/// </summary>
	private void ExecCallbackReUpdate(RequestParameter _parameter) {
		if (QmaRequest.IsErrorResponse(_parameter)) {
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			dialog.AddButtonSetOK(() => {
				Exit();
			});
			return;
		}

		var responseResult = _parameter.Response["result"] as IDictionary;
		var linked = Utils.FindDictionaryValueNested(responseResult, "linked", true);
		var name = Utils.FindDictionaryValueNested(responseResult, "name", true);
		var student_no = Utils.FindDictionaryValueNested(responseResult, "student_no", true);
		var rewardList = Utils.FindDictionaryValueNested(responseResult, "reward_list") as IList;

		m_isAcLinked = linked == null ? false : System.Convert.ToBoolean(linked);

		m_rewardList.Clear();
		if (rewardList != null) {
			for (int i = 0; i < rewardList.Count; i++) {
				QmaRewardInstanceData data = new QmaRewardInstanceData();
				data.Parse(rewardList[i]);
				m_rewardList.Add(data);
			}
		}

		if (m_isAcLinked) {
			m_acName = name == null ? null : System.Convert.ToString(name);
			m_acStudentNumber = student_no == null ? null : System.Convert.ToString(student_no);
			m_status = linkStatus.Link;
			m_imgGauge.fillAmount = 0.0f;
			m_coDialog = CoDialogRegistOk();
			updateDisp();
		} else {
			// When not linked, the state only changes if the page came from NoCheck (code expiry).
			// During a live countdown it stays as is, and a red notification reports that no link
			// was found.
			if(m_status == linkStatus.NoCheck) {
				m_status = linkStatus.NoLinkNoCode;
				updateDisp();
			}
			SingletonBehaviour<GameNotification>.Instance.Request("<color=#ff0000>" + getStr("ARCADE_LINK_NO_LINK") + "</color>", false, false);
		}
	}
	/// <summary>
	/// Sends one link check and starts a 5-second cooldown. m_flagCheck drops repeat calls until
	/// Update clears it in NoLinkCodeDisp, or until code expiry resets it.
	/// </summary>
	private void reUpdate() {
		if (!m_flagCheck) {
			DateTime dt = ServerTime.GetDateTime;
			m_reUpdateTime = dt.AddSeconds(timeReupdate);
			m_ButtonCheck.interactable = false;
			m_flagCheck = true;
			SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
			GameRequest.Ac.GetACData(ExecCallbackReUpdate, null, _parameter => {
				Exit();
			});
		}
	}
}
