/*
 * Runs the gacha selection screen: it fetches the gacha list from the server, builds one
 * GachaList2 tab per layout type in the response, and lets the player confirm and run a draw.
 * Start sends the list request and then waits until InitGachaListCallback has cloned the tabs and
 * filled them. It then picks the tab to show and starts the wipe-out. Player actions arrive
 * through the public Call* methods, which place at most one coroutine in m_coDialog, and Update
 * steps that coroutine by hand. A confirmed draw sends the exec request, execCallback turns the
 * reply into scene arguments and opens GachaProduct, and that scene's end callback opens
 * GachaResult. GachaResult's end callback either draws again or waits for the refreshed lists. The
 * static isTutorial and forcusLayoutType are read during setup and reset in Exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GachaSelect2 : MyPageSceneBase
{
    /// <summary>
    /// When true, every public Call* entry method returns at once, so there is no sound, no dialog
    /// and no tab change; it changes only through SetFlagLock.
    /// </summary>
    private bool m_flagLock;

    /// <summary>
    /// The one coroutine that Update advances with MoveNext. CallCoDialog, CallCoDialogNgShopGem
    /// and CallCoDialogDetailWebView assign it only when it is null, so a second tap while a dialog
    /// runs is dropped. OnSceneEndCallback, CoExecTutorial and CallChangeAvtive replace it whatever
    /// it holds.
    /// </summary>
    private IEnumerator m_coDialog;

    /// <summary>
    /// One owned item count taken from the user_data of a gacha list reply; getHavePoint matches
    /// entries by itemId.
    /// </summary>
    private class ExchangeInfo
    {
        public QmaEnums.ItemCategory itemCategoryType;
        public uint itemId;
        public uint itemNum;
    }

    #region Property

    /// <summary>
    /// Static, so it is set before the scene opens and stays set across it; Exit puts it back to
    /// false.
    /// </summary>
    public static bool isTutorial { get; set; }
    /// <summary>
    /// Static tab request: Start opens this layout when it is not All and not in the ignore list,
    /// and Exit resets it to All.
    /// </summary>
    public static QmaEnums.GachaLayoutType forcusLayoutType { get; set; }

    /// <summary>
    /// Read-only views of the counts that updateUserData copies from the user data cache; all are 0
    /// until Start first calls it.
    /// </summary>
    public uint vmAmounts
    {
        get { return m_vmAmounts; }
    }
    public uint vmAmountsFree
    {
        get { return m_vmAmountsFree; }
    }
    public uint kiseki
    {
        get { return m_kiseki; }
    }
    #endregion

    #region Method (Public)
    /// <summary>
    /// The gem sprite is loaded first as the fallback, so Opening, Timesale, Stone and any layout
    /// not named below all return the gem. Only Kiseki and Ticket get their own sprites.
    /// </summary>
    public static Sprite GetIcon(QmaEnums.GachaLayoutType gachaLayoutType, bool isLarge = false)
    {
        Sprite sprite = null;
        sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_gem.png");
        if (gachaLayoutType == QmaEnums.GachaLayoutType.Opening ||
            gachaLayoutType == QmaEnums.GachaLayoutType.Timesale ||
            gachaLayoutType == QmaEnums.GachaLayoutType.Stone)
        {
            sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_gem.png");
        }
        else if (gachaLayoutType == QmaEnums.GachaLayoutType.Kiseki)
        {
            sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_kiseki.png");
        }
        else if (gachaLayoutType == QmaEnums.GachaLayoutType.Ticket)
        {
            sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_ticket.png");
        }
        return sprite;
    }

    /// <summary>
    /// The branch order decides the icon. A Stone category or a Paid cost type gives the gem.
    /// Otherwise a GachaPoint category or a cost type equal to the enum's default value gives the
    /// kiseki sprite. Any other case uses the per-item sprite from IconUtility when isLarge is set,
    /// and the ticket sprite when it is not.
    /// </summary>
    public static Sprite GetIcon(Gacha.ExecParam execParam, bool isLarge = false)
    {
        Sprite sprite = null;
        if (execParam.costCategory == QmaEnums.ItemCategory.Stone ||
            execParam.costType == QmaEnums.GachaCostType.Paid)
        {
            sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_gem.png");
        }
        else if (execParam.costCategory == QmaEnums.ItemCategory.GachaPoint ||
                 execParam.costType == default(QmaEnums.GachaCostType))
        {
            sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_kiseki.png");
        }
        else if (isLarge)
        {
            sprite = IconUtility.reward.GetSpriteFromId(IconUtility.IconSize.Large, execParam.costCategory, execParam.costId);
        }
        else
        {
            sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_ticket.png");
        }
        return sprite;
    }

    /// <summary>
    /// Paid counts bought stones only, Stone adds bought and free stones, and Kiseki uses the
    /// kiseki count. Example: 30 bought and 100 free give 30 for Paid and 130 for Stone. Any other
    /// cost type scans m_exchangeList for the given id; the last match wins and the result is 0
    /// when nothing matches.
    /// </summary>
    public uint getHavePoint(QmaEnums.GachaCostType costType, uint id)
    {
        uint from = 0;
        if (costType == QmaEnums.GachaCostType.Paid)
        {
            from = m_vmAmounts;
        }
        else if (costType == QmaEnums.GachaCostType.Stone)
        {
            from = m_vmAmounts + m_vmAmountsFree;
        }
        else if (costType == QmaEnums.GachaCostType.Kiseki)
        {
            from = m_kiseki;
        }
        else
        {
            foreach (var item in m_exchangeList)
            {
                if (item.itemId == id)
                {
                    from = item.itemNum;
                }
            }
        }
        return from;
    }


    /// <summary>
    /// These counts are copied from the user data cache by updateUserData and only change there.
    /// </summary>
    private uint m_vmAmounts  = 0;
    private uint m_vmAmountsFree = 0;
    private uint m_kiseki = 0;
    #endregion

    #region Method (Private)
    /// <summary>
    /// Values are only as fresh as the cached user record. The method is called in Start, in every
    /// gacha list reply and after each non-tutorial draw.
    /// </summary>
    private void updateUserData()
    {
        QmaUserInstanceData userData = ResponseCacheBase<UserDataCache>.Instance.Get();
        m_vmAmounts = userData.StoneBuy;
        m_vmAmountsFree = userData.StoneFree;
        m_kiseki = userData.Kiseki;

    }
    /// <summary>
    /// Passed as the final callback of both GachaList requests; its body is empty.
    /// </summary>
    private void close(RequestParameter _parameter)
    {
    }

    /// <summary>
    /// Requests the whole gacha list again without asking the visible tab to redisplay.
    /// </summary>
    private void UpdateGachaListDispNow()
    {
        updateGachaList(m_gachaLayoutTypeNow, false);
    }

    private void OnExitButtonPush()
    {
        Exit();
    }

    /// <summary>
    /// Covers the screen with a black wipe and waits until the wipe ends.
    /// </summary>
    private IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return ScreenInfo.WaitWipe();
    }

    private const string BACK_KEY_GACHA_SELECT = "gacha_select";
    private TutorialScript m_tutorialScript;
    private bool m_flagTuto = false;
    /// <summary>
    /// Tutorial script loaded by Start only when isTutorial is set.
    /// </summary>
    private const string FILENAME_TS_GACHA_SELECT = "SceneData/Tutorial/TutorialScript/Tutorial13_0.txt";

    private void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Coming back from ShopGem can change stone counts. The list is therefore fetched again with
    /// reDisp true, so the visible tab also redraws.
    /// </summary>
    protected override void OnSceneComeback(string _sceneName)
    {
        if (_sceneName == "ShopGem")
        {
            updateGachaList(m_gachaLayoutTypeNow, true);
        }
        base.OnSceneComeback(_sceneName);
    }

    /// <summary>
    /// Setup order matters. Notifications stop flushing on their own until Exit turns that back on.
    /// The info panels are initialised before the list request because each cloned GachaList2
    /// receives them in Init. User counts are read before the reply so that havePoint can be
    /// computed while parsing.
    /// </summary>
    protected override IEnumerator Start()
    {
        SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = false;
        m_gachaInfo.Init(this);
        m_gachaInfoBanner.Init(this);
        updateUserData();

        m_gachaList.Clear();
        InitGachaList();

        if (!isTutorial)
        {
            SoundPlayer.LoadMetisVoice();
        }
        // m_flagFirstSetup becomes true only at the end of InitGachaListCallback. On an error or a
        // maintenance reply that callback returns early, so Start stays here and the dialog's Exit
        // is the way out.
        yield return new WaitWhile(() => { return m_flagFirstSetup == false; });

        if (m_gachaList.Count > 0)
        {
            foreach (GachaList2 list in m_gachaList)
            {
                // The lists are waited on one after another, each until it reports that its update
                // has finished.
                yield return new WaitWhile(() => { return list.isFinishUpdateGachaList() == false; });
            }
        }
 
        //チュートリアル用演出
        if (isTutorial == true)
        {
            m_tutorialScript = TutorialScript.GetInstance();
            m_tutorialScript.Initialize();
            m_tutorialScript.LoadScript(FILENAME_TS_GACHA_SELECT);
            yield return m_tutorialScript.IsLoadedScript();

            // Turns on the polling in Update that watches the Tutorial tab for a chosen draw.
            m_flagTuto = true;
            // isSe is false because this tab is chosen automatically, not by a tap, so no click
            // sound plays.
            CallChangeAvtive(QmaEnums.GachaLayoutType.Tutorial, false);
        }
        else
        {
            // Example: forcusLayoutType Ticket, not ignored, opens Ticket. All, or an ignored type
            // such as Mixer, falls back to the layout holding a free draw, if
            // InitGachaListCallback found one, and otherwise to Stone.
            var ignoreList = GetIgnoreLayoutList();
            if (forcusLayoutType != QmaEnums.GachaLayoutType.All && ignoreList.Contains(forcusLayoutType) == false)
            {
                CallChangeAvtive(forcusLayoutType, false);
            }
            else if (m_freeLayoutType != QmaEnums.GachaLayoutType.All)
            {
                CallChangeAvtive(m_freeLayoutType, false);
            }
            else
            {
                CallChangeAvtive(QmaEnums.GachaLayoutType.Stone, false);
            }
            yield return SoundPlayer.IsMenuVoiceLoading(SoundPlayer.CharaId.metis);
        }
        yield return ScreenInfo.WaitWipe();
        yield return base.Start();

        // Queued only after base.Start, so Update starts the wipe-out once all setup has finished.
        m_coDialog = CoWaitWipe();
    }

    /// <summary>
    /// m_coDialog is stepped once per frame by hand. Whatever it yields is not interpreted by
    /// Unity, so each yield only ends that frame's step, and a coroutine that must wait has to poll
    /// in a loop. It is cleared once MoveNext returns false.
    /// </summary>
    protected override void Update()
    {
        if (m_coDialog != null)
        {
            if (!m_coDialog.MoveNext())
            {
                m_coDialog = null;
            }
        }

        // While the tutorial is active, the Tutorial list's last exec parameters are checked every
        // frame. StartCoroutine runs CoExecTutorial up to its first yield at once, and that clears
        // m_tutorialScript, so this branch fires only once.
        if (m_flagTuto == true && m_tutorialScript != null)
        {
            Gacha.ExecParam execParam = null;
            foreach (GachaList2 list in m_gachaList)
            {
                if (list.GetGachaLayoutType() == QmaEnums.GachaLayoutType.Tutorial)
                {
                    execParam = list.GetLastExecParam();
                }
            }

            if (execParam != null)
            {
                StartCoroutine(CoExecTutorial(execParam));
            }
        }
        // The marquee is advanced every frame, whether or not a dialog is running.
        m_gachaMarquee.exevMarquee();
        base.Update();
    }

    /// <summary>
    /// 終了
    /// </summary>
    public override void Exit()
    {
        // Only the reference is dropped here; CoDoGachaTutorial destroys the shared tutorial
        // instance.
        if (m_tutorialScript != null)
        {
            m_tutorialScript = null;
        }

        // The voice is removed only outside the tutorial, which matches Start loading it only
        // outside the tutorial.
        if (!isTutorial)
        {
            SoundPlayer.RemoveVoice(SoundPlayer.CharaId.metis);
        }
        // The statics are reset so that the next entry to the scene starts with no tutorial and no
        // forced tab.
        isTutorial = false;
        forcusLayoutType = QmaEnums.GachaLayoutType.All;

        SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = true;
        base.Exit();
    }

    /// <summary>
    /// 日数を文字列で取得する
    /// </summary>
    public static string GetStrTimeLimit(TimeSpan span)
    {
        // Spans of 365 days or more return null. Days are shown with hours. Minutes appear only
        // when the span is under a day, and seconds only when it is also under an hour. Examples:
        // 2d 5h 30m gives "2日5時間", 3h 20m gives "3時間20分", 5m 7s gives "5分7秒", and a zero span
        // gives "0秒".
        string timeStr = String.Empty;
        if (span.Days >= 365)
        {
            return (null);
        }
        if (span.Days > 0)
        {
            timeStr += span.Days.ToString() + "日";
        }
        if (span.Hours > 0)
        {
            timeStr += span.Hours.ToString() + "時間";
        }
        if (span.Days == 0)
        {
            if (span.Minutes > 0)
            {
                timeStr += span.Minutes.ToString() + "分";
            }
            if (span.Hours == 0)
            {
                timeStr += span.Seconds.ToString() + "秒";
            }
        }
        return (timeStr);
    }

    /// <summary>
    /// The dialog is skipped only when the draw is free and the fragment storage has room for num
    /// more. A free draw into storage that is too full still asks. On Yes, or when skipped, the
    /// exec request is sent, and a failed request leaves through Exit.
    /// </summary>
    private IEnumerator CoDialog(Gacha.ExecParam execParam)
    {
        bool exec = false;
        QmaUserInstanceData userData = ResponseCacheBase<UserDataCache>.Instance.Get();
        int numFragments = ResponseCacheBase<FragmentsCache>.Instance.List.Count;
        if ((execParam.cost == 0) &&
            (userData.FragmentsTrunkSize >= numFragments + execParam.num))
        {
            exec = true;
        }
        else
        {
            string str = String.Empty;
            if (execParam.cost > 0)
            {
                // Paid message: GACHA_CONFIRM is filled with the count, the cost name and the
                // cost, followed by the owned amount before and after. Example: costBefore 300 and
                // cost 50 show 300 → 250, with the new amount in red.
                str = String.Format(Master.StringAccessor.Get("GACHA_CONFIRM"), execParam.num, execParam.costName, execParam.cost.ToString() + execParam.costUnitName);

                str += "\n\n所持" + execParam.costName;
                str += "\n" + execParam.costBefore.ToString() + execParam.costUnitName + " → <color=#ff0000ff>" + (execParam.costBefore - execParam.cost).ToString() + "</color>" + execParam.costUnitName;
            }
            else 
            {
                str = String.Format(Master.StringAccessor.Get("GACHA_CONFIRM_FREE"), execParam.num);
            }

            if (userData.FragmentsTrunkSize < numFragments + execParam.num)
            {
                // Cast to int before subtracting, so storage that is already over its size gives a
                // negative count rather than wrapping. Example: size 200, 195 held and num 10 need
                // 205 slots, so the warning says 5 remain.
                int remainNum = (int)userData.FragmentsTrunkSize - numFragments;
                str += "\n\n";
                str += String.Format(Master.StringAccessor.Get("GACHA_WARN_NUM"), remainNum);
            }

            Dialog dialog = Dialog.Create(gameObject);
            dialog.SetTitle(Dialog.Title.Confirm);
            dialog.SetMessage(
                str
            );
            dialog.AddButtonSetYesNo(
                null,
                null
            );

            // Under Update's stepping, each pass of this loop lasts one frame until a button is
            // chosen.
            while (!dialog.IsSelected())
            {
                yield return new WaitForEndOfFrame();
            }

            if (dialog.GetSelectedButton() == Dialog.Button.Yes)
            {
                exec = true;
            }
        }

        if (exec)
        {
            // Must be set before the request because execCallback copies it into the result
            // arguments and reads its layout type.
            m_execParam = execParam;
            List<ulong> mixer_serial_id_list = new List<ulong>();
            mixer_serial_id_list.Add(0);
            GameRequest.Gacha.Exec(execParam.gachaId, mixer_serial_id_list, execCallback, null, delegate(RequestParameter _parameter)
            {
                Exit();
                return;
            });
        }

        yield return null;
    }

    /// <summary>
    /// Notice with GACHA_CONFIRM_NG and a single OK button; it ends once the button is pressed.
    /// </summary>
    private IEnumerator CoDialogNg(uint gachaId)
    {
        Dialog dialog = Dialog.Create(gameObject);
        dialog.SetTitle(Dialog.Title.Confirm);
        dialog.SetMessage(
            Master.StringAccessor.Get("GACHA_CONFIRM_NG")
        );
        dialog.AddButtonSetOK(null);

        while (!dialog.IsSelected())
        {
            yield return new WaitForEndOfFrame();
        }

        yield return null;
    }

    /// <summary>
    /// Shown when the player lacks stones. Yes opens ShopGem as a sub-scene. ShopGem's end goes to
    /// OnSceneResultEndCallback, which finds no GachaResult return and only waits for refresh, and
    /// OnSceneComeback refetches the list.
    /// </summary>
    private IEnumerator CoDialogNgShopGem(uint gachaId)
    {
        Dialog dialog = Dialog.Create(gameObject);
        dialog.SetTitle(Dialog.Title.Confirm);
        dialog.SetMessage(
                    Master.StringAccessor.Get("GACHA_WARN_SHOP")
                );
        dialog.AddButtonSetYesNo(
                    null,
                    null
                );

        while (!dialog.IsSelected())
        {
            yield return new WaitForEndOfFrame();
        }

        if (dialog.GetSelectedButton() == Dialog.Button.Yes)
        {
            AddSubScene("ShopGem", null, OnSceneResultEndCallback);
        }

        yield return null;
    }

    /// <summary>
    /// Queued by CallChangeAvtive when no tab matches the requested layout. The coroutine does not
    /// wait for a press; the OK button itself calls Exit.
    /// </summary>
    private IEnumerator CoDialogNgLayout()
    {
        Dialog dialog = Dialog.Create(gameObject);
        dialog.SetTitle(Dialog.Title.Confirm);
        dialog.SetMessage(
            Master.StringAccessor.Find("GACHA_LAYOUT_NG").str
        );
        dialog.AddButtonSetOK(delegate()
        {
            Exit();
        });

        yield return null;
    }

    /// <summary>
    /// Example: "html/prob/1.html" loses every "html/" and becomes the cached webview base followed
    /// by "prob/1.html". It opens full screen under the title 詳細 and finishes only after the close
    /// callback sets bOk.
    /// </summary>
    private IEnumerator CoDialogDetailWebView(string url)
    {
        bool bOk = false;
        string url3 = url.Replace("html/", string.Empty);

        string webview = ResponseCacheBase<ServerURLCache>.Instance.Get().webview;
        string url2 = webview + url3;

        SingletonBehaviour<WebviewManager>.Instance.Open(url2, "詳細", WebviewManager.WindowType.FullScreen, () => { bOk = true;  });
        

        yield return new WaitWhile(() => { return bOk == false; });

        yield return null;
    }

    /// <summary>
    /// In the tutorial this waits for the wipe and leaves the scene. Otherwise it waits until each
    /// list has finished the refresh that execCallback requested, then wipes out.
    /// </summary>
    private IEnumerator CoWaitUpdateResult()
    {
        if (isTutorial)
        {
            yield return ScreenInfo.WaitWipe();
            Exit();
            yield return null;
        }
        else
        {
            if (m_gachaList.Count > 0)
            {
                foreach (GachaList2 list in m_gachaList)
                {
                    yield return new WaitWhile(() => { return list.isFinishUpdateGachaList() == false; });
                }
            }

            ScreenInfo.WipeOut();
            yield return ScreenInfo.WaitWipe();

            yield return null;
        }
    }

    /// <summary>
    /// Handles the end of both GachaResult and ShopGem. Only a GachaResult return with gachaId
    /// above 0, outside the tutorial, draws again at once with the returned parameters. Every other
    /// case, ShopGem included, just waits for the refresh and wipes out.
    /// </summary>
    private void OnSceneResultEndCallback(UserData _userData)
    {
        GachaResult.SceneReturn ret = _userData.sceneReturn as GachaResult.SceneReturn;
        if (ret != null && ret.ExecParam.gachaId>0 && isTutorial == false)
        {
            m_execParam = ret.ExecParam;
            List<ulong> mixer_serial_id_list = new List<ulong>();
            mixer_serial_id_list.Add(0);
            GameRequest.Gacha.Exec(ret.ExecParam.gachaId, mixer_serial_id_list, execCallback, null, delegate(RequestParameter _parameter)
            {
                Exit();
                return;
            });
        }
        else
        {
            StartCoroutine(CoWaitUpdateResult());
        }
    }

    /// <summary>
    /// Rebuilt from scratch in each execCallback and handed to GachaResult by CoWaitResult.
    /// </summary>
    private GachaResult.SceneArgs m_sceneArgResult = new GachaResult.SceneArgs();

    /// <summary>
    /// Waits for the wipe still running from execCallback before adding GachaResult.
    /// </summary>
    private IEnumerator CoWaitResult()
    {
        yield return ScreenInfo.WaitWipe();
        AddSubScene("GachaResult", m_sceneArgResult, OnSceneResultEndCallback);
        yield return null;
    }

    /// <summary>
    /// Holds the draw in flight: set before each exec request, read by execCallback and set to null
    /// at its end.
    /// </summary>
    private Gacha.ExecParam m_execParam;

    /// <summary>
    /// GachaProduct has ended; the result step goes through m_coDialog and replaces whatever it
    /// held.
    /// </summary>
    private void OnSceneEndCallback(UserData _userData)
    {
        m_coDialog = CoWaitResult();
    }

    /// <summary>
    /// On an error reply the error dialog is shown and the method returns, so no sub-scene opens
    /// and m_execParam keeps its value.
    /// </summary>
    private void execCallback(RequestParameter _parameter)
    {
        #region Error

        bool is_error = QmaRequest.IsErrorResponse(_parameter);
        if (is_error)
        {
            Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK(null);
            {
                return;
            }
        }
        #endregion

        // The same reward objects go into both the GachaProduct arguments and the GachaResult
        // arguments.
        GachaProduct.SceneArgs arg = new GachaProduct.SceneArgs();
        m_sceneArgResult = new GachaResult.SceneArgs();
        m_sceneArgResult.numGift = 0;
        m_sceneArgResult.ExecParam = m_execParam;
        m_sceneArgResult.isTutorial = isTutorial;
        // The result is copied into a Hashtable; a result that is not a dictionary skips all
        // parsing, and GachaProduct still opens with empty lists.
        if (_parameter.Response["result"] is IDictionary)
        {
            IDictionary dic = new Hashtable(_parameter.Response["result"] as IDictionary);
            if (dic.Contains("reward_list"))
            {
                IList rewardlist = dic["reward_list"] as IList;
                for (int i = 0; i < rewardlist.Count; i++)
                {
                    Dictionary<string, object> item = rewardlist[i] as Dictionary<string, object>;
                    QmaRewardInstanceData t = new QmaRewardInstanceData();
                    t.Parse(item);

                    // Fragments become FragmentsParam entries, characters become ids in
                    // listOpenChara, and every other category becomes an ExtraParam.
                    if (t.Category == QmaEnums.ItemCategory.Fragments)
                    {
                        Gacha.FragmentsParam param = new Gacha.FragmentsParam();
                        param.id = t.Id;
                        param.serial = t.ExId;
                        param.isNew = t.IsNew;
                        param.isDirect = t.IsDirect;
                        param.rarity_first = t.PerformanceBefore;
                        param.rarity_after = t.PerformanceAfter;

                        // isPresent is the inverse of IsDirect. Each non-direct fragment also adds
                        // to numGift; example: 10 rewards with 3 non-direct fragments give numGift
                        // 3.
                        if (t.IsDirect == false)
                        {
                            param.isPresent = true;
                        }
                        else
                        {
                            param.isPresent = false;
                        }

                        if (t.IsDirect == false)
                        {
                            m_sceneArgResult.numGift += 1;
                        }

                        arg.fragmentsParamList.Add(param);
                        m_sceneArgResult.fragmentsParamList.Add(param);
                    }
                    else if (t.Category == QmaEnums.ItemCategory.Chara)
                    {
                        m_sceneArgResult.listOpenChara.Add((QmaEnums.CharaId)t.Id);
                    }
                    else
                    {
                        Gacha.ExtraParam param = new Gacha.ExtraParam();

                        param.category = t.Category;
                        param.id = t.Id;
                        param.num = t.Num;
                        param.serial = t.ExId;
                        param.isNew = t.IsNew;
                        param.isDirect = t.IsDirect;

                        if (t.IsDirect == false)
                        {
                            param.isPresent = true;
                        }
                        else
                        {
                            param.isPresent = false;
                        }

                        param.exParam = t.ExParam;

                        arg.ExtraParamList.Add(param);
                        m_sceneArgResult.ExtraParamList.Add(param);
                    }
                }
            }

            //連続ガチャ再抽選
            if (dic.Contains("retry"))
            {
                // Every value under retry/data/add/result is a list of fragment ids. Each id
                // becomes a FragmentsParam that is not new, not a present and not direct, with its
                // rarity taken from the master table for both before and after.
                IDictionary<string, object> retry = dic["retry"] as Dictionary<string, object>;
                if (retry.ContainsKey("data"))
                {
                    Dictionary<string, object> data = retry["data"] as Dictionary<string, object>;
                    if (data.ContainsKey("add"))
                    {
                        Dictionary<string, object> add = data["add"] as Dictionary<string, object>;
                        if (add.ContainsKey("result"))
                        {
                            Dictionary<string, object> result = add["result"] as Dictionary<string, object>;
                            foreach (KeyValuePair<string, object> kvp in result)
                            {
                                IList fragments = kvp.Value as IList;
                                foreach (object fragment in fragments)
                                {
                                    Gacha.FragmentsParam param = new Gacha.FragmentsParam();
                                    param.id = uint.Parse(fragment + "");
                                    QmaTableTypes.FragmentsDetail fd = Master.FragmentsAccessor.Find(param.id);
                                    param.serial = 0;
                                    param.isNew = false;
                                    param.rarity_first = fd.rarity;
                                    param.rarity_after = fd.rarity;
                                    param.isDirect = false;
                                    param.isPresent = false;
                                    arg.fragmentsParamList.Add(param);

                                    m_sceneArgResult.fragmentsParamList.Add(param);
                                }
                            }
                        }
                    }
                }
            }

            //連続ガチャ再抽選
            if (dic.Contains("next_data"))
            {
                // item_num replaces the draw count. consume_cost replaces the cost, except for
                // Item cost categories, where the cost is set to the new count. These values reach
                // GachaResult through m_sceneArgResult.
                IDictionary<string, object> next_data = dic["next_data"] as Dictionary<string, object>;
                if (next_data.ContainsKey("item_num"))
                {
                    uint itemNum = uint.Parse(next_data["item_num"] + "");
                    m_sceneArgResult.ExecParam.num = itemNum;
                }
                if (next_data.ContainsKey("consume_cost"))
                {
                    uint costNum = uint.Parse(next_data["consume_cost"] + "");
                    if (m_sceneArgResult.ExecParam.costCategory != QmaEnums.ItemCategory.Item)
                    {
                        m_sceneArgResult.ExecParam.cost = uint.Parse(next_data["consume_cost"] + "");
                    }
                    else
                    {
                        m_sceneArgResult.ExecParam.cost = m_sceneArgResult.ExecParam.num;//日数分
                    }
                }

            }
        }

        // Outside the tutorial the counts are reread and every layout is fetched again;
        // CoWaitUpdateResult waits for that refresh.
        if (isTutorial == false)
        {
            updateUserData();
            updateGachaList(m_execParam.gachaLayoutType, false);
        }

        

        m_execParam = null;

        // The black wipe covers the screen while GachaProduct is added. CoWaitResult and
        // CoWaitUpdateResult later wait on this wipe or clear it.
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        AddSubScene("GachaProduct", arg, OnSceneEndCallback);
    }

    /// <summary>
    /// Takes the script and clears the field first so Update cannot start a second run. It plays
    /// every cut, stores the chosen parameters and queues the tutorial draw.
    /// </summary>
    private IEnumerator CoExecTutorial(Gacha.ExecParam execParam)
    {
        TutorialScript script = m_tutorialScript;
        m_tutorialScript = null;
        yield return script.CoPlayCutAll();
        m_execParam = execParam;
        m_coDialog = CoDoGachaTutorial();
        yield return null;
    }

    /// <summary>
    /// Queued at the end of Start to uncover the screen.
    /// </summary>
    public IEnumerator CoWaitWipe()
    {
        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();
    }

    /// <summary>
    /// The draw request is sent and the tutorial instance is destroyed straight away, without
    /// waiting for the reply.
    /// </summary>
    public IEnumerator CoDoGachaTutorial()
    {
        yield return Utils.CoTouchBreakWait(1f);
        ////ガチャ
        List<ulong> mixer_serial_id_list = new List<ulong>();
        mixer_serial_id_list.Add(0);
        GameRequest.Gacha.Exec(m_execParam.gachaId, mixer_serial_id_list, execCallback, null, delegate(RequestParameter _parameter)
        {
            Exit();
            return;
        });
        TutorialScript.DestroyInstance();
        yield return null;
    }

    /// <summary>
    /// Opens ShopGem directly, with no lock check and no sound.
    /// </summary>
    public void CallSceneShopGem()
    {
        AddSubScene("ShopGem", null, OnSceneResultEndCallback);
    }

    /// <summary>
    /// The selection sound plays even when a dialog is already running; in that case the new dialog
    /// is not queued.
    /// </summary>
    public void CallCoDialog(Gacha.ExecParam execParam)
    {
        if (m_flagLock)
        {
            return;
        }

        SoundPlayer.PlaySe("SD_MODE_SELECT");

        if (m_coDialog == null)
        {
            m_coDialog = CoDialog(execParam);
        }
    }

    public void CallCoDialogNgShopGem(uint gachaId)
    {
        if (m_flagLock)
        {
            return;
        }

        SoundPlayer.PlaySe("SD_MODE_SELECT");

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

        SoundPlayer.PlaySe("SD_MODE_SELECT");

        if (m_coDialog == null)
        {
            m_coDialog = CoDialogDetailWebView(url);
        }
    }

    /// <summary>
    /// Choosing the tab already shown does nothing except play the sound. Otherwise the new tab is
    /// recorded, the matching list is made active and all other lists are made inactive.
    /// </summary>
    public void CallChangeAvtive(QmaEnums.GachaLayoutType gachaLayoutType, bool isSe = true)
    {
        if (m_flagLock)
        {
            return;
        }

        if (isSe)
        {
            SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        }

        if (m_gachaLayoutTypeNow != gachaLayoutType)
        {
            m_gachaLayoutTypeNow = gachaLayoutType;
            bool flag = false;
            foreach (GachaList2 list in m_gachaList)
            {
                if (list.GetGachaLayoutType() == gachaLayoutType)
                {
                    if (list.active == false)
                    {
                        list.active = true;
                        flag = true;
                    }
                }
                else
                {
                    list.active = false;
                }
            }
            // flag is set only when a matching list was inactive and became active. Example:
            // asking for Event when no Event list exists deactivates every list and queues the
            // error dialog, whose OK exits.
            if (flag == false)
            {
                m_coDialog = CoDialogNgLayout();
            }
        }
    }

    /// <summary>
    /// Lets the lists block every Call* entry, for example while one of them is busy.
    /// </summary>
    public void SetFlagLock(bool flag)
    {
        m_flagLock = flag;
    }

    /// <summary>
    /// Parses one layout entry. title_img is stored and, after the loop, copied to every LayoutList
    /// built here. Each layout_kind value becomes one LayoutList with the given layout type.
    /// user_start_time and user_end_time are read after start_time and end_time, so they take
    /// precedence when present.
    /// </summary>
    List<Gacha.LayoutList> InitGachaListInfoBase(object list, QmaEnums.GachaLayoutType layoutType)
    {
        List<Gacha.LayoutList> retList = new List<Gacha.LayoutList>();

        string imgPath = ResponseCacheBase<ServerURLCache>.Instance.Get().ImgPath;

        string titleImage = null;

        IDictionary<string, object> dictionary = list as Dictionary<string, object>;
        foreach (KeyValuePair<string, object> p in dictionary)
        {
            if (p.Key == "title_img")
            {
                titleImage = p.Value.ToString();
                continue;
            }
            if (p.Key == "layout_kind")
            {
                IDictionary<string, object> dictionary2 = p.Value as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> q in dictionary2)
                {
                    Gacha.LayoutList info = new Gacha.LayoutList();

                    IDictionary<string, object> dictionary3 = q.Value as Dictionary<string, object>;

                    info.layoutType = layoutType;
                    if (dictionary3.ContainsKey("layout_group_id"))
                    {
                        info.layoutGroupId = int.Parse(dictionary3["layout_group_id"] + "");
                    }
                    if (dictionary3.ContainsKey("info_id"))
                    {
                        info.infoId = int.Parse(dictionary3["info_id"] + "");
                    }

                    info.image = null;
                    if (dictionary3.ContainsKey("banner_image_path_name"))
                    {
                        object ret = String.Empty;
                        if (dictionary3.TryGetValue("banner_image_path_name", out ret) == true)
                        {
                            if (ret != null)
                            {
                                info.bannerImagePathName = ret.ToString();
                                info.image = QmaNetDownloadRawImage.CreatePath(imgPath, info.bannerImagePathName);
                            }
                        }
                    }


                    info.detailUrl = null;
                    // bDiscount makes the first non-step entry append layout_group_id to detailUrl
                    // only once per layout.
                    bool bDiscount = false;
                    if (dictionary3.ContainsKey("prob_page_url"))
                    {
                        string url = dictionary3["prob_page_url"].ToString();
                        info.detailUrl = url;
                        info.detailUrlDiscount = url;
                        bDiscount = false;
                    }
                    if (dictionary3.ContainsKey("comment"))
                    {
                        info.comment = dictionary3["comment"].ToString();
                    }
                    if (dictionary3.ContainsKey("start_time"))
                    {
                        info.startTime = DateTime.Parse(dictionary3["start_time"].ToString());
                    }
                    if (dictionary3.ContainsKey("end_time"))
                    {
                        info.endTime = DateTime.Parse(dictionary3["end_time"].ToString());
                    }
                    if (dictionary3.ContainsKey("user_start_time"))
                    {
                        info.startTime = DateTime.Parse(dictionary3["user_start_time"].ToString());
                    }
                    if (dictionary3.ContainsKey("user_end_time"))
                    {
                        info.endTime = DateTime.Parse(dictionary3["user_end_time"].ToString());
                    }
                    
                    info.recommendList = new List<Gacha.RecommendInfo>();
                    IList gacha_list = dictionary3["gacha_list"] as IList;

                    info.gacha_list = new List<Gacha.GachaListInfo>();
                    if (gacha_list != null)
                    {
                        foreach (object item2 in gacha_list)
                        {
                            Gacha.GachaListInfo infotemp = new Gacha.GachaListInfo();

                            Dictionary<string, object> gacha_info = item2 as Dictionary<string, object>;

                            if (gacha_info.ContainsKey("gacha_id"))
                            {
                                infotemp.gachaId = uint.Parse(gacha_info["gacha_id"] + "");
                            }
                            if (gacha_info.ContainsKey("name"))
                            {
                                infotemp.name = gacha_info["name"].ToString();
                            }

                            infotemp.comment = null;
                            if (gacha_info.ContainsKey("comment"))
                            {
                                infotemp.comment = gacha_info["comment"].ToString();
                            }

                            if (gacha_info.ContainsKey("item_num"))
                            {
                                infotemp.itemNum = uint.Parse(gacha_info["item_num"] + "");
                            }

                            if (gacha_info.ContainsKey("cost_type"))
                            {
                                int ret = int.Parse(gacha_info["cost_type"] + "");
                                infotemp.costType = (QmaEnums.GachaCostType)ret;
                            }

                            if (gacha_info.ContainsKey("cost"))
                            {
                                infotemp.cost = uint.Parse(gacha_info["cost"] + "");
                            }

                            if (gacha_info.ContainsKey("is_limit"))
                            {
                                infotemp.isLimit = bool.Parse(gacha_info["is_limit"] + "");
                            }

                            if (gacha_info.ContainsKey("limit_type"))
                            {
                                infotemp.limitType = int.Parse(gacha_info["limit_type"] + "");
                            }

                            if (gacha_info.ContainsKey("limit_num"))
                            {
                                infotemp.limitNum = int.Parse(gacha_info["limit_num"] + "");
                            }
                            // Icons are chosen by cost type first and then by layout; the ids here
                            // are fixed. For Ticket layouts the server's cost is the ticket's item
                            // id and the real cost becomes item_num. Example: cost 7 and item_num
                            // 1 give iconId 7 and cost 1. Other layouts leave the icon fields
                            // unset.
                            if (infotemp.costType == QmaEnums.GachaCostType.Stone)
                            {
                                infotemp.iconCategoryType = QmaEnums.ItemCategory.Stone;
                                infotemp.iconId = 1;
                                infotemp.iconName = Master.ItemAccessor.Find(infotemp.iconId).name;
                                infotemp.iconUnitName = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
                            }
                            else if (infotemp.costType == QmaEnums.GachaCostType.Paid)
                            {
                                infotemp.iconCategoryType = QmaEnums.ItemCategory.Stone;
                                infotemp.iconId = 1;
                                infotemp.iconName = Master.StringAccessor.Get("GACHA_STONE_PAY");
                                infotemp.iconUnitName = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
                            }
                            else if (info.layoutType == QmaEnums.GachaLayoutType.Kiseki)
                            {
                                infotemp.iconCategoryType = QmaEnums.ItemCategory.GachaPoint;
                                infotemp.iconId = 50;
                                infotemp.iconName = Master.ItemAccessor.Find(infotemp.iconId).name;
                                infotemp.iconUnitName = Master.StringAccessor.Get("GACHA_ITEM_UNIT1");
                            }
                            else if (info.layoutType == QmaEnums.GachaLayoutType.Ticket)
                            {
                                infotemp.iconCategoryType = QmaEnums.ItemCategory.Item;
                                infotemp.iconId = infotemp.cost;
                                infotemp.iconName = Master.ItemAccessor.Find(infotemp.iconId).name;
                                infotemp.iconUnitName = Master.StringAccessor.Get("GACHA_ITEM_UNIT2");
                                infotemp.cost = infotemp.itemNum;
                            }
                            else
                            {
                            }


                            // Uses m_exchangeList and the cached counts, so updateTicketData and
                            // updateUserData must have run before parsing; for a ticket this looks
                            // up the item count by iconId.
                            infotemp.havePoint = getHavePoint(infotemp.costType, infotemp.iconId);

                            infotemp.isInteractable = false;
                            infotemp.ngTypeDialog = Gacha.NgType.None;

                            // Step gachas clear detailUrl and append layout_group_id to the
                            // discount URL. Example: prob_page_url "p.html", group 12 and one step
                            // entry give detailUrl null and a discount URL of
                            // "p.html?layout_group_id=12". A layout with only non-step entries
                            // gets that suffix on detailUrl and a null discount URL instead.
                            if (gacha_info.ContainsKey("step_info_list"))
                            {
                                Dictionary<string, object> step_info_list = gacha_info["step_info_list"] as Dictionary<string, object>;

                                if (step_info_list.ContainsKey("now_step"))
                                {
                                    infotemp.nowStep = int.Parse(step_info_list["now_step"] + "");
                                }

                                if (step_info_list.ContainsKey("max_step"))
                                {
                                    infotemp.maxStep = int.Parse(step_info_list["max_step"] + "");
                                }

                                if (step_info_list.ContainsKey("all_cost"))
                                {
                                    infotemp.allCost = new List<uint>();

                                    IList all_cost = step_info_list["all_cost"] as IList;

                                    if (all_cost != null)
                                    {
                                        foreach (object item3 in all_cost)
                                        {
                                            Dictionary<string, object> item_cost = item3 as Dictionary<string, object>;

                                            if (item_cost.ContainsKey("cost"))
                                            {
                                                infotemp.allCost.Add(uint.Parse(item_cost["cost"] + ""));
                                            }
                                        }
                                    }
                                }
                                info.detailUrl = null;
                                if (info.detailUrlDiscount != null)
                                {
                                    info.detailUrlDiscount = info.detailUrlDiscount + "?layout_group_id=" + info.layoutGroupId;
                                }
                            }
                            else
                            {
                                if (bDiscount == false)
                                {
                                    info.detailUrlDiscount = null;
                                    if (info.detailUrl != null)
                                    {
                                        info.detailUrl = info.detailUrl + "?layout_group_id=" + info.layoutGroupId;
                                        bDiscount = true;
                                    }
                                }
                            }

                            info.gacha_list.Add(infotemp);
                        }
                    }

                    retList.Add(info);
                }
            }
        }

        if (titleImage != null)
        {
            foreach (Gacha.LayoutList item in retList)
            {
                item.titleImagePathName = titleImage;
                item.image_title = QmaNetDownloadRawImage.CreatePath(imgPath, item.titleImagePathName);
            }
        }

        return retList;
    }

    /// <summary>
    /// Replaces m_exchangeList on every reply. Only user_data keys that parse as unsigned integers
    /// become item ids. Example: {"15": 3} gives one entry, id 15 with count 3. A reply without
    /// user_data leaves the list empty.
    /// </summary>
    private void updateTicketData(RequestParameter _parameter)
    {
        object temp = Utils.FindDictionaryValueNested((IDictionary)_parameter.Response["result"], "user_data");
        m_exchangeList = new List<ExchangeInfo>();
        if (temp != null)
        {
            IDictionary<string, object> dictionary = temp as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> p in dictionary)
            {
                uint id;
                bool ret = uint.TryParse(p.Key, out id);
                if (ret == true)
                {
                    ExchangeInfo info = new ExchangeInfo();
                    info.itemCategoryType = QmaEnums.ItemCategory.Item;
                    info.itemId = id;
                    info.itemNum = uint.Parse(p.Value.ToString());

                    m_exchangeList.Add(info);
                }
            }
        }
    }

    /// <summary>
    /// Same as InitGachaListInfo, but it starts from the path gacha/layout_list/0 of the result.
    /// </summary>
    List<Gacha.LayoutList> InitGachaListInfo2(RequestParameter _parameter, QmaEnums.GachaLayoutType layoutType)
    {
        List<Gacha.LayoutList> retList = new List<Gacha.LayoutList>();

        object temp = Utils.FindDictionaryValueNested((IDictionary)_parameter.Response["result"], "gacha/layout_list/0");

        string imgPath = ResponseCacheBase<ServerURLCache>.Instance.Get().ImgPath;

        if (temp != null)
        {
            IDictionary<string, object> dictionary = temp as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> p in dictionary)
            {
                if (layoutType == QmaEnums.GachaLayoutType.All)
                {
                    retList.AddRange(InitGachaListInfoBase(p.Value, (QmaEnums.GachaLayoutType)int.Parse(p.Key)));
                }
                else
                {
                    retList.AddRange(InitGachaListInfoBase(p.Value, layoutType));
                }
            }
        }

        return retList;
    }

    /// <summary>
    /// With All, each key under gacha/layout_list is parsed as the layout type number of its value;
    /// example: key "3" gives layout type 3. Any other layoutType labels every entry with that
    /// type.
    /// </summary>
    List<Gacha.LayoutList> InitGachaListInfo(RequestParameter _parameter, QmaEnums.GachaLayoutType layoutType)
    {
        List<Gacha.LayoutList> retList = new List<Gacha.LayoutList>();

        object temp = Utils.FindDictionaryValueNested((IDictionary)_parameter.Response["result"], "gacha/layout_list");

        string imgPath = ResponseCacheBase<ServerURLCache>.Instance.Get().ImgPath;

        if (temp != null)
        {
            IDictionary<string, object> dictionary = temp as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> p in dictionary)
            {
                if (layoutType == QmaEnums.GachaLayoutType.All)
                {
                    retList.AddRange(InitGachaListInfoBase(p.Value, (QmaEnums.GachaLayoutType)int.Parse(p.Key)));
                }
                else
                {
                    retList.AddRange(InitGachaListInfoBase(p.Value, layoutType));
                }
            }
        }

        return retList;
    }

    /// <summary>
    /// Mixer and Test are always hidden. The tutorial also hides Event, Kiseki, Opening, Stone and
    /// Ticket, and outside it the Tutorial layout is hidden.
    /// </summary>
    private List<QmaEnums.GachaLayoutType> GetIgnoreLayoutList()
    {
        var ignoreList = new List<QmaEnums.GachaLayoutType>();
        ignoreList.Add(QmaEnums.GachaLayoutType.Mixer);
        ignoreList.Add(QmaEnums.GachaLayoutType.Test);

        if (isTutorial)
        {
            ignoreList.Add(QmaEnums.GachaLayoutType.Event);
            ignoreList.Add(QmaEnums.GachaLayoutType.Kiseki);
            ignoreList.Add(QmaEnums.GachaLayoutType.Opening);
            ignoreList.Add(QmaEnums.GachaLayoutType.Stone);
            ignoreList.Add(QmaEnums.GachaLayoutType.Test);
            ignoreList.Add(QmaEnums.GachaLayoutType.Ticket);
        }
        else
        {
            ignoreList.Add(QmaEnums.GachaLayoutType.Tutorial);
        }

        return ignoreList;
    }

    /// <summary>
    /// Refresh reply. Errors and gacha maintenance show a dialog whose OK exits. Counts and ticket
    /// data are updated before parsing so havePoint is current. Each existing list receives only
    /// its own non-ignored layouts, and a list with no entries keeps its old data. No new tabs are
    /// created here, so a layout type first seen in a refresh gets no tab.
    /// </summary>
    void GachaListCallback(RequestParameter _parameter, QmaEnums.GachaLayoutType layouttype, bool reDisp)
    {
        #region Error
        bool is_error = QmaRequest.IsErrorResponse(_parameter);
        if (is_error)
        {
            Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK(delegate ()
            {
                Exit();
            });
            {
                return;
            }
        }

        if (QmaRequest.IsPartialMaintenance(_parameter, QmaRequest.PartialMaintenanceType.Gacha))
        {
            Dialog dialog = QmaRequest.CreatePartialMaintenanceDialogWithoutCanvas(_parameter);
            dialog.AddButtonSetOK(delegate ()
            {
                Exit();
            });
            return;
        }
        #endregion

        updateUserData();
        updateTicketData(_parameter);

        List<Gacha.LayoutList> retList = InitGachaListInfo(_parameter, layouttype);
        var ignoreList = GetIgnoreLayoutList();

        foreach (GachaList2 obj in m_gachaList)
        {
            List<Gacha.LayoutList> list = new List<Gacha.LayoutList>();
            foreach (Gacha.LayoutList info in retList)
            {
                if (ignoreList.Contains(info.layoutType))
                {
                    continue;
                }

                if (obj.GetGachaLayoutType() == info.layoutType)
                {
                    list.Add(info);
                }
            }
            if (list.Count > 0)
            {
                obj.updateGachaList(list);
            }

            // With reDisp set, only the tab currently shown is asked to redisplay.
            if (reDisp && m_gachaLayoutTypeNow == obj.GetGachaLayoutType())
            {
                obj.updateReDisp();
            }
        }
    }

    /// <summary>
    /// First reply. It creates one tab per distinct non-ignored layout type, in the order each type
    /// first appears, fills the tabs and sets m_flagFirstSetup, which releases Start. Errors and
    /// maintenance return before that flag is set.
    /// </summary>
    void InitGachaListCallback(RequestParameter _parameter)
    {
        #region Error
        bool is_error = QmaRequest.IsErrorResponse(_parameter);
        if (is_error)
        {
            Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK(delegate ()
            {
                Exit();
            });
            return;
        }

        if (QmaRequest.IsPartialMaintenance(_parameter, QmaRequest.PartialMaintenanceType.Gacha))
        {
            Dialog dialog = QmaRequest.CreatePartialMaintenanceDialogWithoutCanvas(_parameter);
            dialog.AddButtonSetOK(delegate ()
            {
                Exit();
            });
            return;
        }
        #endregion

        updateTicketData(_parameter);

        List<Gacha.LayoutList> retList = InitGachaListInfo(_parameter, QmaEnums.GachaLayoutType.All);

        // The prefab is made active only while cloning so the copies start active, then it is
        // hidden again.
        m_gachaListPrefab.gameObject.SetActive(true);

        List<QmaEnums.GachaLayoutType> layoutTypeList = new List<QmaEnums.GachaLayoutType>();

        var ignoreList = GetIgnoreLayoutList();

        foreach (Gacha.LayoutList info in retList)
        {
            if (ignoreList.Contains(info.layoutType))
            {
                continue;
            }

            if(layoutTypeList.Contains(info.layoutType) == false)
            {
                layoutTypeList.Add(info.layoutType);
            }
        }

        foreach (var layoutType in layoutTypeList)
        {
            GameObject gameObj = Instantiate(m_gachaListPrefab.gameObject);
            gameObj.SetActive(true);
            gameObj.transform.SetParent(m_transformButtonParent, false);
            GachaList2 list = gameObj.transform.GetComponent<GachaList2>();
            list.Init(layoutType, false, this, m_gachaInfo, m_gachaInfoBanner, m_gachaInfoTicket, m_gachaLink);
            m_gachaList.Add(list);
        }

        m_gachaListPrefab.gameObject.SetActive(false);

        foreach (GachaList2 obj in m_gachaList)
        {
            List<Gacha.LayoutList> list = new List<Gacha.LayoutList>();
            foreach (Gacha.LayoutList info in retList)
            {
                if (ignoreList.Contains(info.layoutType))
                {
                    continue;
                }

                if (obj.GetGachaLayoutType() == info.layoutType)
                {
                    list.Add(info);
                }
                foreach (var item in info.gacha_list)
                {
                    // Any non-ignored entry with cost 0, no limit and itemNum above 0 marks its
                    // layout as the free layout; the last one found wins, whichever tab is being
                    // filled.
                    if(item.cost == 0 && item.isLimit == false && item.itemNum > 0)
                    {
                        m_freeLayoutType = info.layoutType;
                    }
                }

            }
            if (list.Count > 0)
            {
                obj.updateGachaList(list);
            }
        }

        m_gachaMarquee.Init(m_gachaWindow);

        m_flagFirstSetup = true;
    }

    /// <summary>
    /// All until the first CallChangeAvtive, so the first real tab choice always counts as a
    /// change.
    /// </summary>
    private QmaEnums.GachaLayoutType m_gachaLayoutTypeNow = QmaEnums.GachaLayoutType.All;

    /// <summary>
    /// Always refetches and parses every layout, since the callback is given All whatever
    /// layoutType is.
    /// </summary>
    private void updateGachaList(QmaEnums.GachaLayoutType layoutType, bool reDisp)
    {
        GameRequest.Gacha.GachaList(0, delegate(RequestParameter _parameter)
        {
            GachaListCallback(_parameter, QmaEnums.GachaLayoutType.All, reDisp);
            return;
        }, null, close);
    }

    /// <summary>
    /// The first list request; its reply builds the tabs instead of only updating them.
    /// </summary>
    private void InitGachaList()
    {
        GameRequest.Gacha.GachaList(0, delegate(RequestParameter _parameter)
        {
            InitGachaListCallback(_parameter);
            return;
        }, null, close);
    }

    /// <summary>
    /// Parent under which every cloned GachaList2 is placed.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    RectTransform m_transformButtonParent;

    /// <summary>
    /// Inactive template that InitGachaListCallback clones, once per layout type.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    public GachaList2 m_gachaListPrefab;

    /// <summary>
    /// This panel and the three after it are passed to every cloned list's Init.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    public GachaInfo m_gachaInfo;

    [SerializeField, ObjNullChecker.NotNull]
    public GachaInfoBanner m_gachaInfoBanner;

    [SerializeField, ObjNullChecker.NotNull]
    public GachaInfoTicket m_gachaInfoTicket;

    /// <summary>
    /// Initialised with m_gachaWindow once the tabs exist and advanced in every Update.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    public GachaMarquee m_gachaMarquee;

    [SerializeField, ObjNullChecker.NotNull]
    public GachaLink m_gachaLink;

    [SerializeField, ObjNullChecker.NotNull]
    private GachaWindow m_gachaWindow;

    /// <summary>
    /// Owned item counts, replaced on each list reply and searched by getHavePoint.
    /// </summary>
    private List<ExchangeInfo> m_exchangeList = new List<ExchangeInfo>();
    /// <summary>
    /// Tabs in creation order; every tab switch and refresh walks this list.
    /// </summary>
    private List<GachaList2> m_gachaList = new List<GachaList2>();

    /// <summary>
    /// Set once at the end of InitGachaListCallback; Start waits on it.
    /// </summary>
    private bool m_flagFirstSetup;
    /// <summary>
    /// All means that no free draw was found, and Start then falls back to Stone.
    /// </summary>
    private QmaEnums.GachaLayoutType m_freeLayoutType = QmaEnums.GachaLayoutType.All;
    #endregion
}
