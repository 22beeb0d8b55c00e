/*
 * Runs the settings screen: it loads the saved sound, push, graphics and frame-rate values into
 * local fields in Awake, and lets sliders, toggles and dialogs edit those copies. It only writes
 * them back to the settings file in Save, which runs on Exit or before a reboot. The static
 * IsitChange flag marks unsaved edits. m_bStoneDisp blocks some buttons while the stone dialog is
 * open. Slider edits to sound-effect and voice volume start frame countdowns in Update, which play
 * a preview sound once the slider settles.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Configurations : MyPageSceneBase {

	QmaSettingFile Settings;

	int VolBgm, VolSfx, VolVoice;

	ResoUtil.ResoSetting graphicOption;
	FpsUtil.FpsSetting fpsOption;

	bool SoundOnOff = true;

	int ImageQuality;

	[SerializeField]
	private UnityEngine.UI.Toggle pushToggle;

	[SerializeField, ObjNullChecker.NotNull]
	Transform DialogWindowStone;

	[SerializeField, ObjNullChecker.NotNull]
	Transform DialogWindowPasswd;

	[SerializeField, ObjNullChecker.NotNull]
	Transform DialogWindowInvitation;

	[SerializeField, ObjNullChecker.NotNull]
	Transform DialogWindowLicense;

	bool m_bStoneDisp = true;

	bool bQuit = false;

	bool ButtonEnable = true;

	/// <summary>
	/// Dirty flag checked by Save. Because it is static, it is also reset at the start and end of
	/// Awake so each visit starts clean.
	/// </summary>
	static bool IsitChange = false;

	[SerializeField]
	DropDown dropDownImageQuality;

	[SerializeField]
	private GameObject gpgsObject;

	[SerializeField]
	private UnityEngine.UI.Button gpgsButton;

	[SerializeField]
	private TMPro.TextMeshProUGUI gpgsButtonLabel;

	[SerializeField, ObjNullChecker.NotNull]
	UnityEngine.UI.Button voiceDownloadButton;

	[SerializeField, ObjNullChecker.NotNull]
	GameObject adAttentionNode;

	/// <summary>
	/// Base delay in Update frames that deleaytime adds to every preview countdown.
	/// </summary>
	readonly uint DELEAYTIME = 18;

	/// <summary>
	/// Becomes true only at the end of Start, once the opening wipe has finished. Awake sets it
	/// back to false.
	/// </summary>
	public static bool IsItEnable = false;

	/// <summary>
	/// Frames left before the sound-effect preview plays. Zero means no preview is pending.
	/// </summary>
	uint m_DelaySeCallDelay;

	/// <summary>
	/// Sound-effect volume at the last preview. It is compared with the new slider value to size
	/// the next countdown.
	/// </summary>
	int m_SeCurrentVol;

	int m_SeTargetVol;

	/// <summary>
	/// Frames left before the voice preview plays. It works like the sound-effect countdown.
	/// </summary>
	uint m_DelayVoiceCall;

	int m_VoiceCurrentVol;

	int m_VoiceTargetVol;


	string SceneSubNameStone = "Configurations::Stone";

	/// <summary>
	/// Keeps callButtonSe silent until Start completes, so toggles set during setup make no click
	/// sound.
	/// </summary>
	bool m_bEnableButtonSe = false;

	public new void Awake()
	{
		m_bEnableButtonSe = false;
		base.Awake ();

		// The fade coroutine is handed to the base class to run before the scene exits.
		CoPreExitUserProcess = CoFadeOut();
		IsitChange = false;

		Settings = QmaSettingFile.GetInstance();

		DialogWindowStone.gameObject.SetActive(false);
		DialogWindowPasswd.gameObject.SetActive(false);
		DialogWindowInvitation.gameObject.SetActive(false);
		DialogWindowLicense.gameObject.SetActive(false);

		//取り出し
		SoundOnOff = Settings.sound_on;
		VolBgm = Settings.sound_bgm_volume;
		VolSfx = Settings.sound_se_volume;
		VolVoice = Settings.sound_voice_volume;
		graphicOption = Settings.graphicQualityOption;
		fpsOption = Settings.fpsOption;
		// The drop-down index, the resolution setting and the fps setting share one integer, so
		// index 1 maps to value 1 of both enums.
		ImageQuality = (int)graphicOption;

		IsItEnable = false;

		GameObject.Find("Slider (BGM)").GetComponent<UnityEngine.UI.Slider>().value = VolBgm;
		GameObject.Find("Slider (SFX)").GetComponent<UnityEngine.UI.Slider>().value = VolSfx;
		GameObject.Find("Slider (VOICE)").GetComponent<UnityEngine.UI.Slider>().value = VolVoice;

		m_DelayVoiceCall = 0;
		m_DelaySeCallDelay = 0;
		m_SeTargetVol = m_SeCurrentVol = VolSfx;
		m_VoiceTargetVol = m_VoiceCurrentVol = VolVoice;

		dropDownImageQuality.StartLabelIndex = ImageQuality;
		dropDownImageQuality.CloseCallBack = ValueChangeImageQuality;

		if (SoundOnOff == false)
		{
			Transform tObjectControl = transform.Find("Canvas/Scroll View/Viewport/Content/SOUND/btn_toggle/Toggle");
			if (tObjectControl != null)
			{
				GameObject objToggle = tObjectControl.gameObject;
				UnityEngine.UI.Toggle toggle_sound = objToggle.GetComponent<UnityEngine.UI.Toggle>();

				SoundOnOff = true;
				toggle_sound.isOn = false;
			}
		}
		else
		{
			// Saved volumes reach the player only when sound is on. When muted, the sliders still
			// show the saved levels.
			SoundPlayer.SetAudioVolume(VolBgm, VolSfx, VolVoice);
		}

		updateSoundGroupDisp();

		this.pushToggle.isOn = Settings.push_on;

		if (this.pushToggle.isOn == false)
		{
			GameObject toggleObjPush = GameObject.Find("Content/PUSH/btn_toggle/Toggle").gameObject;
			UnityEngine.UI.Toggle togPush = toggleObjPush.GetComponent<UnityEngine.UI.Toggle>();
		}

		var needDownloadSize = AbSetup.NeedDownloadSizeDeferredDL();
		// When nothing is left to download, the voice download button is locked and shows the
		// no-download message instead.
		if (needDownloadSize == 0)
		{
			Utils.SetLockedButton(voiceDownloadButton, Master.StringAccessor.Get("CONFIG_NO_DOWNLOAD_REQUIED_MESSAGE"));
		}

		// Cleared again after every control has been given its starting value, so only edits made
		// after setup count as changes.
		IsitChange = false;
	}

	protected override IEnumerator Start()
	{
		// The ad notice is shown only on Android; other platforms hide it before the base start
		// runs.
		if (adAttentionNode && Application.platform != RuntimePlatform.Android) // 広告表記
		{
			adAttentionNode.active = false;
		}

		yield return base.Start();

		SoundPlayer.LoadMetisVoice();

		Transform trans = DialogWindowStone.transform.Find("GameObject/ishi_yuusyou");
		Transform gemButton = trans.Find("gem/button/Button");
		UnityEngine.UI.Button gemBtn = gemButton.GetComponent<UnityEngine.UI.Button>();
		// Wires the shop button inside the stone dialog in code rather than in the scene.
		gemBtn.onClick.AddListener(() => { buttonClickShop(); });

		m_bStoneDisp = false;

		ShowGpgsBtn();

		// Input-related flags stay off until the screen has finished wiping in.
		yield return ScreenInfo.WaitWipe();
		ScreenInfo.WipeOut();

		IsItEnable = true;
		m_bEnableButtonSe = true;
	}

	protected override void Update()
	{
		base.Update();
		// Each countdown drops by one per frame. At zero it plays the preview at the new volume
		// and records that volume as current.
		if(m_DelaySeCallDelay > 0)
		{
			--m_DelaySeCallDelay;
			if(0 == m_DelaySeCallDelay)
			{
				SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
				m_SeCurrentVol = m_SeTargetVol;
			}
		}
		if(m_DelayVoiceCall > 0)
		{
			--m_DelayVoiceCall;
			if(0 == m_DelayVoiceCall)
			{
				SoundPlayer.PlayVoice("VOM_MTS_SYS_063");
				m_VoiceCurrentVol = m_VoiceTargetVol;
			}
		}
	}

	void OnDestroy()
	{
	}

	public override void Exit ()
	{
		// Save must run before base.Exit so pending edits are written while this screen's fields
		// are still valid.
		Save();
		base.Exit();

		// フリーボイスアンロード
		SoundPlayer.RemoveVoice(SoundPlayer.CharaId.metis);
	}

	public void Back()
	{
		Exit();
	}

	/// <summary>
	/// The settings save.
	/// </summary>
	void Save () {
		// Nothing is written unless some handler marked a change. Every edited field, push toggle
		// included, is copied back together.
		if (IsitChange) {
			//変えてたら情報を置き換え・保存

			Settings.sound_on = SoundOnOff;
			Settings.sound_bgm_volume = VolBgm;
			Settings.sound_se_volume = VolSfx;
			Settings.sound_voice_volume = VolVoice;
			Settings.push_on = this.pushToggle.isOn;
			Settings.graphicQualityOption = graphicOption;
			Settings.fpsOption = fpsOption;
			Settings.Save ();

			IsitChange = false;
		}
	}

	/// <summary>
	/// スライドで場面転換
	/// </summary>
	/// <param name="DialogWindow"></param>
	/// <returns></returns>
	IEnumerator SlideUpOut(Transform DialogWindow)
	{
		//ボタンがおされていないなら
		if (ButtonEnable == true) {

			//一回以上おされるのを防ぐ
			ButtonEnable = false;

			//ここが個性
			DialogWindow.gameObject.SetActive(false);
			ButtonEnable = true;
			m_bStoneDisp = false;
			yield return null;

		}

	}

	/// <summary>
	/// 音のオン/オフ
	/// </summary>
	public void DecideSoundOnOff()
	{
		// Muting sets the player to zero but keeps VolBgm, VolSfx and VolVoice, so unmuting
		// restores the earlier levels.
		IsitChange = true;
		if (SoundOnOff == true){
			SoundOnOff = false;
			SoundPlayer.SetAudioVolume(0, 0, 0);
		}
		else{
			SoundOnOff = true;
			SoundPlayer.SetAudioVolume(VolBgm, VolSfx, VolVoice);
		}

		updateSoundGroupDisp();
	}

	void updateSoundGroupDisp()
	{
		GameObject obj;
		float dispOn = SoundOnOff ? 1.0f : 0.3f;
		float dispOff = SoundOnOff ? 0.3f : 1.0f;

		// Looks up each volume group by name and dims or brightens it to match SoundOnOff.
		obj = GameObject.Find("BGM").gameObject;
		setSliderDisp(obj, SoundOnOff);

		obj = GameObject.Find("SFX").gameObject;
		setSliderDisp(obj, SoundOnOff);

		obj = GameObject.Find("VOICE").gameObject;
		setSliderDisp(obj, SoundOnOff);
	}
	
	
	/// <summary>
	/// BGMＳＥの調整
	/// </summary>
	/// <param name="SliderBgm">Slider bgm.</param>
	public void ValueChangeBgm(UnityEngine.UI.Slider SliderBgm)
	{
		// The change is flagged even while muted, but the volume only follows the slider when
		// sound is on. A muted save keeps the pre-mute level.
		IsitChange = true;
		if (SoundOnOff){
			VolBgm = (int)SliderBgm.value;
			SoundPlayer.SetVolBgm(VolBgm);
		}
	}


	private
	uint deleaytime(int currentvol, int targetvol)
	{
		// The wait grows with how far the volume moved. For example, from 50 to 80 it is (30 + 18)
		// * 2 = 96 frames, and it is halved to 48 when graphicOption is not the default.
		uint delay = (uint)(Math.Abs(currentvol - targetvol) + DELEAYTIME) * 2;
		if(default(ResoUtil.ResoSetting) != graphicOption)
		{	// 30FPS時は待たせる時間を短くする
			delay /= 2;
		}
		return delay;
	}

	/// <summary>
	/// SEの値
	/// </summary>
	/// <param name="SliderSfx">Slider sfx.</param>
	public void ValueChangeSfx(UnityEngine.UI.Slider SliderSfx)
	{
		IsitChange = true;
		if (SoundOnOff){
			VolSfx = (int)SliderSfx.value;
			SoundPlayer.SetVolSfx(VolSfx);
			m_SeTargetVol = VolSfx;
			// Each slider movement restarts the countdown, and m_SeCurrentVol only changes when
			// the preview plays. Dragging therefore gives one preview after the slider settles.
			m_DelaySeCallDelay = deleaytime(VolSfx, m_SeCurrentVol);
		}
	}

	/// <summary>
	/// ボイスの値
	/// </summary>
	/// <param name="SliderVoice">Slider voice.</param>
	public void ValueChangeVoice(UnityEngine.UI.Slider SliderVoice)
	{
		IsitChange = true;
		if (SoundOnOff){
			VolVoice = (int)SliderVoice.value;
			SoundPlayer.SetVolVoice(VolVoice);
			m_VoiceTargetVol = VolVoice;
			m_DelayVoiceCall = deleaytime(VolVoice, m_VoiceCurrentVol);
		}
	}

	/// <summary>
	/// 画質設定
	/// </summary>
	private void ValueChangeImageQuality(int index)
	{
		// Returns without asking only when the chosen index already equals both the resolution and
		// the fps setting.
		if (index == (int)graphicOption && index == (int)fpsOption) {
			return;
		}

		Dialog d = Dialog.CreateWithoutCanvas ();
		d.SetTitle (Dialog.Title.Confirm);
		d.SetMessage(Master.StringAccessor.Get("CONFIG_RESTART_MESSAGE"));
		// Yes applies the index to both settings, saves and requests a reboot. No moves the
		// drop-down back to the last accepted index.
		d.AddButtonSetYesNo(() => 
		{
			IsitChange = true;
			ImageQuality = index;
			graphicOption = (ResoUtil.ResoSetting)ImageQuality;
			fpsOption = (FpsUtil.FpsSetting)ImageQuality;
			FpsUtil.SetFps(fpsOption);

			Save();

			RootScene.RebootRequest(false, false, false);

		},
		() => {
			dropDownImageQuality.ChangeIndex(ImageQuality);
		});
	}

	/// <summary>
	/// ボタン押下時に効果音を鳴らす
	/// </summary>
	private void callButtonSe()
	{
		if (!m_bEnableButtonSe) return;
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
	}

	/// <summary>
	/// エンロード通知の初期化
	/// </summary>
	public void DecidePushOnOff()
	{
		callButtonSe();
		IsitChange = true;

		// The change flag is set before this check, so toggling back to the saved value still
		// leads to a save on exit.
		if (pushToggle.isOn == Settings.push_on)
		{
			//何もなしに終了
			return;
		}

		// The server is told about the new state. The fourth argument's callback leaves the screen
		// through Exit.
		GameRequest.User.SetNotification(pushToggle.isOn, SetNotificationCallback, null, (_parameter) => { 
			Exit (); 
		});
	}

	/// <summary>
	/// プッシュ通知設定のコールバック
	/// </summary>
	/// <param name="_parameter">Parameter.</param>
	private void SetNotificationCallback(RequestParameter _parameter)
	{
		// On an error response the OK button resets the toggle to the saved state. On success
		// nothing happens here, and the toggle value is written by Save.
		if( QmaRequest.IsErrorResponse(_parameter) ) {
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			dialog.AddButtonSetOK(() => { pushToggle.isOn = Settings.push_on; });
			return;
		}

	}

	public void ButtonClickStone()
	{
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
		// While this flag is set, the password, support and name-change buttons do nothing.
		m_bStoneDisp = true;

		// Registers the back key under SceneSubNameStone so it closes this dialog.
		// ButtonClickStoneReturn unregisters it.
		SingletonBehaviour<BackKeyManager>.Instance.Regist(SceneSubNameStone, ButtonClickStoneReturn);

		// 持ってる機械石と有料石
		var userInstData = ResponseCacheBase<UserDataCache>.Instance.Get();
		Transform trans = DialogWindowStone.transform.Find("GameObject/ishi_yuusyou");

		// The free and the bought stone counts are written into their two labels before the dialog
		// is shown.
		Transform GrayTree = trans.Find("gem_free/gem_now");
		GameObject objGreyTreeStoneText = GrayTree.gameObject;
		TMPro.TextMeshProUGUI grayStoneTxt = objGreyTreeStoneText.GetComponent<TMPro.TextMeshProUGUI>();
		grayStoneTxt.text = userInstData.StoneFree.ToString();

		GrayTree = trans.Find("gem/gem_now");
		objGreyTreeStoneText = GrayTree.gameObject;
		grayStoneTxt = objGreyTreeStoneText.GetComponent<TMPro.TextMeshProUGUI>();
		grayStoneTxt.text = userInstData.StoneBuy.ToString();
		
		DialogWindowStone.gameObject.SetActive(true);
	}

	private void buttonClickShop()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		StartCoroutine(coFoSubScene("ShopGem"));
	}

	IEnumerator coFoSubScene(string secen)
	{
		// Fades the screen to black, then opens the sub-scene and waits until its completion
		// callback runs.
		yield return CoFadeOut();
		yield return coSubScene(secen);
	}

	IEnumerator coSubScene(string secen)
	{
		var bStoryEnd = false;
		AddSubScene(secen, null, (SceneFlowBase.UserData _userData)=>{
			bStoryEnd = true;
		});

		// Holds the coroutine until the sub-scene's end callback sets the flag.
		yield return new WaitWhile(()=> {
			return !bStoryEnd;
		});
	}

	public void ButtonClickStoneReturn()
	{
		SoundPlayer.PlaySe("SD_TEACHER2");
		SingletonBehaviour<BackKeyManager>.Instance.Unregist(SceneSubNameStone);
		StartCoroutine(SlideUpOut(DialogWindowStone));
	}

	/// <summary>
	/// パスワードがおされたらコルーチンに行く
	/// </summary>
	public void ButtonClickPassWord()
	{
		if (m_bStoneDisp == true)
		{
			return;
		}
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
		SingletonBehaviour<TransitWindow>.Instance.OpenSetting (null);
	}

	/// <summary>
	/// サポートセンターを押したら
	/// </summary>
	public void ButtonClickSupport()
	{
		if (m_bStoneDisp == true)
		{
			return;
		}

		// The page title comes from the label text in the list, so the web view is titled to match
		// the button.
		GameObject titleObj = transform.Find("Canvas/GameObject/GameObject/Scroll View/Viewport/Content/SUPPORT/title").gameObject;
		Text title = titleObj.GetComponent<Text>();

		webview(GetUrl("URL_OPTION_SUPPORT"), title.text);
	}

	/// <summary>
	/// ＨＥＬＰを押したら
	/// </summary>
	public void ButtonClickHelp()
	{
		GameObject titleObj = transform.Find("Canvas/GameObject/GameObject/Scroll View/Viewport/Content/HELP/title").gameObject;
		Text title = titleObj.GetComponent<Text>();

		webview(GetUrl("URL_OPTION_HELP"), title.text);
	}

	/// <summary>
	/// ＧＰＧＳボタンを表示します
	/// </summary>
	private void ShowGpgsBtn()
	{
		gpgsObject.SetActive(true);

		// Clearing listeners first means repeated calls leave exactly one tap handler.
		gpgsButton.onClick.RemoveAllListeners();
		gpgsButton.onClick.AddListener(OnTapGpgsBtn);

		SetGpgsButtonLabel(UnityEngine.Social.localUser.authenticated);
	}

	private bool gpgsGuard = false;

	/// <summary>
	/// ＧＰＧＳのＯＮ/ＯＦＦボタンをタップ時
	/// </summary>
	private void OnTapGpgsBtn()
	{
		// gpgsGuard ignores taps while a sign-in is pending. Sign-out clears it at once, and
		// sign-in clears it in CallbackAuthenticate.
		if (gpgsGuard) {
			return;
		}

		gpgsGuard = true;

		if (UnityEngine.Social.localUser.authenticated) {
			ResponseCacheBase<QMAAchivement>.Instance.SignOut();
			SetGpgsButtonLabel(false);
			gpgsGuard = false;
		} else {
			ResponseCacheBase<QMAAchivement>.Instance.Authenticate(CallbackAuthenticate);
		}
	}

	/// <summary>
	/// 認証のコールバック
	/// </summary>
	/// <paramname="success">認証におけるエラーの有無</param>
	private void CallbackAuthenticate(bool success)
	{
		// The label follows the platform's current sign-in state, not the success argument.
		SetGpgsButtonLabel (UnityEngine.Social.localUser.authenticated);
		gpgsGuard = false;
	}

	/// <summary>
	/// ＧＰＧＳボタンのラベルを設定します
	/// </summary>
	/// <paramname="_authenticated">認証済みかどうか</param>
	private void SetGpgsButtonLabel(bool _authenticated)
	{
		if(_authenticated) {
			gpgsButtonLabel.text = "接続中";
		} else {
			gpgsButtonLabel.text = "未接続";
		}
	}

	/// <summary>
	/// 規約を押したら
	/// </summary>
	public enum LicenseID{
		/// <summary>
		/// Numbering starts at 1 so each value doubles as the suffix in licensewebview.
		/// </summary>
		License=1,
		StoneUsageAgreement,
		CommercialTransactionsLaw,
		FoundSettlementLaw,
		CopyLight
	}

	private void licensewebview(LicenseID id){
		// For CopyLight (5) this builds the path ".../Button5/Text5" and the key
		// "URL_OPTION_License5".
		string str = string.Format("Canvas/DialogWindowLicense/GameObject/buttonsLayout/Button{0}/Text{0}", (int)id);
		
		GameObject titleObj = transform.Find(str).gameObject;
		Text title = titleObj.GetComponent<Text>();

		string url = string.Format("URL_OPTION_License{0}", (int)id);
		webview(GetUrl(url), title.text);
	}

	private void webview(string url, string title)
	{
		// If the URL or title is null, nothing happens, and no click sound plays.
		if (url == null || title == null)
			return;

		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
		StartCoroutine(co_webview(url, title));
	}

	IEnumerator co_webview(string url, string title)
	{
		bool bWait = false;
		SingletonBehaviour<WebviewManager>.Instance.Open(url, title, ()=>{
			bWait = true;
		});
		// Keeps the coroutine alive until the web view reports it has closed.
		yield return new WaitWhile(()=>{return !bWait;});
	}

	/// <summary>
	/// 友達招待を押すと場面転換
	/// </summary>
	public void ButtonClickInvitation()
	{
		DialogWindowInvitation.GetComponentInChildren<Text>().text = "フレンド招待";
		DialogWindowInvitation.gameObject.SetActive(true);
	}

	public void ButtonClickInvitationReturn()
	{
		StartCoroutine(SlideUpOut(DialogWindowInvitation));
	}

	public void ButtonClickInvitationLine()
	{
		UnityEngine.UI.Text text = GameObject.Find("TextLine").GetComponent<UnityEngine.UI.Text>();
		// The link to open is taken from the text of a label in the scene.
		Application.OpenURL(text.text);
	}

	public void ButtonClickInvitationTwitter()
	{
		UnityEngine.UI.Text text = GameObject.Find("TextTwitter").GetComponent<UnityEngine.UI.Text>();
		Application.OpenURL(text.text);
	}

	public void OnClickVoiceDownload()
	{
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
		var dialog = Dialog.CreateWithoutCanvas();
		dialog.SetTitle(Dialog.Title.Confirm);

		var needDownloadSize = AbSetup.NeedDownloadSizeDeferredDL();
		dialog.SetMessage(Master.StringAccessor.GetFormat("CONFIG_DOWNLOAD_RESTART_MESSAGE", needDownloadSize));
		// Yes forces a save of current edits and then requests a reboot. No does nothing.
		dialog.AddButtonSetYesNo(() =>
		{
			IsitChange = true;
			Save();
			RootScene.RebootRequest(true, true, false);
		},
		() => {
		});
	}

	/// <summary>
	/// ライセンスを押したら
	/// </summary>
	public void ButtonClickLicense()
	{
		webview(GetUrl("URL_OPTION_License1"), Master.StringAccessor.Find("WEBVIEW_TITLE_LICENSE").str);
	}

	/// <summary>
	/// コンテンツポリシー
	/// </summary>
	public void ButtonClickContents()
	{
		webview(GetUrl("URL_CONTENTS_POLICY"), Master.StringAccessor.Find("WEBVIEW_TITLE_CONTENTS_POLICY").str);
	}

	/// <summary>
	/// 石使用の規約を押したら
	/// </summary>
	public void ButtononClickStoneRiyoukiyaku()
	{
		webview(GetUrl("URL_OPTION_License2"), Master.StringAccessor.Find("WEBVIEW_TITLE_STONE_AGREEMENT").str);
	}

	/// <summary>
	/// 特定商取引法を押したら
	/// </summary>
	public void ButtonClickTokutei()
	{
		webview(GetUrl("URL_OPTION_License3"), Master.StringAccessor.Find("WEBVIEW_TITLE_TOKUTEI").str);
	}

	/// <summary>
	/// 資金決済法を押したら
	/// </summary>
	public void ButtonClickSikkinKessai()
	{
		webview(GetUrl("URL_OPTION_License4"), Master.StringAccessor.Find("WEBVIEW_TITLE_SIKINKESSAI").str);
	}

	public void ButtonClickCopyRight()
	{
		webview(GetUrl("URL_OPTION_License5"), Master.StringAccessor.Find("WEBVIEW_TITLE_COPYRIGHT").str);
	}

	public void ButtonClickAdAttention()
	{
		webview(GetUrl("URL_AD_ATTENTION"), Master.StringAccessor.Find("WEBVIEW_TITLE_AD_ATTENTION").str);
	}

	/// <summary>
	/// プレーヤー名変更
	/// </summary>
	public void ButtonClickNameChange()
	{
		if (m_bStoneDisp == true)
		{
			return;
		}
		NameInput.isBackEnable = true;
		StartCoroutine(SceneFlowBase.co_scene("NameInput", SceneFlowBase.CoSceneOption.SceneEnd, null, null, null));
	}

	/// <summary>
	/// 音のオンオフのボタンの時の画面を決めている
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="bOn">If set to <c>true</c> b on.</param>
	private void setSliderDisp(GameObject obj, bool bOn)
	{
		if( null == obj )
		{
			return;
		}
		float dispOn = bOn ? 1.0f : 0.3f;
		float dispOff = bOn ? 0.3f : 1.0f;
		var comps = obj.GetComponentsInChildren (typeof(UnityEngine.UI.Image));
		foreach (UnityEngine.UI.Image v in comps) {
			UnityEngine.Color col = v.color;
			// An image's alpha changes only when it exactly equals the alpha of the opposite
			// state, so other alphas are left alone. Turning on raises 0.3 to 1.0. Text alpha is
			// always set.
			if (col.a == dispOff || dispOff < 0) {
				col.a = dispOn;
				v.color = col;
			}
		}

		comps = obj.GetComponentsInChildren (typeof(UnityEngine.UI.Text));
		foreach (UnityEngine.UI.Text t in comps) {
			UnityEngine.Color col = t.color;
			col.a = dispOn;
			t.color = col;
		}

		var slider = obj.GetComponentInChildren<UnityEngine.UI.Slider> ();
		slider.interactable = bOn;
	}

	string GetUrl( string urlindex ) 
	{
		// Builds the page address from a string-table key.
		return Utils.CombineUriFromStringTableAbsSup (urlindex).ToString();
	}

	IEnumerator CoFadeOut()
	{
		// Black wipe-in that waits until the wipe completes. It serves both as the pre-exit step
		// and before the shop opens.
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		yield return ScreenInfo.WaitWipe();
	}
}
