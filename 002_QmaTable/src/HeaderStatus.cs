/*
 * Drives the top status bar: magica, stones, miracle count, stamina gauges with a recovery
 * countdown, deck stats and total power, and the stamina-recovery and stone-shop buttons. The
 * first instance to wake registers itself as the static instance. The static methods forward to it
 * and return silently or a default when none exists. SyncUserParameter pulls every value from the
 * user data cache and restarts a once-per-second coroutine that keeps the stamina gauge and
 * countdown current. Each frame, Update combines caller-set enable flags with tutorial-driven
 * system flags to decide whether the two buy buttons can be pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// ヘッダーステータス
/// </summary>
public class HeaderStatus : MonoBehaviour
{

    /// <summary>
    /// Seconds between passes of CoUpdateStaminaRecoverTime, which re-reads the cache and redraws
    /// the gauge and countdown.
    /// </summary>
    private const float STAMINA_RECOVER_TIME_UPDATE_SPAN = 1.0f;        // スタミナ回復時間更新間隔(秒)

    /// <summary>
    /// Set by the first Awake only; every static accessor goes through it.
    /// </summary>
    private static HeaderStatus m_instance = null;

    [SerializeField]
    [ObjNullChecker.NotNull]
    [Header("GameObjects")]
    private Image staminaGauge;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Image staminaGaugeEx;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject staminaExNode;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI staminaText;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI staminaTextEx;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI totalpower;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textStaminaRecoverTime;  // スタミナ回復時間テキスト

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button m_buttonStaminaBuy;  // スタミナ買う（回復する）ボタン

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textMagica;   // 魔法力テキスト

    /// <summary>
    /// Handle of the running magica count-up, kept so a new value can stop it before another
    /// starts.
    /// </summary>
    private Coroutine m_coMagicaCount;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textGem;  // 秘石テキスト

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button m_buttonGemBuy;  // 秘石buyボタン

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Toggle m_statusToggle;  // ステータスのトグル

    [SerializeField]
    [ObjNullChecker.NotNull]
    private HeaderStatusItemNode m_objCopyItemNode; // アイテム取得表示生成元

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textKiseki;   // 奇跡

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textHp;   // hp

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textAtk;  // atk

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textDef;  // def

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textTec;  // tec

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textMnd;  // mnd

    /// <summary>
    /// Holds the shop-transition coroutine so a later tap can stop one still in progress.
    /// </summary>
    private IEnumerator goShopInstance;     // ショップシーン移動中か

    [SerializeField]
    [ObjNullChecker.NotNull]
    [Header("Assets")]
    private RewardPrefab m_rewardPrefab;   // アイテムのプレハブ実体

    /// <summary>
    /// System flags are forced false by UpdateTutorial during the forced tutorial, and the stamina
    /// one is also recomputed by SetStaminaInner. A buy button is pressable only when its system
    /// flag and its caller flag are both true.
    /// </summary>
    private bool m_enableGemBuySystem = true;   // チュートリアルシステム用秘石ボタン有効

    /// <summary>
    /// Caller-controlled flags, set through EnableGemBuyButton and EnableStaminBuyButton.
    /// </summary>
    private bool m_enableGemBuy = true;         // 秘石ボタン有効

    private bool m_enableStaminaBuySystem = true;   // チュートリアルシステム用スタミナボタン有効

    private bool m_enableStaminaBuy = true;     // スタミナボタン有効

    /// <summary>
    /// 自身のインスタンスの取得
    /// </summary>
    private static HeaderStatus Instance
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// 戦闘力
    /// </summary>
    public uint TotalPower
    {
        get
        {
            // Total power is read back from the label text, so the label must hold a plain
            // unsigned integer or uint.Parse throws.
            return uint.Parse(totalpower.text);
        }
        set
        {
            totalpower.text = value + string.Empty;
        }
    }

    private uint magica
    {
        // Same round trip through the label; Awake seeds it with "0" so the first read can parse.
        get { return uint.Parse(this.m_textMagica.text); }
        set { this.m_textMagica.text = value.ToString(); }
    }

    //!< 秘石ボタン
    public bool EnableGemBuy {
        get { return this.m_enableGemBuy; }
        set { this.m_enableGemBuy = value; }
    }

    //!< スタミナボタン
    public bool EnableStaminaBuy {
        get { return this.m_enableStaminaBuy; }
        set { this.m_enableStaminaBuy = value; }
    }

    public void SetActive(bool _active)
    {
        this.gameObject.SetActive(_active);
    }

    private void Awake()
    {
        // Later instances keep running as components but never become the static target, and they
        // skip the text initialisation below.
        if (null != m_instance)
        {
            return;
        }

        m_instance = this;

        // 初期化
        this.m_textMagica.text = ("0");
    }

    // Use this for initialization
    private void Start()
    {
        this.m_buttonGemBuy.onClick.AddListener(() =>
        {
            this.OnGemBuyClick();
        });
        this.m_buttonStaminaBuy.onClick.AddListener(() =>
        {
            this.OnStaminaBuyClick();
        });

        m_statusToggle.onValueChanged.AddListener(OnTapStatusToggle);
    }

    private void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
    {

        // Refreshes only while this object is itself active; a hidden header keeps its old values
        // until the next sync.
        if (!gameObject.activeSelf)
        {
            return;
        }

        SyncUserParameterInner();
    }

    private void SyncUserParameterInner(float? time=null)
    {

        QmaUserInstanceData userCache = ResponseCacheBase<UserDataCache>.Instance.Get();

        if (Instance == null)
        {
            return;
        }
        if (!gameObject.activeSelf)
        {
            return;
        }

        // A non-null time animates the magica count over that many seconds instead of setting it
        // at once.
        Instance.SetMagicaInner(userCache.Magica, time);
        Instance.SetStaminaInner(userCache.Stamina, userCache.StaminaMax, userCache.PaidStamina);
        Instance.SetStaminaRecoverTimeInner(userCache.Stamina, userCache.StaminaMax, userCache.StaminaUpdateTime);
        Instance.SetGemInner(userCache.Stone);

        Instance.SetKisekiInner(userCache.Kiseki);

        // Deck stats and total power are recomputed from the character cache on every sync.
        Instance.SetStatus(ResponseCacheBase<CharacterCache>.Instance.Deck);

        // Stopping by string name only reaches coroutines started by the same name, which is why
        // both calls use the string; this keeps a single refresh loop per object.
        this.StopCoroutine("CoUpdateStaminaRecoverTime");
        this.StartCoroutine("CoUpdateStaminaRecoverTime");
    }

    /// <summary>
    /// Shows or hides the registered header; without one the call does nothing.
    /// </summary>
    public static void SetEnable(bool bEnable)
    {
        if (null == Instance)
        {
            return;
        }
        Instance.gameObject.SetActive(bEnable);
    }
    /// <summary>
    /// Reports false when no header is registered, the same as for a hidden one.
    /// </summary>
    public static bool GetEnable()
    {
        if (null == Instance)
        {
            return false;
        }

        return Instance.gameObject.activeSelf;
    }

    public static void SetMagica(uint magicaNum, float? time = null)
    {
        if (null == Instance)
        {
            return;
        }

        Instance.SetMagicaInner(magicaNum, time);
    }

    /// <summary>
    /// 戦闘力をセットする
    /// </summary>
    /// <param name="_power">戦闘力</param>
    public static void SetTotalPower(uint _power)
    {
        if (null == Instance)
        {
            return;
        }
        Instance.TotalPower = _power;
    }
    /// <summary>
    /// 戦闘力の取得
    /// </summary>
    public static uint GetTotalPower()
    {
        // Returns 0 when no header exists, which looks the same as a real zero.
        if (null == Instance)
        {
            return 0;
        }
        return Instance.TotalPower;
    }

    /// <summary>
    /// アイテム取得表示
    /// </summary>
    /// <param name="itemCategory">アイテム種別</param>
    /// <param name="id">マスターデータ上の ID</param>
    /// <param name="fromNum">開始個数</param>
    /// <param name="toNum">終了個数</param>
    /// <param name="position">表示位置</param>
    public static void GetItem(QmaEnums.ItemCategory itemCategory, uint id, uint fromNum, uint toNum, Vector3 position)
    {

        if (null == Instance)
        {
            return;
        }

        Instance.GetItemInner(itemCategory, id, fromNum, toNum, position);
    }


    /// <summary>
    /// The optional time goes to SetMagicaInner: null sets magica immediately, a value animates the
    /// count over that many seconds.
    /// </summary>
    public static void SyncUserParameter(float? time = null)
    {
        if (null == Instance)
        {
            return;
        }

        Instance.SyncUserParameterInner(time);
    }

    public static void EnableGemBuyButton( bool _enable)
    {
        if (null == Instance)
        {
            return;
        }

        Instance.EnableGemBuy = _enable;
    }

    public static void EnableStaminBuyButton(bool _enable)
    {
        if (null == Instance)
        {
            return;
        }

        Instance.EnableStaminaBuy = _enable;
    }

    /// <summary>
    /// Resets both system flags to true; while the forced tutorial is still running, the next
    /// Update clears them again.
    /// </summary>
    public static void ClearSystemFlag() {

        if ( null == Instance)
        {
            return;
        }

        Instance.m_enableGemBuySystem = true;
        Instance.m_enableStaminaBuySystem = true;
    }

    /// <summary>
    /// スタミナ回復時間をカウントダウンするコルーチン
    /// </summary>
    /// <returns></returns>
    private IEnumerator CoUpdateStaminaRecoverTime()
    {
        // Runs until stopped; each pass re-reads the cache, so stamina changes made elsewhere show
        // within about a second.
        while(true)
        {
            var userCache = ResponseCacheBase<UserDataCache>.Instance.Get();

            // Goes through Instance rather than this, so the static instance must be set.
            Instance.SetStaminaRecoverTimeInner(userCache.Stamina, userCache.StaminaMax, userCache.StaminaUpdateTime);
            Instance.SetStaminaInner(userCache.Stamina, userCache.StaminaMax, userCache.PaidStamina);
            yield return new WaitForSeconds(STAMINA_RECOVER_TIME_UPDATE_SPAN);
        }
    }

    /// <summary>
    /// 体力をセットする
    /// </summary>
    /// <param name="_stamina">変えたあとの体力</param>
    /// <param name="_staminaMax">体力最大値</param>
    private void SetStaminaInner(uint _stamina, uint _staminaMax, uint _staminaEx)
    {

        // Example: stamina 30 of max 60 gives a half-full gauge; paid stamina 25 gives 0.25 on the
        // extra gauge, which treats 100 as full.
        float gaugeFillValue = ((float)_stamina) / ((float)_staminaMax);
        float exFillValue = ((float)_staminaEx) / 100.0f;

        staminaText.text = _stamina + string.Empty;
        staminaTextEx.text = _staminaEx + string.Empty;

        staminaGauge.fillAmount = gaugeFillValue;
        staminaGaugeEx.fillAmount = exFillValue;

        // Image clamps fillAmount to 0..1, so the extra node shows exactly when paid stamina is
        // above zero.
        staminaExNode.SetActive( !(staminaGaugeEx.fillAmount <= 0));

        // スタミナ購入有効フラグ
        var staminaValid = _staminaEx<=99;

        // チュートリアル制御
        var info = ResponseCacheBase<TutorialCache>.Instance;
        if (!info.EndForceTutorial) {
            staminaValid = false;
        }

        // Buying is allowed only while paid stamina is at most 99, and never before the forced
        // tutorial ends; UpdateButton reads the result as the stamina system flag.
        m_enableStaminaBuySystem = staminaValid;

    }

    /// <summary>
    /// 体力回復時間をセットする
    /// </summary>
    /// <param name="_stamina">体力</param>
    /// <param name="_staminaMax">体力最大値</param>
    /// <param name="_lastUpdateTime">最後に更新した時間</param>
    private void SetStaminaRecoverTimeInner(uint _stamina, uint _staminaMax, System.DateTime _lastUpdateTime)
    {
        // At or above max stamina the countdown is hidden.
        if (_staminaMax <= _stamina)
        {
            m_textStaminaRecoverTime.gameObject.SetActive(false);
        }
        else
        {
            // サーバータイム基準
            var diffSeconds = (long)(ServerTime.GetDateTime - _lastUpdateTime).TotalSeconds;
            // The countdown repeats every 180 seconds from the last update time, measured on the
            // server clock. For non-negative elapsed time it ranges from 1 to 180. Example: 200 s
            // elapsed gives 200 % 180 = 20, so 160 s remain and the text reads (02:40). Exactly
            // 360 s gives 180, shown as (03:00), never (00:00).
            var diffSec = 180 - (diffSeconds % 180);
            var minute = diffSec / 60;
            var second = diffSec % 60;

            m_textStaminaRecoverTime.text = string.Format("({0:D2}:{1:D2})", minute, second);
            m_textStaminaRecoverTime.gameObject.SetActive(true);
        }
    }

    private void OnTapStatusToggle(bool _result)
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
    }

    /// <summary>
    /// スタミナ回復ボタンをクリック
    /// </summary>
    private void OnStaminaBuyClick()
    {

        SoundPlayer.PlaySe("SD_MODE_SELECT");

        // Fixed stone cost of one stamina recovery; the same number fills the confirm message.
        uint useStone = 100;
        var saveInfo = ResponseCacheBase<UserDataCache>.Instance;
        QmaUserInstanceData data = saveInfo.Get();

        // 秘石が足りない場合
        if (data.Stone < useStone)
        {
            // Only reached when Stone is below the cost, so the subtraction cannot wrap; 30 stones
            // gives a shortfall of 70.
            uint diffNum = useStone - data.Stone;
            Dialog missingDialog = DialogManager.Instance.Create();
            missingDialog.SetTitle(Dialog.Title.Confirm);
            missingDialog.SetMessage(Master.StringAccessor.GetFormat("STONE_MISSING", diffNum));
            missingDialog.AddButtonSetYesNo(() => {

                    // Stops a shop transition still running from an earlier tap before starting
                    // another.
                    if (goShopInstance != null)
                    {              
                        StopCoroutine(goShopInstance);
                    }

                    // The footer's interactable state is captured now and restored when the shop
                    // scene ends. The purchase check then reruns, so newly bought stones can go
                    // straight into recovery.
                    bool beforeInteractable = SingletonBehaviour<FooterMenu>.Instance.GetInteractable();
                    goShopInstance = goShopGem((SceneFlowBase.UserData _userData) =>
                    {
                        // 戻ってきたら再度スタミナ回復を確認する
                        OnStaminaBuyClick();

                        // ただし設定は戻しておく
                        (SingletonBehaviour<FooterMenu>.Instance).SetInteractable(beforeInteractable);

                    });


                    StartCoroutine(goShopInstance);

                }, null);
        }
        else
        {
            string message = Master.StringAccessor.GetFormat("STAMINA_RECOVER", useStone);
            Dialog dialog = DialogManager.Instance.Create();
            dialog.SetTitle(Dialog.Title.Confirm);
            dialog.SetMessage(message);
            dialog.AddButtonSetYesNo(() =>
                {
                    // スタミナ回復通信
                    GameRequest.User.RecoveryAp(this.recoveryApCallback, null, null);

                }, null);
        }
    }
    private System.Collections.IEnumerator goShopGem(UnityEngine.Events.UnityAction<SceneFlowBase.UserData> onSceneEndCallback = null)
    {
        // ショップ画面を積み重ねる
        UnityEngine.SceneManagement.Scene checkScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("ShopGem");
        // The black wipe runs only when ShopGem is not loaded yet.
        if (!checkScene.IsValid())
        {
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
            yield return ScreenInfo.WaitWipe();
        }

        // ShopGem is stacked as a sub-scene of the most recently added scene; if none is found
        // nothing opens and the end callback never runs.
        var lastStackedScene = SceneStackBase.FindLastAddedScene();
        if (lastStackedScene != null)
        {
            lastStackedScene.AddSubScene("ShopGem", null, onSceneEndCallback);
        }
    }

    /// <summary>
    /// スタミナ回復通信の返答
    /// </summary>
    /// <param name="_parameter">レスポンスパラメータ</param>
    private void recoveryApCallback(RequestParameter _parameter)
    {
        // エラーチェック
        if (QmaRequest.IsErrorResponse(_parameter))
        {


            // On an error response only the error dialog is shown and the header is not refreshed.
            Dialog errorDialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
            errorDialog.AddButtonSetOK(null);

            return;
        }

        // 回復時間経過の通知を削除する
        LocalNotificationHelper.Remove(LocalNotificationID.WaitingForRecoveryHeart);


        // The result dialog's OK re-syncs the header from the user cache so the new stamina
        // appears.
        Dialog dialog = Dialog.CreateWithoutCanvas(null);
        dialog.SetTitle(Dialog.Title.Result);
        dialog.SetMessage(Master.StringAccessor.Get("STAMINA_RECOVER_END"));
        dialog.AddButtonSetOK(() =>
           {
               SyncUserParameter();
           });
    }

    private void SetMagicaInner(uint magicaNum, float? time)
    {

        if (null == Instance)
        {
            return;
        }


        // Any running count-up is stopped first so two animations never write the label at once.
        if (m_coMagicaCount != null)
        {
            StopCoroutine(m_coMagicaCount);
            m_coMagicaCount = null;
        }

        if (time == null)
        {
            magica = magicaNum;
        }
        else
        {
            // The handle is kept so the next call can stop this animation.
            m_coMagicaCount = StartCoroutine(CoSetMagicaInner(magicaNum, (float)time));
        }

    }

    private IEnumerator CoSetMagicaInner(uint magicaNum, float time)
    {
        // Starts from the value currently shown, so an interrupted count-up carries on from where
        // it stopped.
        uint startValue = magica;

        // カウントアップ演出
        AnimationCurve lerp    = AnimationCurve.Linear(0,startValue,time,magicaNum);
        // Each tick writes the curve value truncated to uint; example: 100 to 200 over 1 s shows
        // 150 at 0.5 s.
        yield return Utils.CoWaitTime(time, (elapsedTime) => {
            magica = (uint)lerp.Evaluate(elapsedTime);
        });

        yield return null;


    }

    private void SetGemInner(uint gemNum)
    {
        this.m_textGem.text = gemNum.ToString();
    }

    private uint GetGemDispNumInner()
    {
        return uint.Parse(this.m_textGem.text);
    }

    /// <summary>
    /// 秘石数を演出付きで設定
    /// </summary>
    /// <param name="gemNum"></param>
    /// <param name="time"></param>
    /// <returns></returns>
    private IEnumerator CoSetGemInner(uint gemNum, float time)
    {
        // Same pattern as the magica count-up, starting from the stone count parsed from the
        // label.
        AnimationCurve curve = AnimationCurve.Linear(0, GetGemDispNumInner(), time, gemNum);
        yield return Utils.CoWaitTime(time, (elapsedTime) =>
        {
            SetGemInner((uint)curve.Evaluate(elapsedTime));
        });
    }

    /// <summary>
    /// 秘石購入
    /// </summary>
    private void OnGemBuyClick()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        if (goShopInstance != null)
        {
            StopCoroutine(goShopInstance);
        }

        // The footer's interactable state is saved and put back once the shop scene ends.
        bool beforeInteractable = SingletonBehaviour<FooterMenu>.Instance.GetInteractable();
        goShopInstance = goShopGem((SceneFlowBase.UserData _userData) =>
        {
            // フッダーを戻しておく
            (SingletonBehaviour<FooterMenu>.Instance).SetInteractable(beforeInteractable);

        });
        this.StartCoroutine(goShopInstance);
    }

    /// <summary>
    /// アイテム取得表示
    /// </summary>
    /// <param name="itemCategory">アイテム種別</param>
    /// <param name="id">マスターデータ上の ID</param>
    /// <param name="fromNum">開始個数</param>
    /// <param name="toNum">終了個数</param>
    /// <param name="position">表示位置</param>
    private void GetItemInner(QmaEnums.ItemCategory itemCategory, uint id, uint fromNum, uint toNum, Vector3 position)
    {
        // The template node is cloned next to itself under the same parent and activated, so the
        // template itself can stay hidden.
        GameObject obj = UnityEngine.Object.Instantiate(m_objCopyItemNode.gameObject) as GameObject;
        obj.transform.SetParent(m_objCopyItemNode.transform.parent, false);
        obj.SetActive(true);

        // An empty RectTransform holder is placed at the given world position under the node;
        // HeaderStatusItemNode later moves it toward the node and hides it.
        GameObject targetObj = new GameObject("Reward");
        targetObj.AddComponent<RectTransform>();
        targetObj.transform.SetParent(obj.transform, false);
        targetObj.transform.position = position;

        // 報酬プレハブの実体
        GameObject targetObjNode = UnityEngine.Object.Instantiate(m_rewardPrefab.gameObject) as GameObject;
        targetObjNode.transform.SetParent(targetObj.transform, false);
        targetObjNode.transform.SetAsFirstSibling();

        RewardPrefab rewardPrefab = targetObjNode.GetComponent<RewardPrefab>();
        rewardPrefab.SetReward(itemCategory, id);

        HeaderStatusItemNode node = obj.GetComponent<HeaderStatusItemNode>();
        // The node gets the small icon, the holder to animate, and the from and to counts it
        // animates between.
        node.SetImage(IconUtility.reward.GetSpriteFromId(IconUtility.IconSize.Small, itemCategory, id));   // アイコンを取得
        node.SetTargetObject(targetObj);
        node.SetNum(fromNum, toNum);

    }


    /// <summary>
    /// 奇跡をセットする
    /// </summary>
    /// <param name="kisekiNum">奇跡</param>
    private void SetKisekiInner(uint kisekiNum)
    {
        m_textKiseki.text = "" + kisekiNum;
    }

    /// <summary>
    /// ステータスをセットする
    /// </summary>
    /// <param name="_deck">デッキ情報</param>
    private void SetStatus(List<QmaCharacterInstanceData> _deck)
    {
        uint hp = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Hp);
        uint atk = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Atk);
        uint def = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Def);
        uint tec = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Tec);
        uint mnd = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Mnd);
        // Total power is the plain sum of the five stats; example: 100 + 50 + 40 + 30 + 20 = 240.
        uint totalPower = hp + atk + def + tec + mnd;

        m_textHp.text = "" + hp;
        m_textAtk.text = "" + atk;
        m_textDef.text = "" + def;
        m_textTec.text = "" + tec;
        m_textMnd.text = "" + mnd;

        TotalPower = totalPower;
    }

    /// <summary>
    /// チュートリアル状態更新
    /// </summary>
    private void UpdateTutorial()
    {
        // 強制チュートリアル終了済みの場合
        if (ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial)
        {
            return;
        }

        // While the forced tutorial runs, both system flags are cleared every frame. Once it ends
        // they are left as they are, so ClearSystemFlag or the next stamina update must set them
        // back.
        m_enableGemBuySystem = false;
        m_enableStaminaBuySystem = false;

    }

    /// <summary>
    /// ボタン状態更新
    /// </summary>
    private void UpdateButton()
    {
        // The interactable property is written only when the combined flag differs from the
        // button's current state.
        bool gemBuyInteractable = m_enableGemBuy && m_enableGemBuySystem;
        if (gemBuyInteractable != m_buttonGemBuy.interactable)
        {
            m_buttonGemBuy.interactable = gemBuyInteractable;
        }

        bool stamnaBuyInteractable = m_enableStaminaBuy && m_enableStaminaBuySystem;
        if (stamnaBuyInteractable != m_buttonStaminaBuy.interactable)
        {
            m_buttonStaminaBuy.interactable = stamnaBuyInteractable;
        }

    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        // Tutorial flags are updated before the buttons, so a flag cleared this frame already
        // disables its button this frame.
        UpdateTutorial();
        UpdateButton();
    }


}
