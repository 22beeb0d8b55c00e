/*
 * Builds a general-purpose modal dialog at runtime: callers get an instance from Create, then set
 * the title, message, touch guard, buttons, a checkbox or extra content. Each added button records
 * its label as the selection and, when asked to, raises an exit flag. A coroutine started in Start
 * polls that flag every frame and destroys the object after a short delay. A button labelled with
 * the master No string is also wired to the top-right close button, which the Android back key
 * presses through OnBack, throttled by a countdown kept in Update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// ダイアログコンポーネント
/// </summary>
public class Dialog : MonoBehaviour
{
    /// <summary>
    /// テキストコンポーネントの定義区分
    /// </summary>
    public enum TextComponent
    {
        /// <summary>TMPText</summary>
        TMP,
        /// <summary>Unity標準</summary>
        Legacy,
    }
    /// <summary>
    /// ダイアログのタイトル
    /// </summary>
    public enum Title
    {
        Caution,            // 注意
        Confirm,            // 確認
        Result,             // 結果報告
        ConnectionFailed,   // 接続エラー
    }
    /// <summary>
    /// タッチガードの種類
    /// </summary>
    public enum TouchGuardKind
    {
        None,       // なし
        Invisible,  // 見えないブロックオブジェクト
        Black,      // 半透明の黒
        /// <summary>
        /// Default shares Invisible's underlying value, so any switch on the kind handles it as
        /// Invisible.
        /// </summary>
        Default = Invisible,
    }

    /// <summary>
    /// 標準ボタンの文字列定義
    /// </summary>
    public static class Button
    {
        /// <summary>はい</summary>
        public static string Yes { get { return m_Yes; } }
        /// <summary>いいえ</summary>
        public static string No { get { return m_No; } }
        /// <summary>OK</summary>
        public static string Ok { get { return m_Ok; } }

        /// <summary>ボタン文字列を初期化します。</summary>
        public static void Initialize()
        {
            // The strings are fetched from master data only on the first call; until then the
            // getters return the literal defaults below, and later calls change nothing.
            if (m_bInitialized == false)
            {
                m_Yes = Master.StringAccessor.Get("DIALOG_YES");
                m_No = Master.StringAccessor.Get("DIALOG_NO");
                m_Ok = Master.StringAccessor.Get("DIALOG_OK");
                m_bInitialized = true;
            }
        }

        private static bool m_bInitialized = false;
        private static string m_Yes = "はい";
        private static string m_No = "いいえ";
        private static string m_Ok = "OK";
    }

    /// <summary>タイトル テキスト</summary>
    [SerializeField]
    private TextMeshProUGUI m_title;

    /// <summary>メッセージ テキスト</summary>
    [SerializeField]
    private TextMeshProUGUI m_message;

    /// <summary>メッセージ テキスト：アウトラインなし</summary>
    [SerializeField]
    private Text m_messageNormalText;

    /// <summary>ボタン：親オブジェクト</summary>
    [SerializeField]
    private GameObject m_buttonRoot;
    /// <summary> ボタン：アセット</summary>
    [SerializeField]
    private GameObject m_srcButton;
    /// <summary> ボタン：設置先</summary>
    [SerializeField]
    private Transform m_buttonParent;

    /// <summary>ユーザー指定のゲームオブジェクトの設置位置の基準</summary>
    [SerializeField]
    private RectTransform m_userContentsBrother;

    /// <summary>ダイアログ内：サムネイル：親オブジェクト</summary>
    [SerializeField]
    private RectTransform m_thumbnailRoot;
    /// <summary>ダイアログ内：サムネイル：アセット</summary>
    [SerializeField]
    private GameObject m_objThumbParent;

    /// <summary>タッチガード</summary>
    [SerializeField]
    private Image m_imageTouchGuard;

    /// <summary>アニメーター</summary>
    [SerializeField]
    private Animator m_animator;

    /// <summary>選択済</summary>
    [HideInInspector]
    private bool m_selected = false;

    /// <summary>選択中のボタン</summary>
    [HideInInspector]
    private string m_selectedButton = string.Empty;

    /// <summary>trueなら強制的に破棄して終了する</summary>
    private bool m_forceExit = false;

    /// <summary>テキストコンポーネント</summary>
    private TextComponent m_textComponent = TextComponent.TMP;

    /// <summary>閉じるボタン</summary>
    [SerializeField]
    private UnityEngine.UI.Button m_buttonClose;

    /// <summary>trueで有効</summary>
    private bool m_bCloseButtonEnable = true;

    /// <summary>チェックボックスのオブジェクト</summary>
    [SerializeField]
    private GameObject m_objRootCheck;
    /// <summary>ボタン</summary>
    [SerializeField]
    private UnityEngine.UI.Button m_toggleCheck;
    /// <summary>チェックアイコン</summary>
    [SerializeField]
    private GameObject m_toggleCheckMark;
    /// <summary>テキスト</summary>
    [SerializeField]
    private TextMeshProUGUI m_textCheck;

    /// <summary>キャンセルボタン時のアセット</summary>
    [SerializeField, Header("アセット")]
    private Sprite m_spriteCancelButtonImage;

    /// <summary>ダイアログ終了遅延時間</summary>
    private float m_exitWaitTime = 0.05f;

    /// <summary>バックキーを再び受け付けるまでの残り時間</summary>
    private float m_backKeyRecastTimer = 0.0f;
    /// <summary>
    /// Seconds. OnBack resets m_backKeyRecastTimer to this and Update counts it down by frame time,
    /// so back presses within four seconds of an accepted one are ignored.
    /// </summary>
    private readonly float BACK_KEY_RECAST_TIME = 4.0f;

    /// <summary>
    /// 選択済か
    /// </summary>
    public bool selected { get { return m_selected; } }

    /// <summary>
    /// 選択しているボタンの名前
    /// </summary>
    public string selectedButton { get { return m_selectedButton; } }

    /// <summary>
    /// ダイアログPrefabを作成する
    /// </summary>
    /// <param name="parent">親にしたいゲームオブジェクト</param>
    /// <returns>Dialogクラスのインスタンス</returns>
    public static Dialog Create(GameObject parent)
    {
        // Loads the label strings before the instance exists; the new dialog is a clone of
        // DialogManager's prefab, parented under that manager.
        Button.Initialize();
        Dialog dialog = DialogManager.Instance.Create();

        return dialog;
    }

    /// <summary>
    /// ダイアログPrefabを作成する
    /// </summary>
    /// <param name="parent">親にしたいゲームオブジェクト。不要ならnull</param>
    /// <returns>Dialogクラスのインスタンス</returns>
    public static Dialog CreateWithoutCanvas(GameObject parent = null)
    {
        return Create(parent);
    }

    void Update()
    {
        // Counts down only while positive; the value may end slightly below zero, which OnBack
        // treats the same as zero.
        if (0.0f < m_backKeyRecastTimer)
        {
            m_backKeyRecastTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// タイトルを設定
    /// </summary>
    /// <param name="text">文字列</param>
    public void SetTitle(string text)
    {
        m_title.text = text;
    }

    /// <summary>
    /// よくあるタイトルでタイトルを設定する
    /// </summary>
    /// <param name="title">設定する値</param>
    public void SetTitle(Title title)
    {
        // Values not listed fall to default and leave the current title text unchanged.
        switch (title)
        {
            case Title.Caution:
                SetTitle(Master.StringAccessor.Get("DIALOG_TITLE_CAUTION"));
                break;
            case Title.Confirm:
                SetTitle(Master.StringAccessor.Get("DIALOG_TITLE_CONFIRM"));
                break;
            case Title.Result:
                SetTitle(Master.StringAccessor.Get("DIALOG_TITLE_RESULT"));
                break;
            case Title.ConnectionFailed:
                SetTitle(Master.StringAccessor.Get("DIALOG_TITLE_CONNECTION_FAILED"));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// メッセージを設定
    /// </summary>
    /// <param name="text">文字列</param>
    public void SetMessage(string text)
    {
        GameObject message = null;
        m_message.text = text;
        // Both components always receive the text, so switching components later shows the same
        // message; the legacy Text gets the string run through StringUtil.QMCRichTextParse, while
        // TMP gets it unchanged.
        m_messageNormalText.text = StringUtil.QMCRichTextParse(text);
        if (m_textComponent == TextComponent.TMP)
        {
            message = m_message.gameObject;
        }
        else
        {
            message = m_messageNormalText.gameObject;
        }
        // Empty text hides only the component in use, which is how Awake starts with no message; a
        // non-empty message reactivates that component even if it was hidden before.
        if (text.Length == 0)
        {
            message.SetActive(false);
        }
        else
        {
            message.SetActive(true);
        }
    }

    /// <summary>
    /// テキストコンポーネントを定義によって切り替える
    /// </summary>
    /// <param name="textComponent">定義</param>
    public void SetUseTextComponent(TextComponent textComponent)
    {
        // The choice is remembered so later SetMessage calls show or hide the matching component;
        // activation here does not check for an empty message, so call this before SetMessage.
        m_textComponent = textComponent;
        // TMPとTextのゲームオブジェクトを切り替え
        if (textComponent == TextComponent.Legacy)
        {
            // TMPのゲームオブジェクトを無効化
            m_message.gameObject.SetActive(false);
            m_messageNormalText.gameObject.SetActive(true);
        }
        else
        {
            // TMPのゲームオブジェクトを有効化
            m_message.gameObject.SetActive(true);
            m_messageNormalText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// メッセージのテキストコンポーネントのリッチテキスト機能を使うか
    /// </summary>
    /// <param name="bEnable">使うならtrue。使わないならfalse</param>
    public void SetEnableRichTextMessage(bool bEnable)
    {
        // Applies to both components, whichever one is currently shown.
        m_message.richText = bEnable;
        m_messageNormalText.supportRichText = bEnable;
    }

    /// <summary>
    /// 終了するときの遅延時間を設定
    /// </summary>
    /// <param name="destroyWaitTime">この場での終了遅延時間</param>
    public void SetDestroyWaitTime(float destroyWaitTime)
    {
        // Seconds handed to Destroy once the exit flag is seen; the default is 0.05.
        m_exitWaitTime = destroyWaitTime;
    }

    /// <summary>
    /// タッチガードを種類によって有効化・無効化
    /// デフォルトはInvisibleが有効になっている
    /// </summary>
    /// <param name="kind">タッチガードの種類</param>
    public void SetTouchGuard(TouchGuardKind kind)
    {
        // Reactivated first so an earlier None does not leave Invisible or Black hidden; only the
        // None branch turns it off again.
        m_imageTouchGuard.gameObject.SetActive(true);
        switch (kind)
        {
            case TouchGuardKind.None:
                // 画像を使わない
                m_imageTouchGuard.gameObject.SetActive(false);
                break;
            case TouchGuardKind.Invisible:
                // 画像は使っているが、見えない状態
                m_imageTouchGuard.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
                break;
            case TouchGuardKind.Black:
                // 画像を使い、半透明の黒を見えるようにする
                m_imageTouchGuard.color = new Color(0.0f, 0.0f, 0.0f, 0.4f);
                break;
            default:
                Debug.LogErrorFormat("不明な TouchGuardKind({0})", kind);
                break;
        }
    }

    /// <summary>
    /// 右上の閉じるボタンの有効化／無効化
    /// </summary>
    /// <param name="bEnable">trueで有効、falseで無効</param>
    public void SetEnableCloseButton(bool bEnable)
    {
        // Passing true only records the flag; the close button is shown later by AddButton when a
        // No-labelled button is added. Passing false hides it at once and also keeps a later No
        // button from showing it.
        m_bCloseButtonEnable = bEnable;

        // 無効にする場合は右上の閉じるボタンを非表示にする
        if (!m_bCloseButtonEnable)
        {
            m_buttonClose.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// ボタンが選択されたかどうかを返します。
    /// </summary>
    /// <returns>選択済ならtrue。未選択ならfalse</returns>
    public bool IsSelected()
    {
        // True from the first button press onward; nothing resets it.
        return selected;
    }

    /// <summary>
    /// どのボタンが押されたかを返します。
    /// このメソッドを使う場合は「勝手にダイアログを破壊させない、自前で破壊する」というのが前提です。
    /// </summary>
    /// <returns>押されたボタンの名前</returns>
    public string GetSelectedButton()
    {
        // Empty until a button is pressed, then the label of the most recently pressed button.
        return selectedButton;
    }

    /// <summary>
    /// 外枠を拡張してチェックボックスを表示し、チェックされていない限りはボタンを押せないようにする。
    /// </summary>
    /// <param name="uncheckedDisableButtons">チェックされていないときに押せないようにしたいボタンのList</param>
    /// <param name="text">チェックボックスの右側に表示するテキスト</param>
    public void SetActiveCheckBox(List<UnityEngine.UI.Button> uncheckedDisableButtons, string text)
    {
        m_objRootCheck.SetActive(true);

        // Awake registered the flip of the check mark first, and UnityEvent runs runtime listeners
        // in the order added, so the mark is already flipped when this one reads it: the first
        // click turns the mark on and makes the listed buttons interactable, the second turns both
        // off.
        m_toggleCheck.onClick.AddListener(() => {
            // 有効無効切り替え
            for (var i = 0; i < uncheckedDisableButtons.Count; i++)
            {
                uncheckedDisableButtons[i].interactable = m_toggleCheckMark.activeSelf;
            }
        });

        m_textCheck.text = text;

        // 初期状態ではOFF
        m_toggleCheckMark.SetActive(false);
        // 有効で始める
        m_objRootCheck.SetActive(true);
        // 有効無効切り替え
        for (var i = 0; i < uncheckedDisableButtons.Count; i++)
        {
            // Buttons start disabled to match the mark set off above; only the toggle listener can
            // enable them.
            uncheckedDisableButtons[i].interactable = false;
        }
    }

    /// <summary>
    /// ボタンを追加
    /// </summary>
    /// <param name="buttonName">ボタンの種類の名前</param>
    /// <param name="action">ボタンが押された時に呼び出される関数</param>
    /// <param name="destroyOnPushed">trueでボタンを押したときにダイアログを破壊する</param>
    /// <param name="overrrideSeLabel">デフォルトSEのラベルを上書きする。</param>
    public UnityEngine.UI.Button AddButton(string buttonName, UnityAction action = null, bool destroyOnPushed = true, string overrrideSeLabel = null)
    {
        // The button area stays hidden from Awake until the first button is added.
        if (m_buttonRoot.activeSelf == false)
        {
            m_buttonRoot.SetActive(true);
        }

        // m_srcButton is a template deactivated in Awake, so each clone must be activated;
        // SetParent with false keeps the template's local layout values under the button parent.
        var go = Instantiate(m_srcButton);

        go.SetActive(true);
        go.transform.SetParent(m_buttonParent, false);
        var txt = go.GetComponentInChildren<TextMeshProUGUI>();
        var button = go.GetComponentInChildren<UnityEngine.UI.Button>();
        // ボタンの名前を設定
        txt.text = buttonName;

        // キャンセルボタンはグレーにする
        if (txt.text == Master.StringAccessor.Get("DIALOG_NO"))
        {
            // A label equal to the master DIALOG_NO string marks the cancel button: grey text, the
            // cancel sprite, and the top-right close button shown (unless disabled) and forwarding
            // its clicks to this button's onClick, so closing acts exactly like pressing No.
            Utils.SetTmpColorByVertexGradient(ref txt, ColorDefine.Get("StatusDisable"));

            // 画像も変える
            Image img = button.GetComponent<Image>();
            img.sprite = m_spriteCancelButtonImage;

            // 右上にある閉じるボタンを設定する
            m_buttonClose.gameObject.SetActive(m_bCloseButtonEnable);
            m_buttonClose.onClick.AddListener(() =>
            {
                button.onClick.Invoke();
            });
        }

        // ボタンが押された時の処理
        // destroyOnPushedで有効だったら、押されたときにダイアログを破壊する
        button.onClick.AddListener(() =>
        {
            // Each press overwrites the label, so with several buttons the last press wins; with
            // destroyOnPushed the exit flag makes CoScenario destroy the dialog, otherwise the
            // caller must call Exit.
            m_selected       = true;
            m_selectedButton = buttonName;
            if (destroyOnPushed)
            {
                m_forceExit  = true;
            }

            // 決定SEを再生する
            if (overrrideSeLabel != null)
            {
                // An explicit label wins; otherwise the button label is matched against the
                // current master OK, Yes and No strings, and any other label, for example a custom
                // one, plays SD_OK.
                SoundPlayer.PlaySe(overrrideSeLabel);
            }
            else if (buttonName == Master.StringAccessor.Get("DIALOG_OK"))
            {
                SoundPlayer.PlaySe("SD_OK");
            }
            else if (buttonName == Master.StringAccessor.Get("DIALOG_YES"))
            {
                SoundPlayer.PlaySe("SD_YES1");
            }
            else if (buttonName == Master.StringAccessor.Get("DIALOG_NO"))
            {
                SoundPlayer.PlaySe("SD_NO1");
            }
            // 初期値として、SD_OK
            else
            {
                SoundPlayer.PlaySe("SD_OK");
            }

            if (action != null)
            {
                // The caller's action runs after the selection is recorded and the sound starts,
                // so it can already read selectedButton.
                action();
            }
        });
        return button;
    }

    /// <summary>
    /// マスターデータからはい、いいえボタンを追加する。
    /// どちらのボタンもダイアログを破壊する。
    /// </summary>
    /// <param name="onYesAction">はいが押された時に呼び出される関数</param>
    /// <param name="onNoAction">いいえが押された時に呼び出される関数</param>
    /// <returns>追加したボタンのリスト</returns>
    public List<UnityEngine.UI.Button> AddButtonSetYesNo(UnityAction onYesAction = null, UnityAction onNoAction = null)
    {
        // No is added before Yes, so it comes earlier among the button parent's children and first
        // in the returned list; its label also makes it the cancel button behind the close button.
        var btnNo  = AddButton(Master.StringAccessor.Get("DIALOG_NO") , onNoAction , true);
        var btnYes = AddButton(Master.StringAccessor.Get("DIALOG_YES"), onYesAction, true);
        return new List<UnityEngine.UI.Button>(){btnNo, btnYes};
    }

    /// <summary>
    /// マスターデータからOKボタンを追加する。
    /// ダイアログを破壊する。
    /// </summary>
    /// <param name="action">OKが押された時に呼び出される関数</param>
    /// <returns>追加したボタン</returns>
    public UnityEngine.UI.Button AddButtonSetOK(UnityAction action = null)
    {
        return AddButton(Master.StringAccessor.Get("DIALOG_OK"), action, true);
    }

    /// <summary>
    /// ボタンの上にユーザー指定のゲームオブジェクトを表示する
    /// </summary>
    /// <param name="go">表示するゲームオブジェクト</param>
    public void AddUserContents(GameObject go)
    {
        // Inserting at the placeholder's index pushes the placeholder down one, so repeated calls
        // keep call order ahead of it: with the placeholder at index 2, the first object goes to 2
        // and the placeholder to 3, then the second object goes to 3.
        go.transform.SetParent(m_userContentsBrother.parent, false);
        go.transform.SetSiblingIndex(m_userContentsBrother.GetSiblingIndex());
    }

    /// <summary>
    /// Each thumbnail gets its own clone of the inactive holder template under m_thumbnailRoot,
    /// which is revealed on the first call; the thumbnail is moved into that clone keeping its
    /// local values.
    /// </summary>
    public void AddUserContentsForThumbnail(Thumbnail.ThumbnailBase thumb)
    {
        m_thumbnailRoot.gameObject.SetActive(true);
        
        GameObject g = Instantiate(m_objThumbParent);
        g.SetActive(true);
        g.transform.SetParent(m_thumbnailRoot, false);

        thumb.transform.SetParent(g.transform, false);
    }

    /// <summary>
    /// ダイアログを破棄します。
    /// </summary>
    public void Exit()
    {
        // Only raises the flag; CoScenario destroys the object on its next check, after
        // m_exitWaitTime.
        m_forceExit = true;
    }

    /// <summary>
    /// コルーチンの管理
    /// </summary>
    /// <returns>コルーチン</returns>
    private System.Collections.IEnumerator CoScenario()
    {
        // The flag is checked before the first yield, so an Exit called before Start ends the
        // dialog on its first pass.
        while (m_forceExit == false)
        {
            yield return new WaitForEndOfFrame();
        }
        // OnDestroy runs when this delayed destroy completes and releases the back-key
        // registration.
        Destroy(gameObject, m_exitWaitTime);
    }

    void Awake()
    {
        // Resets every visual part so a fresh instance shows only its frame until callers
        // configure it: empty title and message, invisible guard, rich text on, TMP message.
        Button.Initialize();
        SetTitle(string.Empty);
        SetMessage(string.Empty);
        SetTouchGuard(TouchGuardKind.Invisible);
        SetEnableRichTextMessage(true);

        // テキストの初期値
        SetUseTextComponent(TextComponent.TMP);

        // 右Xボタンの設定
        m_buttonClose.gameObject.SetActive(false);

        // The thumbnail holder and the button template are hidden so that only their clones
        // appear.
        m_objThumbParent.SetActive(false);

        // チェックボックス
        m_objRootCheck.SetActive(false);

        // ボタンが追加されるまでは非表示
        m_buttonRoot.SetActive(false);

        // テンプレート用のボタン
        m_srcButton.SetActive(false);

        // ダイアログ内に任意ゲームオブジェクト表示用ゲームオブジェクト
        m_userContentsBrother.gameObject.SetActive(false);

        // This listener flips the check mark and is registered before any SetActiveCheckBox
        // listener, which relies on running after it.
        m_toggleCheck.onClick.AddListener(() => {
            SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
            m_toggleCheckMark.SetActive(!m_toggleCheckMark.activeSelf);
        });
    }

    void Start()
    {
        // The key includes the instance id, so several open dialogs keep separate entries and
        // OnDestroy removes exactly this one.
        if (BackKeyManager.Instance != null)
        {
            // Android バックキー登録
            BackKeyManager.Instance.Regist(("Dialog:" + GetInstanceID()), OnBack);
        }

        // アニメーターの起動
        m_animator.SetTrigger("in");

        // The coroutine belongs to this component, so it stops when the object is destroyed.
        StartCoroutine(CoScenario());
    }

    void OnDestroy()
    {
        if (BackKeyManager.Instance != null)
        {
            // Android バックキー解除
            BackKeyManager.Instance.Unregist(("Dialog:" + GetInstanceID()));
        }
    }

    private void OnBack()
    {
        // Ignores presses while the countdown from an accepted press is still running.
        if (0.0f < m_backKeyRecastTimer)
        {
            return;
        }
        m_backKeyRecastTimer = BACK_KEY_RECAST_TIME;

        // With a visible close button, the back key acts like pressing No through the close
        // button's forwarding listener; otherwise it only shows the DIALOG_BACK_KEY_INVALID
        // notification. Both paths restart the countdown.
        if (m_buttonClose.gameObject.activeSelf)
        {
            m_buttonClose.onClick.Invoke();
        }
        else
        {
            SingletonBehaviour<GameNotification>.Instance.Request(Master.StringAccessor.Get("DIALOG_BACK_KEY_INVALID"), false);
        }
    }
}
