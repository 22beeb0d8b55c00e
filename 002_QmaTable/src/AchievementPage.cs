/*
 * Shows the player's achievement list from the server and lets them claim rewards one at a time or
 * all at once. Start launches a coroutine that checks currentMode once per frame: the first pass
 * requests the list, and the callback parses and sorts it into m_achievementList and then rebuilds
 * one node per entry from a hidden template. A node's claim callback or the bulk button stores an
 * achievement id (0 for bulk) and switches to GetReward. CoGetReward then sends the request and
 * waits for the callback to clear m_bRequestWait, plays the reward dialogs in order and rebuilds
 * the list. Node buttons stay disabled from the click until that sequence ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static ObjNullChecker;

public class AchievementPage : MonoBehaviour
{
    /// <summary>
    /// One parsed achievement entry; instances are compared by reference when the sort in
    /// GetAchievementList removes them from its working list.
    /// </summary>
    public class AchievementListInfo
    {
        public int achievementID = 0;
        public string missionName = string.Empty;
        public int countNum = 0;
        public int needCountNum = 0;
        public bool receivedReward = false;
        /// <summary>
        /// Claimable means finished but not yet collected, e.g. countNum 5, needCountNum 5 and
        /// receivedReward false gives true. An entry with no total_num keeps needCountNum 0 and so
        /// counts as claimable until it is received.
        /// </summary>
        public bool IsReward
        {
            get
            {
                return !receivedReward && (countNum >= needCountNum);
            }
        }
    }

    /// <summary>
    /// 状態.
    /// </summary>
    public enum AchievementMode
    {
        /// <summary>
        /// This is the default value of currentMode because it is the first member, so the main
        /// coroutine requests the list on its first pass.
        /// </summary>
        CreateNodeList,
        /// <summary>
        /// Idle while the list request is pending; the response callback moves the mode to
        /// ListViewWait.
        /// </summary>
        CreateNodeWait,
        ListViewWait,
        /// <summary>
        /// While in this mode the main loop is parked inside CoGetReward.
        /// </summary>
        GetReward

    }

    /// <summary>
    /// 状態.
    /// </summary>
    public enum GetRewardState
    {
        Attention,              //注意
        GetRewardApiCall,       //称号獲得のAPIを呼ぶ
        GetRewardApiWait,       //称号獲得のAPI呼び出し待ち
        CreateList,             //リストを作る
        Wait,                   //待ち

    }

    private AchievementMode currentMode;

    /// <summary>
    /// Template node, kept inactive under m_achievementRoot; CreatePanel clones it and skips it
    /// when clearing children.
    /// </summary>
    [SerializeField, NotNull]
    private GameObject m_achievementNode = null;

    [SerializeField, NotNull]
    private RectTransform m_achievementRoot = null;

    [SerializeField, NotNull]
    private Button m_platformButton = null;

    [SerializeField, NotNull]
    private TextMeshProUGUI m_platformButtonText = null;

    [SerializeField, NotNull]
    private Image m_platformButtonImage = null;

    [SerializeField, NotNull]
    private Button m_ButtonBulkReward = null;

    /// <summary>
    /// Created in Start before the coroutine starts, because GetAchievementList calls Clear on it.
    /// </summary>
    private List<AchievementListInfo> m_achievementList = null;


    /// <summary>
    /// Set once a message is shown, so DispInformation shows at most one dialog per page lifetime.
    /// </summary>
    private bool m_bDialog;
    /// <summary>
    /// 0 selects the bulk request in CoGetReward; any other value is the single achievement to
    /// claim.
    /// </summary>
    private uint m_getRewardAchievementId = 0;
    /// <summary>
    /// The reward coroutine sets this to true before sending, and the response callback sets it
    /// back to false, which lets the coroutine go on.
    /// </summary>
    private bool m_bRequestWait;
    private bool m_bRequestSuccess;
    private object m_resultobj;
    private bool m_bBulk;

    private void SetAchievementMode(AchievementMode mode)
    {
        currentMode = mode;
    }

    /// <summary>
    /// Loops every frame until the object is destroyed. Mode changes made by callbacks or button
    /// handlers are picked up on the next pass.
    /// </summary>
    private IEnumerator AchievementMainCorutine()
    {
        while (true)
        {
            switch (currentMode)
            {
                case AchievementMode.CreateNodeList:
                    {
                        CreateAchievementNode();
                        SetAchievementMode(AchievementMode.CreateNodeWait);
                    }
                    break;

                case AchievementMode.CreateNodeWait:
                    {

                    }
                    break;

                case AchievementMode.ListViewWait:
                    {

                    }
                    break;

                case AchievementMode.GetReward:
                    {
                        // Waits for the nested coroutine, which runs until the mode leaves
                        // GetReward.
                        yield return StartCoroutine(CoGetReward());
                    }
                    break;
            }

            yield return null;

        }
    }

    /// <summary>
    /// 称号ノードの作成リクエスト.
    /// </summary>
    private void CreateAchievementNode()
    {
        GameRequest.Achievement.GetAchievementList((_parameter) => ApiCallbackGetAchievementList(_parameter), null, null);
    }

    /// <summary>
    /// 称号情報の取得のリクエストのコールバック.
    /// </summary>
    /// <param name="_parameter">Parameter.</param>
    private void ApiCallbackGetAchievementList(RequestParameter _parameter)
    {
        // On an error response the mode stays CreateNodeWait, so no list is built.
        if (QmaRequest.IsErrorResponse(_parameter)) return;
        var achievementList = Utils.FindDictionaryValueNested(_parameter.Response, "result/achievement_list", false) as IList;
        GetAchievementList(achievementList);
        CreatePanel();

        SetAchievementMode(AchievementMode.ListViewWait);
    }

    /// <summary>
    /// 称号情報取得の内容を展開.
    /// </summary>
    /// <param name="_list">List.</param>
    private void GetAchievementList(IList _list)
    {
        // Emptied first, so a null or failed response leaves an empty list rather than stale
        // entries.
        m_achievementList.Clear();

        if (_list == null)
        {
            return;
        }

        for (int i = 0; i < _list.Count; i++)
        {
            AchievementListInfo AchievementInfo = new AchievementListInfo();

            if (_list != null)
            {
                Dictionary<string, object> dic = _list[i] as Dictionary<string, object>;

                if (dic.ContainsKey("achievement_id"))
                {
                    // Concatenating with "" turns the value into a string. A value that is not an
                    // integer string makes int.Parse throw, which ends parsing with only the
                    // entries added so far.
                    AchievementInfo.achievementID = int.Parse(dic["achievement_id"] + "");
                }

                if (dic.ContainsKey("mission_name"))
                {
                    AchievementInfo.missionName = dic["mission_name"] + "";

                }
                if (dic.ContainsKey("num"))
                {
                    AchievementInfo.countNum = int.Parse(dic["num"] + "");
                }
                if (dic.ContainsKey("total_num"))
                {
                    AchievementInfo.needCountNum = int.Parse(dic["total_num"] + "");
                }
                if (dic.ContainsKey("is_received"))
                {
                    // A boxed bool gives "True" or "False" from ToString, so only a true value or
                    // the exact string "True" marks the entry received.
                    string is_received_value = dic["is_received"].ToString();//bool型はToStringでは小文字になってしまう
                    AchievementInfo.receivedReward = (is_received_value == "True");
                }

                m_achievementList.Add(AchievementInfo);
            }
        }

        //リスト並べ替え
        List<AchievementListInfo> tmplist = new List<AchievementListInfo>();
        //最初に受取可能をソート
        tmplist.AddRange(m_achievementList);
        // Three passes split the entries into claimable, then not yet received, then received.
        // FindAll keeps the server order inside each group. For example, server order A(received),
        // B(claimable), C(in progress) becomes B, C, A.
        List<AchievementListInfo> newlist0 = tmplist.FindAll(d => d.IsReward);
        tmplist.RemoveAll(newlist0.Contains);
        //次に受取済みでないものをソート
        List<AchievementListInfo> newlist1 = tmplist.FindAll(d => !d.receivedReward);
        tmplist.RemoveAll(newlist1.Contains);
        //最後に受取済みをソート
        List<AchievementListInfo> newlist2 = tmplist.FindAll(d => d.receivedReward);
        tmplist.RemoveAll(newlist2.Contains);

        //リスト順に並べ替える
        m_achievementList.Clear();
        m_achievementList.AddRange(newlist0);
        m_achievementList.AddRange(newlist1);
        m_achievementList.AddRange(newlist2);
    }


    /// <summary>
    /// 報酬を得る処理
    /// </summary>
    private IEnumerator CoGetReward()
    {
        // A fresh local state, so each claim starts from Attention.
        GetRewardState getRewardState = GetRewardState.Attention;

        while (currentMode == AchievementMode.GetReward)
        {
            switch (getRewardState)
            {
                case GetRewardState.Attention:
                    {
                        getRewardState = GetRewardState.GetRewardApiCall;
                    }
                    break;

                case GetRewardState.GetRewardApiCall:
                    {
                        m_bRequestWait = true;
                        // 0 comes from OnClickBulkButton; a node's claim sets a real id.
                        if (m_getRewardAchievementId==0)
                        {
                            GameRequest.Achievement.GetBulkReward((_parameter) => ApiCallbackAchievementGetReward(_parameter), null, (_parameter) => {  });
                        }
                        else
                        {
                            GameRequest.Achievement.GetReward(m_getRewardAchievementId, (_parameter) => ApiCallbackAchievementGetReward(_parameter), null, (_parameter) => {  });
                        }
                        getRewardState = GetRewardState.GetRewardApiWait;
                    }
                    break;

                case GetRewardState.GetRewardApiWait:
                    {
                        // The callback always clears m_bRequestWait before it looks at the
                        // response, so this path is taken after both success and error.
                        if (!m_bRequestWait)
                        {
                            if (m_bRequestSuccess)
                            {
								// 報酬が得られているか
								IDictionary resultobj = m_resultobj as IDictionary;
								List<QmaEnums.CharaId> newcharalist = new List<QmaEnums.CharaId>();
								if (resultobj != null)
								{
									var rewardList = Utils.FindDictionaryValueNested(resultobj, "reward_list", false) as IList;
									newcharalist = UtilsEnum.GetCharacterRewardList(rewardList);
								}
								// The new-character screen runs first, and the loop waits until
								// its completion callback fires.
								if (newcharalist.Count >= 1)
								{
									bool bOk = false;
									NewStudent.Instance.Create(() => bOk = true);
									yield return new WaitWhile(() => !bOk);
								}

								// 称号リストを更新
								IList achievementList = Utils.FindDictionaryValueNested(m_resultobj as IDictionary, "achievement_list", false) as IList;
                                // The reward response carries the updated achievement list, so the
                                // page is rebuilt without a separate list request.
                                GetAchievementList(achievementList);
                                CreatePanel();
                                // CreatePanel makes fresh nodes, so buttons are disabled again to
                                // keep them locked while the dialogs below are open.
                                AllNodeButtonSetEnable(false);

                                // ウインドウ表示
                                IDictionary resultdic = m_resultobj as IDictionary;
                                // Starts true so that the wait below passes at once when the
                                // response has no reward_list.
                                bool bOk1 = true;
                                if (resultdic != null)
                                {
                                    var hashtable = new Hashtable(resultdic);
                                    if (hashtable.ContainsKey("reward_list"))
                                    {
                                        // m_bBulk is taken from the response's command name in the
                                        // callback, so the dialog is told whether this was a
                                        // single claim.
                                        var isPieceOfReward = !m_bBulk; // 個別ならtrue
                                        bOk1 = false;
                                        RewardDialog.Instance.Create(hashtable["reward_list"], isPieceOfReward, () => bOk1 = true);
                                        // 報酬用ヘッダー更新
                                        HeaderStatus.SyncUserParameter(null);
                                    }
                                }
								// The list becomes usable again only after the reward dialog is closed.
								yield return new WaitWhile(() => !bOk1);

                                // 報酬ダイアログが終わってからキャラ表示
                                if (newcharalist.Count >= 1)
								{
									bool bOk = false;
									// Shown after the reward dialog closes so the two screens do
									// not overlap.
									OpenCharacterMessage.Instance.Create(newcharalist, () => bOk = true);
									yield return new WaitWhile(() => !bOk);
									AllNodeButtonSetEnable(true);
                                }
                            }
                            else
                            {
                                AllNodeButtonSetEnable(true);
                            }
                            AllNodeButtonSetEnable(true);
                            getRewardState = GetRewardState.Wait;
                        }
                    }
                    break;

                case GetRewardState.CreateList:
                    {
                        AllNodeButtonSetEnable(true);
						getRewardState = GetRewardState.Wait;
                    }
                    break;

                case GetRewardState.Wait:
                    {
                        getRewardState = GetRewardState.Attention;
                        // Leaving GetReward ends this coroutine's while loop after the next
                        // frame's yield and resumes the main loop.
                        SetAchievementMode(AchievementMode.ListViewWait);
                    }
                    break;

                default:
                    break;
            }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// 称号報酬授与のリクエストのコールバック.
    /// </summary>
    /// <param name="_parameter">Parameter.</param>
    private void ApiCallbackAchievementGetReward(RequestParameter _parameter)
    {
        // Cleared first so that the waiting coroutine is released on both the error path and the
        // success path.
        m_bRequestWait = false;
        m_bRequestSuccess = false;
        m_resultobj = null;
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            string errorCode = QmaRequest.GetErrorCode(_parameter);
            string msg = QmaRequest.GetErrorMessage(_parameter);
            // The error dialog gets an OK button. m_bRequestSuccess stays false, so the coroutine
            // only re-enables the buttons.
            var dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK();
            // エラー
            return;
        }
        var hash = _parameter.Response;
        var common = hash["common"] as IDictionary;
        if (common != null && common.Contains("commandName"))
        {
            // GetRewardItem does not reset m_bBulk, so for a single claim the flag is cleared only
            // here. If commandName is absent, the earlier value stays.
            var bulk = common["commandName"].ToString() == "achievement.GetBulkReward";
            m_bBulk = bulk;
        }
        m_resultobj = hash["result"];
        m_bRequestSuccess = true;
    }

    /// <summary>
    /// 称号パネル作成.
    /// </summary>
    private void CreatePanel()
    {
        //開始前のノードと次回から増えたノードを削除
        foreach (Transform child in m_achievementRoot)
        {
            // Unity's Destroy takes effect at the end of the frame, so removing children during
            // this loop does not disturb the iteration.
            if (child != m_achievementNode.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        int rewardNum = 0;
        if (m_achievementList != null)
        {
            for (int i = 0; i < m_achievementList.Count; i++)
            {
                //ノードの作成
                GameObject achievementNode = GameObject.Instantiate(m_achievementNode, m_achievementRoot, false);
                // Clones start inactive because the template is inactive, so each one is turned on
                // explicitly.
                achievementNode.SetActive(true);
                var nodecs = achievementNode.GetComponent<Wanted_Node_tokubetukadai>();
                // GetRewardItem is handed to each node as its claim callback.
                nodecs.SetQmaAchievementData(m_achievementList[i], false, GetRewardItem);
                rewardNum += m_achievementList[i].IsReward ? 1 : 0;
            }
        }
        m_achievementNode.SetActive(false);
        // For example, three entries with one claimable give rewardNum 1, so the bulk button can
        // be pressed. With none claimable it is disabled.
        m_ButtonBulkReward.interactable = rewardNum > 0;
    }

    /// <summary>
    /// ノードのボタンの有効・無効を切り替える
    /// </summary>
    /// <param name="bEnable"></param>
    private void AllNodeButtonSetEnable(bool bEnable)
    {
        foreach (Transform child in m_achievementRoot)
        {
            if (child != m_achievementNode.transform)
            {
                Wanted_Node_tokubetukadai node = child.gameObject.GetComponent<Wanted_Node_tokubetukadai>();
                // Children without the node component are skipped.
                if (node != null)
                {
                    node.SetButtonEnabled(bEnable, bEnable);
                }
            }
        }
    }

    private void DispInformation(bool _bGetReward, bool _bNewAchievement)
    {
        // The reward message takes precedence when both flags are true, and only the first call
        // that shows a dialog has any effect.
        if (m_bDialog == false)
        {
            // 「アチーブメントをクリアしました」を表示する場合
            if (_bGetReward == true)
            {
                var dialog = Dialog.Create(gameObject);
                dialog.SetMessage("おめでとうございます！\nアチーブメントをクリアしました");
                dialog.AddButtonSetOK();
                m_bDialog = true;
            }
            // 「新しいアチーブメントが追加されました」を表示する場合
            else if (_bNewAchievement == true)
            {
                var dialog = Dialog.Create(gameObject);
                dialog.SetMessage("新しいアチーブメントが追加されました");
                dialog.AddButtonSetOK();
                m_bDialog = true;
            }
        }
    }

    /// <summary>
    /// 「受け取る」ボタンを押したときの処理.
    /// </summary>
    /// <param name="achievementId">Achievement ID.</param>
    private void GetRewardItem(uint achievementId, string _)
    {
        m_getRewardAchievementId = achievementId;
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT"); // SE再生
        // Buttons are locked at once, because the mode change is only acted on during the main
        // coroutine's next pass.
        AllNodeButtonSetEnable(false);
        SetAchievementMode(AchievementMode.GetReward);
    }

    public void OnClickBulkButton()
    {
        m_getRewardAchievementId = 0;
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT"); // SE再生
        AllNodeButtonSetEnable(false);
        m_bBulk = true;
        SetAchievementMode(AchievementMode.GetReward);
    }

    /// <summary>
    /// プラットフォームごとにボタンの表示を変える
    /// </summary>
    private void SetPlatformButton()
    {
        // On Android the button shows only its image. Other platforms show the text looked up for
        // the GAME_CENTER key and hide the image.
        if(Application.platform == RuntimePlatform.Android)
        {
            m_platformButtonText.text = string.Empty;
            m_platformButtonImage.gameObject.SetActive(true);
        }
        else
        {
            m_platformButtonText.text = Master.StringAccessor.Get("GAME_CENTER");
            m_platformButtonImage.gameObject.SetActive(false);
        }
    }

    private void Awake()
    {
        // Hidden in Awake so the template never appears before the list is built.
        m_achievementNode.SetActive(false);
    }

    private void Start()
    {
        m_achievementList = new List<AchievementListInfo>();

        m_bDialog = false;

        SetPlatformButton();

        // The bulk button's listener is attached here in code, so it is active from Start onward.
        m_ButtonBulkReward.onClick.AddListener(OnClickBulkButton);

        //コルチン開始
        StartCoroutine(AchievementMainCorutine());
    }

}
