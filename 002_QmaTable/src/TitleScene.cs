/*
 * Drives the title screen. Start sets up the labels, buttons and back key, and the start button,
 * automatic start and a finished data transfer all lead into CoGameStart. That coroutine runs the
 * boot in a fixed order: resolve the server URL, check the policy revision, register and sign in,
 * download asset bundles, load tables and user data, settle unfinished purchases, handle a
 * suspended battle, expire old caches, then choose the tutorial route. Results go into the Output
 * that the caller of ExecScene receives. m_bNext stops a second start, and m_bCallGetServerUrl
 * limits the URL lookup to one per scene instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static Master;

/// <summary>
/// Title画面のSceneControllerです.
/// </summary>
public class TitleScene : SceneFlowBase
{
  ///=========================================================================
	/// <summary>
	/// 出力.
	/// </summary>
  public class Output
  {
    public NextScene nextScene;
    public BattleResumeInfo resumeInfo = new BattleResumeInfo();
  }
  ///=========================================================================
  /// <summary>
  /// 次のシーン.
  /// </summary>
  public enum NextScene
  {
    /// <summary>
    /// Chosen by answering Yes to the tutorial skip dialog; the server step is then set to Start.
    /// </summary>
    IntoTutorial,
    /// <summary>
    /// Chosen by answering No; a tutorial skip request is sent to the server.
    /// </summary>
    SkipTutorial,
    /// <summary>
    /// Set whenever the cached tutorial step is not Start, so no dialog is shown.
    /// </summary>
    EndTutorial,
  }
  ///=========================================================================
  static readonly string log_section = "title";
  /// <summary>
  /// Keys in the settings save data that hold the UTC time each cache was last cleared;
  /// CoClearCache clears again after 30 days.
  /// </summary>
  static readonly string IMAGE_CLEAR_TIMESTAMP = "IMAGE_CLEAR_TIMESTAMP";
  static readonly string AVATAR_SNAPSHOT_CLEAR_TIMESTAMP = "AVATAR_SNAPSHOT_CLEAR_TIMESTAMP";
  [SerializeField]
  private Text m_PlayerId;

  [SerializeField]
  private Text m_Version;

  [SerializeField]
  private OnceButton m_GameStartBtn;

  [SerializeField]
  private GameObject m_ObjBtnGarvetraSite = null;

  [SerializeField]
  private Button m_ObjBtnHikitugi = null;

  [SerializeField]
  private TransitStartWindow m_TransitStartWindow = null;

  [SerializeField]
  private Button m_GpgsBtn = null;

  [SerializeField]
  private GameObject m_ObjSupport = null;
  
  /// <summary>
  /// Overwritten by SetParameter; this flag and m_bVerifyFull reach only AssetDownloadNext, never
  /// the first-download path.
  /// </summary>
  [SerializeField]
  private bool m_bDownloadFull = false;

  /// <summary>
  /// When set, Start begins the game without waiting for the start button.
  /// </summary>
  [SerializeField]
  private bool m_bStartAuto = false;

  [SerializeField]
  private bool m_bVerifyFull = false;

  /// <summary>
  /// Name of the asset download scene loaded by CoSetupAssetBundle; CoGameStart unloads it before
  /// Exit when it is non-empty.
  /// </summary>
  private string m_AssetDownloadSceneName = string.Empty;
  /// <summary>
  /// Set once a game start is under way so OnGameStart ignores further taps; only a refused policy
  /// agreement clears it again.
  /// </summary>
  private bool m_bNext = false;

  /// <summary>
  /// Latched after the first CoGetServerUrl so the transfer, support and start paths reuse the
  /// resolved URL.
  /// </summary>
  private bool m_bCallGetServerUrl = false;

  /// <summary>
  /// Shared with the caller; SetParameter gives it a fresh Output that CoGameStart fills in.
  /// </summary>
  private CoroutineOutParameter<Output> m_Output;

  /* ================================================================ */
  /* 生成削除                                                         */
  /* ---------------------------------------------------------------- */
  /*                                                                  */
  /* ================================================================ */

  public static IEnumerator ExecScene(CoroutineOutParameter<Output> output, bool bDownloadFull, bool bStartAuto, bool bVerifyFull)
  {
    yield return co_scene("Title", CoSceneOption.SceneEnd, (scene, mode) =>
    {
      // Takes the TitleScene found in the loaded scene and passes the caller's parameters to it.
      var scene_controller = FindObjectOfType<TitleScene>();
      scene_controller.SetParameter(output, bDownloadFull, bStartAuto, bVerifyFull);
    });
  }

  private void SetParameter(CoroutineOutParameter<Output> output, bool bDownloadFull, bool bStartAuto, bool bVerifyFull)
  {
    this.m_Output = output;
    // A new Output is created here, so values from an earlier run of the scene never carry over.
    this.m_Output.output = new Output();
    this.m_bDownloadFull = bDownloadFull;
    this.m_bStartAuto = bStartAuto;
    this.m_bVerifyFull = bVerifyFull;
  }

  public static int GetAndroidApiVersion()
  {
    // Reads android.os.Build.VERSION.SDK_INT through Unity's Java bridge; the using block disposes
    // the Java class reference.
    using (AndroidJavaClass buildVersion = new AndroidJavaClass("android.os.Build$VERSION"))
    {
      int sdkInt = buildVersion.GetStatic<int>("SDK_INT");

      return sdkInt;
    }
  }

  // Use this for initialization
  void Start()
  {
		BgmManager.instance.Play("BGM_NAME");
    ScreenInfo.WipeOut();
    var accountFile = QmaAccountFile.GetInstance();
    m_PlayerId.text = "ID:" + accountFile.player_id;
    // Only a non-empty player ID is forwarded to UnityApplilink.
    if (accountFile.player_id.Length > 0)
    {
      UnityApplilink.SetUserId(accountFile.player_id);
    }

    UnityAction onClickAction = OnTapHikitsugi;
    m_ObjBtnHikitugi.onClick.AddListener(onClickAction);

    m_Version.text = string.Format("Ver {0}", Application.version);

    // The support button is shown only once an account ID exists; CoGameStart also turns it on
    // after the policy is accepted.
    if (accountFile.player_id == string.Empty)
    {
      m_ObjSupport.SetActive(false);
    }
    else
    {
      m_ObjSupport.SetActive(true);
    }

    // The company site button is hidden below Android API level 21.
    if (GetAndroidApiVersion() < 21)
    {
      m_ObjBtnGarvetraSite.SetActive(false);
    }



    ResponseCacheBase<QMAAchivement>.Instance.AutoAuthenticate();
    // When the transfer window finishes, OnHikitsugiFinish resets local state as needed and starts
    // the game.
    m_TransitStartWindow.FinishAction = this.OnHikitsugiFinish;

    // バックキー登録
    m_TransitStartWindow.RegistBackKey();
    // Registered under the key "Title"; CoGameStart unregisters it just before the wipe, so the
    // back key no longer opens the quit dialog from then on.
    SingletonBehaviour<BackKeyManager>.Instance.Regist("Title", this.OnBackKey);

    ShowGpgsBtn();


    // Auto start takes the same path as a button tap without the sound, setting m_bNext first so a
    // tap cannot start a second run.
    if (m_bStartAuto)
    {
      m_bNext = true;
      m_GameStartBtn.enabled = false;

      StartCoroutine(CoGameStart());
    }

  }

  /* ================================================================ */
  /* ログイン関連                                                     */
  /* ---------------------------------------------------------------- */
  /*                                                                  */
  /* ================================================================ */

  void ShowGpgsBtn()
  {
    m_GpgsBtn.gameObject.SetActive(true);
    // Listeners are cleared before adding, so repeated calls do not stack handlers.
    m_GpgsBtn.onClick.RemoveAllListeners();
    m_GpgsBtn.onClick.AddListener(this.OnTapGpgsBtn);
  }

  /* ================================================================ */
  /* 引継ぎ関連                                                       */
  /* ---------------------------------------------------------------- */
  /*                                                                  */
  /* ================================================================ */

  /// <summary>
  /// データ引継ぎボタンを押したときの挙動.
  /// </summary>
  void OnTapHikitsugi()
  {
    SoundPlayer.PlaySe("SD_MODE_SELECT");

    // The server URL must be resolved before the transfer window opens, so CoTapHikitugi shows the
    // window only after CoGetServerUrlLoal completes.
    StartCoroutine(CoTapHikitugi());
  }

  IEnumerator CoTapHikitugi()
  {
    yield return CoGetServerUrlLoal();
    m_TransitStartWindow.gameObject.SetActive(true);
    m_TransitStartWindow.GetComponent<Animator>().SetTrigger("in");
  }

  void OnTapGpgsBtn()
  {
    SoundPlayer.PlaySe("SD_MODE_SELECT");
    // Does nothing when the player is already signed in or when GetBlock on the achievement cache
    // returns false.
    if (Social.localUser.authenticated) return;

    if (!ResponseCacheBase<QMAAchivement>.Instance.GetBlock()) return;

    ResponseCacheBase<QMAAchivement>.Instance.Authenticate();
  }
  /* ================================================================ */
  /* Back Key関連                                                     */
  /* ---------------------------------------------------------------- */
  /*                                                                  */
  /* ================================================================ */

  Coroutine m_CoBack = null;

  void OnBackKey()
  {
    // m_CoBack stays non-null while the quit dialog is up, so repeated back presses open only one
    // dialog.
    if (m_CoBack == null)
    {
      m_CoBack = StartCoroutine(CoBack());
    }
  }

  IEnumerator CoBack()
  {
    SoundPlayer.PlaySe("SD_MODE_SELECT");

    bool bExit = false;
    var dlg = Dialog.Create(this.gameObject);
    dlg.SetTitle(Dialog.Title.Confirm);
    dlg.SetMessage(StringAccessor.Get("DIALOG_APP_END"));
    dlg.AddButtonSetYesNo(() =>
    {
      bExit = true;
    }, () =>
    {
      bExit = false;
    });

    // The wait ends once dlg compares equal to null, which is how the code detects that the dialog
    // has closed.
    yield return new WaitWhile(() => dlg != null);

    // Declining clears m_CoBack so the next back press can ask again; after Quit it is left set.
    if (bExit)
    {
      Application.Quit();
    }
    else
    {
      m_CoBack = null;
    }

    yield break;
  }

  /* ================================================================ */
  /* イベントハンドラ                                                 */
  /* ---------------------------------------------------------------- */
  /*                                                                  */
  /* ================================================================ */

  void OnHikitsugiFinish(bool bSameUser)
  {
    var account = QmaAccountFile.GetInstance();
    // The label is refreshed because the transfer may have replaced the account.
    m_PlayerId.text = "ID:" + account.player_id;

    // Another user's data arrived: the local settings and any saved battle belong to the old user,
    // so they are wiped, and is_regist_user is set so CoGameStart skips creating a default-named
    // user.
    if (!bSameUser)
    {
      var setting = QmaSettingFile.GetInstance();
      setting.Clear();
      setting.Save();

      account.is_regist_user = true;
      account.Save();

      BattleResumeData.RemvoeFile();
    }

    // Starts the game directly without checking m_bNext, then blocks further taps on the start
    // button.
    m_bNext = true;
    m_GameStartBtn.enabled = false;

    StartCoroutine(CoGameStart());
  }

  public void OnGameStart()
  {
    // Ignores taps once a start is running; the OnceButton is also disabled.
    if (m_bNext)
    {
      return;
    }

    m_bNext = true;
    m_GameStartBtn.enabled = false;
    SoundPlayer.PlaySe("SD_YES1");

    StartCoroutine(CoGameStart());
  }

  public void OnSupport()
  {
    SoundPlayer.PlaySe("SD_MODE_SELECT");
    StartCoroutine(CoSupport());
  }

  IEnumerator CoSupport()
  {
    // Resolves the server URL first, then opens the contact page in the in-app web view.
    yield return CoGetServerUrlLoal();
    SoundPlayer.PlaySe("SD_MODE_SELECT");
    SingletonBehaviour<WebviewManager>.Instance.Open(
      Utils.GetContactOtoiawaseUri().ToString(),
      "お問い合わせ");
  }

  public void OnGarvetraSite()
  {
    SoundPlayer.PlaySe("SD_MODE_SELECT");
    Application.OpenURL(StringAccessor.Get("URL_COMPANY"));
  }

  public void OnDeleteCache()
  {
    SoundPlayer.PlaySe("SD_MODE_SELECT");
    StartCoroutine(CoDeleteCache());
  }

  public IEnumerator CoDeleteCache()
  {
    Dialog dlg = Dialog.Create(this.gameObject);
    bool execDelete = false;
    dlg.SetTitle(Dialog.Title.Caution);
    dlg.SetMessage(StringAccessor.Get("DIALOG_TITLE_DELETE_CACHE"));
    dlg.AddButtonSetYesNo(() =>
    {
      execDelete = true;
    }, () =>
    {
      execDelete = false;
    });

    yield return new WaitWhile(() => dlg != null);
    // Nothing is deleted unless Yes set execDelete before the dialog closed.
    if (execDelete)
    {
      yield return CoExecDeleteCache();
    }
    yield break;
  }

  IEnumerator CoExecDeleteCache()
  {
    // Shows the loading overlay under the key "DelCache", clears downloaded images and snapshots,
    // and hides the overlay only after asset bundle deletion has finished on its worker thread.
    SingletonBehaviour<Loading>.Instance.SetText(StringAccessor.Get("DELETING_CACHE_MESSAGE"));
    SingletonBehaviour<Loading>.Instance.Show("DelCache",true);
    QmaNetDownloadRawImage.CleanFile();
    SnapshotController.CleanFile();
    yield return CoAbDeleteAll();
    SingletonBehaviour<Loading>.Instance.Hide("DelCache", false);

  }

  /* ================================================================ */
  /* ゲームスタート実行                                               */
  /* ---------------------------------------------------------------- */
  /*                                                                  */
  /* ================================================================ */

  IEnumerator CoGameStart()
  {
    var account = QmaAccountFile.GetInstance();
    var setting = QmaSettingFile.GetInstance();

    // Resolved once per scene; if the transfer or support button already ran the lookup, this
    // returns immediately.
    yield return CoGetServerUrlLoal();

    //=========================================================================
    // プライバシーポリシー確認

    {
      var cbCheckUsePolicy = new ResponseCallback();
      // Fetches the current policy revisions; the response is parsed into PolicyCace only when it
      // carries a "result" key.
      GameRequest.Policy.CheckUsePolicy(
        cbCheckUsePolicy.Callback, null,
        cbCheckUsePolicy.CloseCallback);

      // 終了待ち.
      yield return cbCheckUsePolicy.CoWaitForFinish();

      if (cbCheckUsePolicy.response.Response.ContainsKey("result"))
      {
        ResponseCacheBase<PolicyCace>.Instance.Parse(cbCheckUsePolicy.response.Response["result"]);
      }
    }

    //=========================================================================
    // プライバシーポリシー確認

    {
      var policyKind = GameRequest.Policy.PolicyKind.Contents;

      var revLocal = setting.GetPolicyRev(policyKind);
      var revServer = ResponseCacheBase<PolicyCace>.Instance.Get().GetRevision(policyKind);
      // A server revision of 0 skips the check; otherwise any mismatch, for example local 3
      // against server 4, sends the player to the Confirmation scene.
      if (revServer != 0 && revLocal != revServer)
      {
        yield return co_scene("Confirmation", CoSceneOption.SceneEnd, null);

        // On refusal the start button and m_bNext are reset so the player can tap start again, and
        // the rest of the boot is abandoned.
        if (!Confirmation.s_bAgree)
        {
          m_GameStartBtn.ClearCalledFlag();
          m_GameStartBtn.enabled = true;
          m_bNext = false;
          yield break;
        }
        else
        {
          // The agreed revision is saved so the same revision is not asked about again.
          setting.SetPolicyRev(policyKind, revServer);
          setting.Save();

          m_ObjSupport.SetActive(true);

        }
      }
    }

    // 未登録なら、登録.
    // ------------------------------------------
    if (GameRequest.Account.AlreadyRegist() == false)
    {
      var cbRegist = new ResponseCallback();
      do
      {
        cbRegist = new ResponseCallback();
        GameRequest.Account.Regist(
          cbRegist.Callback, null,
          cbRegist.CloseCallback);
        // 終了待ち.
        yield return cbRegist.CoWaitForFinish();
        if (cbRegist.isError)
        {
          yield return cbRegist.CoErrorDialog();
        }
      } while (cbRegist.isError);

      // The label is refreshed because registration sets the player ID.
      m_PlayerId.text = "ID:" + account.player_id;
    }

    //=========================================================================
    // ログイン
    {
      var cbSignIn = new ResponseCallback();
      GameRequest.Account.SignIn(
        cbSignIn.Callback, null,
        cbSignIn.CloseCallback);

      // 終了待ち.
      yield return cbSignIn.CoWaitForFinish();
    }

    // Analytics sending is turned on only after sign-in.
    FirebaseManager.Instance.SendEnable = true;
    SingletonBehaviour<QmaAdjust>.Instance.SendEnable = true;

    // A user with the default name is created once; is_regist_user is saved so later boots skip
    // this step.
    if (!account.is_regist_user)
    {
      var cbRegist = new ResponseCallback();
      GameRequest.User.Regist(
        StringAccessor.Get("DEFAULT_USER_NAME"),
        cbRegist.Callback, null,
        cbRegist.CloseCallback);

      yield return cbRegist.CoWaitForFinish();


      QmaAdjust.AddSessionCallbackParameter("open_user_id", SingletonBehaviour<QmaRequest>.Instance.PlayerId);

      account.is_regist_user = true;
      account.Save();
    }

    // The first boot uses AssetDownloadFirst; the flag is saved only after that finishes, so later
    // boots use AssetDownloadNext.
    yield return CoSetupAssetBundle(!setting.downloaded_first_asset);
    setting.downloaded_first_asset = true;
    setting.Save();

    // Tables, preloaded assets and sound are set up only after the download step has finished.
    BootScene.LoadTable();

    yield return BootScene.PreloadAssets(null);

    SoundPlayer.SoundInit();

	{
      var cbGetUserData = new ResponseCallback();
      // User data is fetched until the request succeeds, with the error dialog shown between
      // attempts.
      do
      {
        GameRequest.User.GetUserData(
          cbGetUserData.Callback, null,
          cbGetUserData.CloseCallback);
        yield return cbGetUserData.CoWaitForFinish();

        if (cbGetUserData.isError)
        {
          yield return cbGetUserData.CoErrorDialog();
        }
      } while (cbGetUserData.isError);
    }

    //=========================================================================
    // 課金中断の処理

    {
      bool bFinsh = false;
      // The boot waits here until the in-app purchase module reports back through this callback.
      SingletonBehaviour<QMAInApp>.Instance.CheckUnFinished((_info) =>
        {
          bFinsh = true;
        });

      yield return new WaitWhile(() => !bFinsh);
    }

    //=========================================================================
    // バトル復帰
    if (ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial)
    {
      ResponseCallback cbResume = new ResponseCallback();

      GameRequest.Dungeon.Resume(cbResume.Callback, null, cbResume.CloseCallback);
      yield return cbResume.CoWaitForFinish();

      // The output is reset to "no resumption" first, so a failed Resume request leaves these
      // defaults.
      m_Output.output.resumeInfo.isResumption = false;
      m_Output.output.resumeInfo.key = string.Empty;
      m_Output.output.resumeInfo.idQuest = 0;
      m_Output.output.resumeInfo.difficulty = QmaEnums.DungeonDifficulty.Normal;
      m_Output.output.resumeInfo.resumeStep = QmaEnums.DungeonResumeStatus.None;
      m_Output.output.resumeInfo.resumeData = null;

      if (cbResume.responseResult != null)
      {
      }

      if (!cbResume.isError)
      {
        // key, quest_id, difficulty and status are read as strings; difficulty and status must
        // match an enum member name or number for Enum.Parse.
        m_Output.output.resumeInfo.key = cbResume.responseResult["key"].ToString();
        m_Output.output.resumeInfo.idQuest = uint.Parse(cbResume.responseResult["quest_id"].ToString());
        m_Output.output.resumeInfo.difficulty = (QmaEnums.DungeonDifficulty)System.Enum.Parse(typeof(QmaEnums.DungeonDifficulty), cbResume.responseResult["difficulty"].ToString());
        m_Output.output.resumeInfo.resumeStep = (QmaEnums.DungeonResumeStatus)System.Enum.Parse(typeof(QmaEnums.DungeonResumeStatus), cbResume.responseResult["status"].ToString());

        bool bRemove = false;

        string quizLog = string.Empty;
        List<int> idList = new List<int> ();
        string answerList = string.Empty;

        // Status Result or FirstResult means the battle already finished: isResumption is true
        // with null data, and the server-side battle is retired with empty logs.
        if (m_Output.output.resumeInfo.resumeStep == QmaEnums.DungeonResumeStatus.Result ||
            m_Output.output.resumeInfo.resumeStep == QmaEnums.DungeonResumeStatus.FirstResult)
        {
          // 結果状態は復帰なし.無条件で削除.
          m_Output.output.resumeInfo.isResumption = true;
          m_Output.output.resumeInfo.resumeData = null;
          bRemove = true;
        }
        else
        {
          // 続行可能状態.
          BattleResumeData stBattleResumeData = new BattleResumeData();
          // The server's key is the crypto pass for the local resume file and must be set before
          // Load.
          stBattleResumeData.SetCryptoPass(m_Output.output.resumeInfo.key);
          stBattleResumeData.Load();

          //復帰してよいかUIで確認
          CoroutineOutParameter<bool> resultResumption = new CoroutineOutParameter<bool>();
			    // Asks the player, with a second confirmation after No; see CoAskResumption.
			    yield return CoAskResumption(resultResumption);

          if (resultResumption.output)
          {
            // 復帰処理
            m_Output.output.resumeInfo.isResumption = true;
            // Choosing to resume when the local file failed to load still reports isResumption
            // true, but with null data.
            m_Output.output.resumeInfo.resumeData = (stBattleResumeData.IsLoaded()) ? stBattleResumeData : null;
            bRemove = false;

          }
          else
          {
            // 復帰取り止め処理
            m_Output.output.resumeInfo.isResumption = false;
            m_Output.output.resumeInfo.resumeData = null;
            bRemove = true;
            
            // On decline, the quiz history, IDs and answers saved so far are kept for the retire
            // request.
            quizLog = stBattleResumeData.quizHistory;
            idList = stBattleResumeData.quizIdLog;
            answerList = stBattleResumeData.quizLog;
          }
        }

        if (bRemove)
        {
          // リタイア

          if (idList.Count > 0)
          {
            ResponseCallback cbSendLog = new ResponseCallback();
            GameRequest.Quiz.SendLog(idList, answerList, cbSendLog.Callback, null, cbSendLog.CloseCallback);
            yield return cbSendLog.CoWaitForFinish();
          }
          
          ResponseCallback cbRetire = new ResponseCallback();
          // Retire is sent with 0, an empty list and false, and the local resume file is removed
          // afterwards.
          GameRequest.Dungeon.Retire(0, new List<object>(), quizLog, false, cbRetire.Callback, null, cbRetire.CloseCallback);
          yield return cbRetire.CoWaitForFinish();

          BattleResumeData.RemvoeFile();
        }
      }
    }

    // Downloaded image and snapshot caches older than 30 days are cleared here.
    yield return CoClearCache();

    if (ResponseCacheBase<TutorialCache>.Instance.Step == QmaEnums.TutorialStep.Start)
    {
      // Only a player still at the tutorial Start step is asked; the dialog's close button is
      // disabled, leaving the two answers.
      var dlg = Dialog.Create(this.gameObject);
      dlg.SetEnableCloseButton(false);
      dlg.SetMessage(StringAccessor.Get("DIALOG_TUTORIAL_SKIP_MESSAGE"));
      dlg.AddButtonSetYesNo(() =>
      {
        m_Output.output.nextScene = NextScene.IntoTutorial;
      }, () =>
      {
        m_Output.output.nextScene = NextScene.SkipTutorial;
      });

      yield return new WaitWhile(() => dlg != null);

      // Choosing the tutorial resets the server step to Start; otherwise a skip request is sent.
      if (m_Output.output.nextScene == NextScene.IntoTutorial)
      {
        ResponseCallback cbSetStep = new ResponseCallback();
        GameRequest.Tutorial.SetStep(
                QmaEnums.TutorialStep.Start,
                cbSetStep.Callback, null,
                cbSetStep.CloseCallback);
        yield return cbSetStep.CoWaitForFinish();
      }
      else
      {
        ResponseCallback cbSkip = new ResponseCallback();
        GameRequest.Tutorial.Skip(
                cbSkip.Callback, null,
                cbSkip.CloseCallback);
        yield return cbSkip.CoWaitForFinish();
      }
    }
    else
    {
      m_Output.output.nextScene = NextScene.EndTutorial;
    }

    SingletonBehaviour<BackKeyManager>.Instance.Unregist("Title");

    {
      QmaEnums.TipsType tipType = QmaEnums.TipsType.Other;
      // Relies on the TutorialStep enum order: steps up to ReviveRemainQuiz show Tutorial000 tips,
      // steps up to ReceiveTitleReward show Tutorial003, later unfinished tutorials show
      // Tutorial000 again, and a finished tutorial shows TitleMypage.
      if (ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.ReviveRemainQuiz)
        {
        tipType = QmaEnums.TipsType.Tutorial000;
      }
      else if (ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.ReceiveTitleReward)
      {
        tipType = QmaEnums.TipsType.Tutorial003;
      }
      else if (ResponseCacheBase<TutorialCache>.Instance.EndTutorial == false)
      {
        tipType = QmaEnums.TipsType.Tutorial000;
      }
      else
      {
        tipType = QmaEnums.TipsType.TitleMypage;
      }

			BgmManager.instance.Stop();

      // ワイプ開始
      ScreenInfo.WipeIn(
        pattern:ScreenInfo.WipePattern.Black,
        bNow:false,
        bCircle:false,
        bShowTips:true,
        _tipsType:tipType);

      // Waits until the wipe reports sync, then one more end of frame before continuing.
      yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());

      // イベント処理スキップ対応
      yield return new WaitForEndOfFrame();
    }

    // The asset download scene loaded by CoSetupAssetBundle is unloaded before Exit.
    if (m_AssetDownloadSceneName != string.Empty)
    {
      yield return SceneManager.UnloadSceneAsync(m_AssetDownloadSceneName);
    }

    Exit();

    yield break;
  }

  private IEnumerator CoSetupAssetBundle(bool isFirstDownload)
  {
    // Picks the scene: AssetDownloadFirst starts in boot mode with no options, and
    // AssetDownloadNext receives the full-download and full-verify flags. The scene name is
    // remembered for unloading, and the coroutine polls isEnd until the download scene reports
    // completion.
    if (isFirstDownload)
    {
      AssetDownloadFirst assetDownload = null;
      m_AssetDownloadSceneName = "AssetDownloadFirst";
      yield return co_scene(m_AssetDownloadSceneName, CoSceneOption.LoadEnd, (scene, mode) =>
      {
        assetDownload = FindObjectOfType<AssetDownloadFirst>();
        assetDownload.InitializeBootMode();
      });
      // If no component was captured in the load callback, the wait is skipped.
      if (assetDownload != null)
      {
        yield return new WaitWhile(() => !assetDownload.isEnd);
      }
    }
    else
    {
      AssetDownloadNext assetDownLoad = null;
      m_AssetDownloadSceneName = "AssetDownloadNext";
      yield return co_scene(m_AssetDownloadSceneName, CoSceneOption.LoadEnd, (scene, mode) =>
      {
        assetDownLoad = FindObjectOfType<AssetDownloadNext>();
        assetDownLoad.InitializeBootMode(m_bDownloadFull, false, m_bVerifyFull);
      });

      if (assetDownLoad != null)
      {
        yield return new WaitWhile(() => !assetDownLoad.isEnd);
      }
    }
    yield break;
  }

  private IEnumerator CoAskResumption(CoroutineOutParameter<bool> result)
  {
    // Loops until a choice is confirmed. Yes on the first dialog resumes at once; No opens a
    // second dialog, where Yes confirms giving up and No returns to the first question. For
    // example, No, then No, then Yes ends with bResumption true.
    bool bFinish = false;
    bool bResumption = false;
    do
    {
      //復帰する?
      var dlgAsk = Dialog.Create(this.gameObject);
      dlgAsk.SetTitle(StringAccessor.Get("DIALOG_BATTLE_RESUME_TITLE"));
      dlgAsk.SetMessage(StringAccessor.Get("DIALOG_BATTLE_RESUME"));
      dlgAsk.AddButtonSetYesNo(() =>
      {
        //復帰する
        bResumption = true;
        bFinish = true;
      }, () =>
      {
        //復帰しない
        bResumption = false;
      });

      yield return new WaitWhile(() => dlgAsk != null);

      if (bResumption == false)
      {
        //本当に復帰しない?
        var dlgAsk2 = Dialog.Create(this.gameObject);
        dlgAsk2.SetTitle(StringAccessor.Get("DIALOG_BATTLE_RESUME2_TITLE"));
        dlgAsk2.SetMessage(StringAccessor.Get("DIALOG_BATTLE_RESUME2"));
        dlgAsk2.AddButtonSetYesNo(() =>
        {
          //復帰しない
          bFinish = true;
        }, () =>
        {
          //復帰する
        });

        yield return new WaitWhile(() => dlgAsk2 != null);
      }
    } while (!bFinish);

    // The answer is handed back through the out parameter once the loop ends.
    result.output = bResumption;

    yield break;
  }

  private IEnumerator CoClearCache()
  {
    var setting = QmaSettingFile.GetInstance();
    bool bSave = false;

    // ----------------------------------------------------------------
    // ネットから画像取得して作った分のキャッシュのクリア

    {
      object timestamp_obj = setting.GetSaveData(IMAGE_CLEAR_TIMESTAMP);
      bool deletePat = false;
      System.DateTime now = System.DateTime.UtcNow;

      // A missing timestamp counts as expired, so the first boot cleans the cache and records the
      // time.
      if (timestamp_obj == null)
      {
        deletePat = true;
      }
      else
      {
        System.DateTime dt = System.DateTime.Parse(timestamp_obj.ToString());
        // For example, a timestamp 35 days old gives TotalDays 35, so the cache is cleared; one
        // 29.5 days old is kept.
        if ((now - dt).TotalDays >= 30)
        {
          deletePat = true;
        }
      }

      if (deletePat)
      {
        QmaNetDownloadRawImage.CleanFile();
        // Stored as the ToString of the current UTC time and parsed back with DateTime.Parse on a
        // later boot.
        setting.SetSaveData(IMAGE_CLEAR_TIMESTAMP, now.ToString());
        bSave = true;
      }
    }

    {
      // Same 30-day rule as above, applied to avatar snapshots under their own timestamp key.
      object timestamp_obj = setting.GetSaveData(AVATAR_SNAPSHOT_CLEAR_TIMESTAMP);
      bool deletePat = false;
      System.DateTime now = System.DateTime.UtcNow;

      if (timestamp_obj == null)
      {
        deletePat = true;
      }
      else
      {
        System.DateTime dt = System.DateTime.Parse(timestamp_obj.ToString());
        if ((now - dt).TotalDays >= 30)
        {
          deletePat = true;
        }
      }

      if (deletePat)
      {
        SnapshotController.CleanFile();
        setting.SetSaveData(AVATAR_SNAPSHOT_CLEAR_TIMESTAMP, now.ToString());
        bSave = true;
      }
    }

    // Settings are saved only if at least one timestamp changed.
    if (bSave)
    {
      setting.Save();
    }

    yield return null;

  }
  /* ================================================================ */
  /* URL取得                                                          */
  /* ---------------------------------------------------------------- */
  /*                                                                  */
  /* ================================================================ */

  private IEnumerator CoGetServerUrlLoal()
  {
    // Runs CoGetServerUrl at most once per TitleScene instance; the flag is set only after the
    // request has finished.
    if (!m_bCallGetServerUrl)
    {
      yield return CoGetServerUrl();

      m_bCallGetServerUrl = true;
    }
  }


  public static IEnumerator CoGetServerUrl()
  {
    // SwitchUrl is emptied for the duration of the lookup and set to the resolved api URL at the
    // end.
    SingletonBehaviour<QmaRequest>.Instance.SwitchUrl = string.Empty;

    {
      var cbGetServerURL = new ResponseCallback();
      GameRequest.Data.GetServerURL(
          cbGetServerURL.Callback, null,
          cbGetServerURL.CloseCallback);
      yield return cbGetServerURL.CoWaitForFinish();
    }
    
    NetEnvironmentKind env = SingletonBehaviour<NetEnvironment>.Instance.Environment;
    // If the returned api URL differs from the environment's RequestUrl, RequestUrl is switched to
    // it and the lookup is repeated against that server, so the cache holds that server's answer.
    if (ResponseCacheBase<ServerURLCache>.Instance.Get().api.CompareTo(env.RequestUrl) != 0)
    {
      env.RequestUrl = ResponseCacheBase<ServerURLCache>.Instance.Get().api;
      var cbGetServerURL = new ResponseCallback();

      GameRequest.Data.GetServerURL(
          cbGetServerURL.Callback, null,
          cbGetServerURL.CloseCallback);
      yield return cbGetServerURL.CoWaitForFinish();
    }

    SingletonBehaviour<QmaRequest>.Instance.SwitchUrl = ResponseCacheBase<ServerURLCache>.Instance.Get().api;
  }

  /* ================================================================ */
  /* キャッシュ削除                                                   */
  /* ---------------------------------------------------------------- */
  /*                                                                  */
  /* ================================================================ */
  IEnumerator CoAbDeleteAll()
  {
    // Deletion runs on a worker thread with the asset bundle root as its parameter, and the
    // coroutine checks IsAlive each frame until the thread ends.
    var thread = new System.Threading.Thread(AbDeleteAllThread);
    thread.Start(AbUtil.GetAssetBundleSavePathRoot());

    yield return new WaitWhile(() => thread.IsAlive);
  }

  private void AbDeleteAllThread(object param)
  {
    // Deletes every file under the root recursively, then each top-level directory with its
    // contents; the root directory itself remains.
    foreach (var target in System.IO.Directory.GetFiles((string)param, "*", System.IO.SearchOption.AllDirectories))
    {
      string fileName = System.IO.Path.GetFileName(target);
      System.IO.File.Delete(target);
    }

    foreach (var target in System.IO.Directory.GetDirectories((string)param))
    {
      string dirName = System.IO.Path.GetFileName(target);
      System.IO.Directory.Delete(target, true);
    }

  }

}
