/*
 * Shows the result of a gacha draw. Start copies the drawn fragment cards, extra rewards and
 * characters to unlock from the scene arguments, or builds its own set when none are given. It
 * places one card thumbnail into each of the fixed slots, clones one slot per extra reward, and
 * loads a tutorial script chosen by the best rarity drawn. Update then steps a state machine: it
 * waits for the character messages, then either plays the tutorial and exits, or enables the
 * buttons and posts a gift notice. A confirmed draw-again makes Exit return exec parameters with
 * one more draw's cost deducted.
 */
using static ObjNullChecker;

using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GachaResult : MyPageSceneBase
{
    [SerializeField, NotNull, Header("GameObjects")]
    private GameObject m_cardPos;

    [SerializeField, NotNull]
    private Transform m_transformCardRoot;

    [SerializeField, NotNull]
    private GameObject m_extraPos;

    [SerializeField, NotNull]
    private Transform m_transformExtraRoot;

    [SerializeField, NotNull]
    private Button m_buttonOnce;

    [SerializeField, NotNull]
    private GameObject m_objPresent;

    [SerializeField, NotNull]
    public TextMeshProUGUI m_textPresent;

    [SerializeField, NotNull]
    public TextMeshProUGUI m_textResult;

    [SerializeField, NotNull]
    private Animator m_animatorGacha;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard1;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard2;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard3;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard4;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard5;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard6;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard7;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard8;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard9;

    [SerializeField, NotNull]
    private RectTransform m_rectTransformCard10;

    [SerializeField, NotNull]
    private Image m_imageIcon;

    /// <summary>
    /// Cost and draw count used by the confirmation text, by the visibility test for the draw-again
    /// button, and by the values Exit hands back.
    /// </summary>
    private Gacha.ExecParam m_execParam;     //ガチャ実行に必要なパラメータ

    /// <summary>
    /// Upper bound on the cards Start takes from its locally built list. Only ten card slots are
    /// registered, so setCardList can place at most ten thumbnails.
    /// </summary>
    public int m_cardNum = 10;

    private List<Thumbnail.FragmentsThumbnail> m_listThumb = new List<Thumbnail.FragmentsThumbnail>();

    /// <summary>
    /// Upper bound on distinct extra rewards kept from the locally built list. Entries whose
    /// category and id repeat are merged into an earlier entry and don't count toward this bound.
    /// </summary>
    public int m_extraNum = 5;

    private List<Thumbnail.ThumbnailBase> m_listThumbExtra = new List<Thumbnail.ThumbnailBase>();

    private List<Gacha.FragmentsParam> m_listCardData = new List<Gacha.FragmentsParam>();

    private List<Gacha.ExtraParam> m_listExtraData = new List<Gacha.ExtraParam>();

    /// <summary>
    /// Card slot transforms in order one to ten. setCardList puts the card at index i into entry i,
    /// so a card list longer than this list makes the indexer throw.
    /// </summary>
    private List<RectTransform> m_listRectTransformCard = new List<RectTransform>();

    /// <summary>
    /// Characters whose unlock is announced. When this is non-empty, the state machine stays in
    /// CallChara until the unlock message's callback runs.
    /// </summary>
    private List<QmaEnums.CharaId> m_listOpenChara = new List<QmaEnums.CharaId>();

    // 追加コンテンツ I-TYPE対応
    private bool m_isExecOnce = false;

    /// <summary>
    /// Update's progress states. CallChara and TutorialEnd do nothing by themselves and are left
    /// only through callbacks or coroutines; Wait is never left.
    /// </summary>
    private enum Status
    {
        Start,
        CallChara,
        Tutorial,
        TutorialEndWait,
        TutorialEnd,
        InitButton,
        Wait,
    }

    /// <summary>
    /// Set as the new-student and character-unlock messages are opened in turn, and reset to None
    /// when the last one closes.
    /// </summary>
    enum StatusNewStudent
    {
        None,
        CallNewStudent,
        CallOpenChara,
    }

    public struct InfoTypePackage
    {
        public string Name;
        public Thumbnail.FragmentsInfoType FragmentsType;

        public InfoTypePackage(string _name, Thumbnail.FragmentsInfoType _fragmentsType)
        {
            Name = _name;
            FragmentsType = _fragmentsType;
        }
    }

    /// <summary>
    /// Display names paired with thumbnail info modes. getInfoTypeNames and OnTapCycle both index
    /// this list, so a name's position selects its mode.
    /// </summary>
    private static List<InfoTypePackage> infoTypeList = new List<InfoTypePackage>()
    {
        new InfoTypePackage("イラスト", Thumbnail.FragmentsInfoType.None),
        new InfoTypePackage("全ステータス", Thumbnail.FragmentsInfoType.StatusAll),
        new InfoTypePackage("攻撃力", Thumbnail.FragmentsInfoType.StatusAtk),
        new InfoTypePackage("防御力", Thumbnail.FragmentsInfoType.StatusDef),
        new InfoTypePackage("スキル", Thumbnail.FragmentsInfoType.Skill),
    };

    /// <summary>
    /// Returns the display names in list order, so index i of the result matches the _index that
    /// OnTapCycle expects.
    /// </summary>
    private string[] getInfoTypeNames()
    {
        List<string> names = new List<string>();
        for (int i = 0; i < infoTypeList.Count; ++i)
        {
            names.Add(infoTypeList[i].Name);
        }

        return names.ToArray();
    }

    /// <summary>
    /// Input handed to the scene through userData.sceneArg. Start copies the lists item by item
    /// into its own fields and keeps the ExecParam reference.
    /// </summary>
    public class SceneArgs
    {
        public bool isTutorial = false;                                         //チュートリアルフラグ
        public int numGift = 0;                                                 //プレゼント保管数
        public List<Gacha.FragmentsParam> fragmentsParamList = new List<Gacha.FragmentsParam>();     //フラグメンツリスト
        public List<Gacha.ExtraParam> ExtraParamList = new List<Gacha.ExtraParam>();        //それ以外のリスト
        public List<QmaEnums.CharaId> listOpenChara = new List<QmaEnums.CharaId>(); //開放対象のキャラクターリスト
        public Gacha.ExecParam ExecParam = new Gacha.ExecParam();
    }

    /// <summary>
    /// Result stored in userData.sceneReturn by Exit. Its ExecParam carries updated costs only
    /// after the player confirms a draw-again.
    /// </summary>
    public class SceneReturn
    {
        public Gacha.ExecParam ExecParam = new Gacha.ExecParam();
    }

    // ステータスの管理用
    private Status m_Status;
    private StatusNewStudent m_flagNewStudents;

    // 追加当選したプレゼントボックスに入ったものをカウント
    private int m_numGift;

    /// <summary>
    /// Tutorial scripts chosen in Start by the best rarity drawn: index 2 for UltimateRare or
    /// higher, index 1 for SuperSuperRare, index 0 otherwise.
    /// </summary>
    private const string FILENAME_TS_GACHA_RESULT_0 = "SceneData/Tutorial/TutorialScript/Tutorial13_2.txt";
    private const string FILENAME_TS_GACHA_RESULT_1 = "SceneData/Tutorial/TutorialScript/Tutorial13_2_1.txt";
    private const string FILENAME_TS_GACHA_RESULT_2 = "SceneData/Tutorial/TutorialScript/Tutorial13_2_2.txt";

    // チュートリアスクリプト
    private TutorialScript m_tutorialScript = null;

    // チュートリアスクリプト実行
    private bool m_isTutorial;

    // ダイアログ一時停止用
    private IEnumerator m_coDialog;

    // ボイス
    private bool m_isPlayVoice;
    void OnDestroy()
    {
    }

    /// <summary>
    /// Runs before the scene exits, once Awake has registered it. It starts a black wipe and waits
    /// until the wipe finishes.
    /// </summary>
    IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return ScreenInfo.WaitWipe();
    }

    /// <summary>
    /// Registers the fade-out to run before exit and makes the footer menu non-interactable while
    /// the result is on screen.
    /// </summary>
    void Awake()
    {
        base.Awake();

        // 終了用コルーチンを追加
        CoPreExitUserProcess = this.CoFadeOut();

        SingletonBehaviour<FooterMenu>.Instance.SetInteractable(false);
    }
    protected override IEnumerator Start()
    {
        // Tracks the highest rarity_after among the cards. The comparisons rely on the order of
        // the Rarity values, with Normal as the starting floor.
        QmaEnums.Rarity rarity_max = QmaEnums.Rarity.Normal;

        m_isExecOnce = false;
        SceneArgs args = null;
        // If sceneArg is missing or isn't a SceneArgs, args stays null and the else branch
        // supplies the data instead.
        if (null != userData.sceneArg)
        {
            args = userData.sceneArg as SceneArgs;
        }

        if (null != args)
        {
            foreach (var curr in args.fragmentsParamList)
            {
                if (rarity_max < curr.rarity_after)
                {
                    rarity_max = curr.rarity_after;
                }
                m_listCardData.Add(curr);
            }
            foreach (var curr in args.ExtraParamList)
            {
                m_listExtraData.Add(curr);
            }
            foreach (var curr in args.listOpenChara)
            {
                m_listOpenChara.Add(curr);
            }

            m_isTutorial = args.isTutorial;
            m_numGift = args.numGift;

            m_execParam = args.ExecParam;
        }
        else
        {
            //テスト項目

            //当たる枚数
            List<Gacha.FragmentsParam> dummy = new List<Gacha.FragmentsParam>()
            {
                new Gacha.FragmentsParam(){id = 10101, serial = 0, isNew = true, isDirect = true, isPresent = false, rarity_first = QmaEnums.Rarity.Normal, rarity_after = QmaEnums.Rarity.Normal},       // NW, direct
                new Gacha.FragmentsParam(){id = 10107, serial = 0, isNew = false, isDirect = false, isPresent = true, rarity_first = QmaEnums.Rarity.Rare, rarity_after = QmaEnums.Rarity.SuperRare},         // Rare -> SR, present
                new Gacha.FragmentsParam(){id = 10107, serial = 0, isNew = false, isDirect = true, isPresent = false, rarity_first = QmaEnums.Rarity.SuperRare, rarity_after = QmaEnums.Rarity.SuperRare},// SR -> SR, direct
                new Gacha.FragmentsParam(){id = 10110, serial = 0, isNew = false, isDirect = true, isPresent = false, rarity_first = QmaEnums.Rarity.Rare, rarity_after = QmaEnums.Rarity.SuperSuperRare},          // Rare -> SSR, direct
                new Gacha.FragmentsParam(){id = 10110, serial = 0, isNew = false, isDirect = false, isPresent = true, rarity_first = QmaEnums.Rarity.SuperRare, rarity_after = QmaEnums.Rarity.SuperSuperRare},      // SR -> SSR, present
                new Gacha.FragmentsParam(){id = 10110, serial = 0, isNew = false, isDirect = false, isPresent = true, rarity_first = QmaEnums.Rarity.SuperSuperRare, rarity_after = QmaEnums.Rarity.SuperSuperRare},// SSR -> SSR, present
                new Gacha.FragmentsParam(){id = 10107, serial = 0, isNew = false, isDirect = false, isPresent = true, rarity_first = QmaEnums.Rarity.Rare, rarity_after = QmaEnums.Rarity.UltimateRare},       // Rare -> UR, present
                new Gacha.FragmentsParam(){id = 10107, serial = 0, isNew = false, isDirect = false, isPresent = true, rarity_first = QmaEnums.Rarity.SuperRare, rarity_after = QmaEnums.Rarity.UltimateRare},     // SR -> UR, present
                new Gacha.FragmentsParam(){id = 10107, serial = 0, isNew = false, isDirect = false, isPresent = true, rarity_first = QmaEnums.Rarity.SuperSuperRare, rarity_after = QmaEnums.Rarity.UltimateRare},// SSR -> UR, present
                new Gacha.FragmentsParam(){id = 10107, serial = 0, isNew = false, isDirect = false, isPresent = true, rarity_first = QmaEnums.Rarity.UltimateRare, rarity_after = QmaEnums.Rarity.UltimateRare},// UR -> UR, present
            };

            //追加当選
            List<Gacha.ExtraParam> dummyExtra = new List<Gacha.ExtraParam>()
            {
                new Gacha.ExtraParam()
                {
                    category = QmaEnums.ItemCategory.Item, id=300001, serial=0, num=1, isNew=false, isDirect=false, isPresent=true, exParam=null
                },
                new Gacha.ExtraParam()
                {
                    category = QmaEnums.ItemCategory.Item, id=300002, serial=0, num=1, isNew=false, isDirect=true, isPresent=false, exParam=null
                },
                new Gacha.ExtraParam()
                {
                    category = QmaEnums.ItemCategory.Item, id=300003, serial=0, num=1, isNew=false, isDirect=false, isPresent=true, exParam=null
                },
                new Gacha.ExtraParam()
                {
                    category = QmaEnums.ItemCategory.Item, id=300004, serial=0, num=1, isNew=false, isDirect=true, isPresent=false, exParam=null
                },
                new Gacha.ExtraParam()
                {
                    category = QmaEnums.ItemCategory.Item, id=300005, serial=0, num=1, isNew=false, isDirect=false, isPresent=true, exParam=null
                }
            };

            {
                // cnt starts at 1, so a card is added only while cnt is at most m_cardNum. With
                // m_cardNum 10, all ten entries are kept; an eleventh would hit continue and be
                // skipped. Cards marked isPresent also raise m_numGift.
                int cnt = 1;
                foreach (Gacha.FragmentsParam curr in dummy)
                {
                    if (cnt > m_cardNum)
                    {
                        continue;
                    }
                    ++cnt;

                    if (rarity_max < curr.rarity_after)
                    {
                        rarity_max = curr.rarity_after;
                    }

                    if (curr.isPresent)
                    {
                        ++m_numGift;
                    }
                    m_listCardData.Add(curr);
                }
            }

            {
                // An entry whose category and id are already in the list adds its num to that
                // entry and is not appended. Only the first m_extraNum distinct entries are
                // appended, while cnt keeps counting past that limit.
                int cnt = 0;
                foreach (Gacha.ExtraParam curr in dummyExtra)
                {
                    bool bSame = true;
                    foreach (Gacha.ExtraParam curr2 in m_listExtraData)
                    {
                        if (curr2.category == curr.category && curr2.id == curr.id)
                        {
                            curr2.num += curr.num;
                            bSame = false;
                            break;
                        }
                    }
                    if (bSame)
                    {
                        if (cnt < m_extraNum)
                        {
                            m_listExtraData.Add(curr);
                        }
                        ++cnt;
                    }
                }
            }

            m_listOpenChara.Add(QmaEnums.CharaId.Aiko);
            m_listOpenChara.Add(QmaEnums.CharaId.Hald);

            m_execParam = new Gacha.ExecParam();
            m_execParam.gachaLayoutType = QmaEnums.GachaLayoutType.Stone;
            m_execParam.gachaId = 1;
            m_execParam.costBefore = 10;
            m_execParam.costAfter = 8;
            m_execParam.costName = "輝石";
            m_execParam.costUnitName = "個";
            m_execParam.num = 3;
            m_execParam.cost = 2;
            m_execParam.limitNum = 1;  // 追加コンテンツ I-TYPE対応

            // チュートリアルボイスが読み込まれていないと再生されない
            SoundPlayer.LoadMetisVoice();
            yield return (SoundPlayer.IsMenuVoiceLoading(SoundPlayer.CharaId.metis));
        }

        // Slots are registered in order so that the card at index i in m_listCardData lands in
        // slot i+1.
        m_listRectTransformCard.Add(m_rectTransformCard1);
        m_listRectTransformCard.Add(m_rectTransformCard2);
        m_listRectTransformCard.Add(m_rectTransformCard3);
        m_listRectTransformCard.Add(m_rectTransformCard4);
        m_listRectTransformCard.Add(m_rectTransformCard5);
        m_listRectTransformCard.Add(m_rectTransformCard6);
        m_listRectTransformCard.Add(m_rectTransformCard7);
        m_listRectTransformCard.Add(m_rectTransformCard8);
        m_listRectTransformCard.Add(m_rectTransformCard9);
        m_listRectTransformCard.Add(m_rectTransformCard10);

        // The cost label and icon appear only when the draw consumed something. For example,
        // costBefore 10, costAfter 8 and cost 2 show "(2" plus the unit name and ")".
        if (m_execParam.costBefore != m_execParam.costAfter)
        {
            m_textResult.text = "(" + m_execParam.cost.ToString() + m_execParam.costUnitName + ")";
            // 実行数だけ所持メダル数が減っている時はガチャの種別ごとにアイコンを取得して1回ガチャのコストアイコンに反映する処理が入っている
            m_imageIcon.sprite = GachaSelect2.GetIcon(m_execParam.gachaLayoutType);
            // Hides the icon when GetIcon yields no sprite for this layout type, so an empty image
            // isn't shown.
            if (m_imageIcon.sprite == null)
            {
                m_imageIcon.gameObject.SetActive(false);
            }
        }
        else
        {
            m_textResult.gameObject.SetActive(false);
        }

        // Thumbnails are built here, before any message scene or tutorial starts, so they are
        // already in place when those appear.
        setCardList();
        setExtraList();

        // キャラ開放がなければこのメッセージは表示しない
        if (0 < m_listOpenChara.Count)
        {
            // 新人情報監視用シーンを生成
            m_flagNewStudents = StatusNewStudent.CallNewStudent;
            // Starts the chain: the NewStudent callback opens the character-unlock message, and
            // that message's callback moves Update from CallChara to Tutorial.
            SingletonBehaviour<NewStudent>.Instance.Create(() => { CallbackNewStudent(); });
        }

        if (m_isTutorial)
        {
            m_tutorialScript = TutorialScript.GetInstance();
            m_tutorialScript.Initialize();

            // For example, a best card of SuperSuperRare fails the first test, passes the second,
            // and loads the _1 script. The yield below then waits until loading finishes.
            if (rarity_max >= QmaEnums.Rarity.UltimateRare)
            {
                m_tutorialScript.LoadScript(FILENAME_TS_GACHA_RESULT_2);
            }
            else if (rarity_max >= QmaEnums.Rarity.SuperSuperRare)
            {
                m_tutorialScript.LoadScript(FILENAME_TS_GACHA_RESULT_1);
            }
            else
            {
                m_tutorialScript.LoadScript(FILENAME_TS_GACHA_RESULT_0);
            }

            // シナリオファイルの読み込みが完了してから、処理を実行する
            yield return (m_tutorialScript.IsLoadedScript());
        }

        m_objPresent.SetActive(false);

        // Buttonの時のみ表示
        // その時消費数で今所持数より多ければガチャを非表示（StarterScene対応で10連切り替えも有効になってしまった）
        if (m_execParam.gachaId == 0)
        {
            m_buttonOnce.gameObject.SetActive(false);
        }
        else
        {
            m_buttonOnce.gameObject.SetActive(false);
        }
        // The back button stays locked until setButton runs in the InitButton state.
        m_backButton.interactable = false;

        // The base start completes before ScreenInfo.WipeOut reveals the screen.
        yield return base.Start();

        // 画面表示
        ScreenInfo.WipeOut();
    }

    /// <summary>
    /// Runs when the new-student scene finishes. It opens the unlock message if there are
    /// characters to announce, and otherwise only clears the flag.
    /// </summary>
    private void CallbackNewStudent()
    {
        if (0 < m_listOpenChara.Count)
        {
            // 初めて登場するキャラ情報を取得する
            m_flagNewStudents = StatusNewStudent.CallOpenChara;
            SingletonBehaviour<OpenCharacterMessage>.Instance.Create(m_listOpenChara, () => { CallbackOpenChara(); });
        }
        else
        {
            m_flagNewStudents = StatusNewStudent.None;
        }
    }

    /// <summary>
    /// Ends the message chain. It resets m_isPlayVoice so the voice plays in InitButton, and sets
    /// Status to Tutorial, releasing Update from CallChara.
    /// </summary>
    private void CallbackOpenChara()
    {
        m_flagNewStudents = StatusNewStudent.None;
        m_isPlayVoice = false;
        m_Status = Status.Tutorial;
    }

    /// <summary>
    /// Advances at most one state per frame. In a tutorial run the flow is Start, then Tutorial,
    /// TutorialEnd, TutorialEndWait and back to TutorialEnd, and the scene exits. Otherwise it goes
    /// Start, Tutorial, InitButton and finally Wait, where it stays.
    /// </summary>
    protected override void Update()
    {
        switch (m_Status)
        {
            case Status.Start:
                // With characters to unlock, the flow waits in CallChara until CallbackOpenChara
                // sets Status to Tutorial.
                if (0 < m_listOpenChara.Count)
                {
                    m_Status = Status.CallChara;
                }
                else
                {
                    m_Status = Status.Tutorial;
                }
                break;

            case Status.CallChara:
                //メッセージ表示においてはしない
                break;

            case Status.Tutorial:
                // Status moves to TutorialEnd at once, so the coroutine is started only once. The
                // coroutine itself later sets TutorialEndWait.
                if (m_isTutorial && null != m_tutorialScript)
                {
                    StartCoroutine(CoExecTutorial());
                    m_Status = Status.TutorialEnd;
                }
                else
                {
                    m_Status = Status.InitButton;
                }
                break;

            // CoExecTutorialWait runs synchronously up to its first yield when started. It sets
            // TutorialEnd before returning, so this case starts it only once.
            case Status.TutorialEndWait:
                StartCoroutine(CoExecTutorialWait());
                break;

            case Status.TutorialEnd:
                break;

            // Reached only outside the tutorial. It wires the buttons, plays the voice if it
            // hasn't played yet, and moves to Wait.
            case Status.InitButton:
                setButton();
                if (m_isPlayVoice == false)
                {
                    m_isPlayVoice = true;
                    SoundPlayer.PlayVoice("VOM_MTS_SYS_061");
                }
                m_Status = Status.Wait;

                // ガチャ通知
                if (0<m_numGift)
                {
                    // The master string is formatted with the number of cards sent to the present
                    // box.
                    string msg = string.Format(Master.StringAccessor.Get("GACHA_SEND_GIFT"), m_numGift);
                    SingletonBehaviour<GameNotification>.Instance.Request(msg, false);
                }
                // 自動フラッシュをONする。これ以降の通知はFlushしないとポップアップが表示されない。
                if (SingletonBehaviour<GameNotification>.Instance.IsAutoFlush == false)
                {
                    SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = true;
                    SingletonBehaviour<GameNotification>.Instance.Flush();
                }
                break;

            // The dialog coroutine is stepped here by calling MoveNext each frame, not by
            // StartCoroutine. The WaitForEndOfFrame it yields is therefore not waited on; each
            // frame advances one loop step. When the coroutine finishes, the field is cleared so
            // the button can create a new dialog.
            case Status.Wait:
                if (null != m_coDialog)
                {
                    if (m_coDialog.MoveNext() == false)
                    {
                        m_coDialog = null;
                    }
                }
                break;
        }



        base.Update();
    }

    /// <summary>
    /// Plays every cut of the loaded script, drops the script reference, and hands off to
    /// TutorialEndWait so that Update starts the exit step.
    /// </summary>
    IEnumerator CoExecTutorial()
    {
        yield return m_tutorialScript.CoPlayCutAll();

        // 一つ目のチュートリアル終了
        m_tutorialScript = null;

        m_Status = Status.TutorialEndWait;

        yield return null;
    }

    /// <summary>
    /// Destroys the tutorial script singleton and leaves the scene; the status change keeps Update
    /// from starting this coroutine again.
    /// </summary>
    IEnumerator CoExecTutorialWait()
    {
        TutorialScript.DestroyInstance();
        Exit();

        m_Status = Status.TutorialEnd;
        yield return null;
    }

    /// <summary>
    /// Shows a message with a single button and finishes one frame after that button is pressed.
    /// </summary>
    IEnumerator CoDialogItemFull(int numGift)
    {
        string msg = numGift.ToString() + "枚のカードがプレゼントへ送られました";
        bool bOk = false;
        Dialog dialog = Dialog.CreateWithoutCanvas();
        dialog.SetMessage(msg);
        dialog.AddButton(Master.StringAccessor.Get("DIALOG_YES"), () => { bOk = true; });

        yield return new WaitWhile(() => !bOk);
        yield return null;
    }

    /// <summary>
    /// Without a confirmed draw-again, the return carries a freshly constructed ExecParam.
    /// </summary>
    public override void Exit()
    {
        SceneReturn userReturn = new SceneReturn();

        // ガチャを実行した場合（10連協会も）
        if (m_isExecOnce)
        {
            // 連数、コストは1回分
            userReturn.ExecParam = m_execParam;

            // 以前の所持値を更新する
            userReturn.ExecParam.costBefore = m_execParam.costAfter;

            // 1回分だけ減らす
            userReturn.ExecParam.costAfter = m_execParam.costAfter - m_execParam.cost;
        }

        userData.sceneReturn = userReturn;
        //ガチャ演出画面を経由するため、ここで止めないといけない。
        //通常時はGachaFinish.csでOpenFinish()が実施される為flush()で止めている。
        SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = false;

        base.Exit();
    }
    /// <summary>
    /// Builds one thumbnail per card in m_listCardData order. It gives each one its slot index as
    /// selectNo, then tells the animator how many cards to show through cardTotal.
    /// </summary>
    void setCardList()
    {
        int cnt = 0;

        foreach (var curr in m_listCardData)
        {
            // ここでThumbnailを生成
            Thumbnail.FragmentsThumbnail card = Thumbnail.Factory.CreateFragmentsThumbnail(
                m_listRectTransformCard[cnt],
                Thumbnail.Factory.ThumbnailSize.Normal
                );

            card.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Get;

            // A nonzero serial means the card exists as a user instance, so its data comes from
            // the fragments cache. A zero serial falls back to the master detail looked up by id.
            if (curr.serial != 0)
            {
                // 当たり後のパラメータで生成
                QmaFragmentsData cardData = ResponseCacheBase<FragmentsCache>.Instance.Find(curr.serial);
                card.SetFromInstance(cardData);
            }
            else
            {
                QmaTableTypes.FragmentsDetail fragments = Master.FragmentsAccessor.Find(curr.id);
                card.SetFromDetail(fragments);
            }
            card.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);
            card.touchMode = Thumbnail.ThumbnailBase.ButtonMode.ToolTip;
            card.ToolTipText = null;
            card.isNew = curr.isNew;
            card.isPresent = curr.isPresent;
            card.isPresentVisible = true;
            card.SetCollisionEnable(true);
            card.selectNo = cnt;
            ++cnt;
            m_listThumb.Add(card);
        }
        m_animatorGacha.SetInteger("cardTotal", cnt);
    }

    /// <summary>
    /// Called once, from the InitButton state. It unlocks the back button, decides whether to show
    /// the draw-again button, and hooks each card's long tap to open its detail scene.
    /// </summary>
    void setButton()
    {
        m_backButton.interactable = true;

        //トークンが足りないかどうかの判定
        bool isNonToken = false;
        // isNonToken is true only when limitNum is exactly 1; zero, negative and values above 1
        // leave it false.
        if (m_execParam.limitNum > 0)
        {
            if (m_execParam.limitNum == 1)
            {
                isNonToken = true;
            }
        }

        // Buttonの時のみ表示
        // その時消費数で今所持数より多ければガチャを非表示（StarterScene対応で10連切り替えも有効になってしまった）
        if ((m_execParam.gachaId != 0) && (m_execParam.costAfter >= m_execParam.cost) && (m_execParam.cost != 0)
            && !isNonToken)
        {
            m_buttonOnce.gameObject.SetActive(true);
            m_buttonOnce.onClick.AddListener(delegate {

                SoundPlayer.PlaySe("SD_MODE_SELECT");

                // A dialog is created only when none is pending, so repeated taps don't stack
                // confirmations.
                if (null == m_coDialog)
                {
                    m_coDialog = CoDialog();
                }
            });
        }

        foreach (var fragmentsThumb in m_listThumb)
        {
            // Each lambda captures its own thumbnail and reads itemId and serialId at tap time.
            fragmentsThumb.onLongTap.AddListener(m =>
            {
                CallOtherFragmentDetail(fragmentsThumb.itemId, fragmentsThumb.serialId);
            });
        }
    }
    
    /// <summary>
    /// For each extra reward, clones the m_extraPos template under the template's own parent,
    /// activates the clone, and builds a reward thumbnail inside it. With no extras, the whole
    /// extra area is hidden.
    /// </summary>
    void setExtraList()
    {
        // 枠の数だけアイテムが当たったら表示する
        if (0 < m_listExtraData.Count)
        {
            int cnt = 0;
            foreach (var curr in m_listExtraData)
            {
                // ここでThumbnailを生成
                GameObject extraObj = Instantiate(m_extraPos);
                extraObj.transform.SetParent(m_extraPos.transform.parent, false);
                extraObj.SetActive(true);

                Thumbnail.ThumbnailBase extraThumb = Thumbnail.Factory.CreateRewardThumbnail(
                    extraObj.transform,
                    curr.category,
                    curr.id,
                    curr.serial,
                    curr.num,
                    curr.isNew,
                    curr.isDirect,
                    curr.exParam
                    );
                extraThumb.isPresent = curr.isPresent;

                ++cnt;
                m_listThumbExtra.Add(extraThumb);
            }
        }
        else
        {
            m_transformExtraRoot.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Switches every card thumbnail to the info mode at _index in infoTypeList; an index outside 0
    /// to 4 throws. The select sound is played once per thumbnail.
    /// </summary>
    void OnTapCycle(int _index)
    {
        foreach (var fragmentsThumb in m_listThumb)
        {
            fragmentsThumb.infoType = infoTypeList[_index].FragmentsType;
            SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        }
    }

    //--------------------------------------------------------
    // その他カードの詳細へ飛んだ時の処理
    //--------------------------------------------------------
    void CallOtherFragmentDetail(uint id, ulong serial)
    {
        StartCoroutine(CallFragmentDetail(id, serial));
    }

    /// <summary>
    /// Pushes the "FragmentsDetials" scene with the fragment id. It waits for the scene coroutine
    /// and then for the return callback, so the caller resumes only after the detail scene closes.
    /// </summary>
    IEnumerator CallFragmentDetail(uint id, ulong serial)
    {
        bool bOk = false;

        // フラグメンツ詳細のシーンを呼び出す
        System.Collections.Hashtable sceneArg = new System.Collections.Hashtable();
        sceneArg["fragmentsId"] = id;
        var coEventDetail = StartCoroutine(
            co_scene_stack(
                "FragmentsDetials",
                sceneArg,
                (user) => { bOk = true; })
                );
        yield return coEventDetail;

        yield return new WaitWhile(() => !bOk);

        yield return null;
    }

    /// <summary>
    /// Builds and shows the draw-again confirmation, then polls until a button is chosen. Yes marks
    /// the draw as confirmed and exits; No just ends, letting Update clear m_coDialog.
    /// </summary>
    IEnumerator CoDialog()
    {
        QmaUserInstanceData userData = ResponseCacheBase<UserDataCache>.Instance.Get();
         int numFragments = ResponseCacheBase<FragmentsCache>.Instance.List.Count;

        string msg = string.Empty;

        // 現在の消費可能総数値と1回分のコスト値
        uint before = m_execParam.costAfter;
        // The uint subtraction can't wrap on this path, because the button is shown only when
        // costAfter is at least cost. For example, 8 and 2 display "8 → 6".
        uint after = before - m_execParam.cost;
        
        // A cost of zero uses the free-draw message, which shows only the draw count.
        if (0 < m_execParam.cost)
        {
            msg = string.Format(Master.StringAccessor.Get("GACHA_CONFIRM"), m_execParam.num, m_execParam.costName, (m_execParam.cost.ToString() + m_execParam.costUnitName));
            msg += "\n\n所持"+ (m_execParam.costName).ToString();
            msg += "\n" + before.ToString() + m_execParam.costUnitName + " → <color=#ff0000ff>" + after.ToString() + "</color>" + m_execParam.costUnitName;
        }
        else
        {
            msg = string.Format(Master.StringAccessor.Get("GACHA_CONFIRM_FREE"), m_execParam.num);
        }

        // Warns when the draw could overflow the fragment storage. For example, a trunk of 100
        // holding 95 cards and drawing 10 gives 105 > 100, so the warning reports 5 free slots.
        if (userData.FragmentsTrunkSize < numFragments + m_execParam.num)
        {
            int enableNum = (int)userData.FragmentsTrunkSize - numFragments;
            msg += "\n\n";
            msg += string.Format(Master.StringAccessor.Get("GACHA_WARN_NUM"), enableNum);
        }
        Dialog dialog = Dialog.Create(gameObject);
        dialog.SetTitle(Dialog.Title.Confirm);
        dialog.SetMessage(msg);
        dialog.AddButtonSetYesNo();

        // Polled once per Update step, since this coroutine is driven by MoveNext from Update.
        while (false == dialog.IsSelected())
        {
            yield return new WaitForEndOfFrame();
        }

        // Only Yes sets m_isExecOnce before Exit; that flag is what makes Exit hand back the
        // deducted costs.
        if (dialog.GetSelectedButton() == Dialog.Button.Yes)
        {
            // ガチャ実行してきた旨をフラグ立て
            m_isExecOnce = true;
            Exit();
        }

        yield return null;
    }
}
