/*
 * Runs the quiz tutorial menu, with one button per quiz type that launches that quiz's scene and
 * marks the type cleared. Start builds the nine-row table, labels and wires the buttons, and shows
 * the cleared marks. A click goes to StartQuizTutorial, which primes QuizHistory and QuizSearch
 * and starts co_quiz. co_quiz hides the menu behind a black wipe, loads the quiz scene with
 * quizloaded as its load callback, and waits for QuizBase to signal the end. It then sends a clear
 * request if needed, unloads the scene and restores the menu. m_buttonlist is the state that all
 * these steps share.
 */
using GameObjectExtensions;
using static Master;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class QuizTutorialScene : MyPageSceneBase
{
    private enum QuizGroup
    {
        COMMON,
        UNION
    }

    [Serializable]
    private struct bdt_t
    {
        public bdt_t(string op, QmaEnums.QuizType t, string u)
        {
            this.objpath = op;
            this.qtype = t;
            this.urllabel = u;
        }

        public string url
        {
            get
            {
                return Utils.CombineUriFromStringTableAbsSup(this.urllabel).ToString();
            }
        }

        public string qtypename
        {
            get
            {
                return Utils.GetQuizSceneName(this.qtype);
            }
        }

        public string title
        {
            get
            {
                return StringAccessor.GetQuizTypeNameJp(this.qtype);
            }
        }

        public string objpath;

        public QmaEnums.QuizType qtype;

        public string urllabel;
    }

    [Serializable]
    private struct contents_t
    {
        public contents_t(QuizTutorialScene.bdt_t d, GameObject obj, bool f = false)
        {
            this.data = d;
            this.button = obj;
            this.bClear = f;
        }

        public QuizTutorialScene.bdt_t data;

        public GameObject button;

        public bool bClear;
    }

    /// <summary>
    /// bDisp toggles the frame and the header status, while bDispBack toggles only the background.
    /// This lets co_quiz hide both while a quiz runs and show both afterwards.
    /// </summary>
    private void setdisp(bool bDisp, bool bDispBack)
    {
        string[] array = new string[]
        {
            "Canvas/AspectRatioKeeper/QuizTutorial/image_frame"
        };
        foreach (string name in array)
        {
            GameObject gameObject = base.transform.Find(name).gameObject;
            if (gameObject != null)
            {
                gameObject.SetActive(bDisp);
            }
        }
        string[] array2 = new string[]
        {
            "Canvas/AspectRatioKeeper/QuizTutorial/ImageBG"
        };
        foreach (string name2 in array2)
        {
            GameObject gameObject2 = base.transform.Find(name2).gameObject;
            if (gameObject2 != null)
            {
                gameObject2.SetActive(bDispBack);
            }
        }
        HeaderStatus.SetEnable(bDisp);
    }

    private void FooterActive(bool bOn)
    {
        GameObject gameObject = base.transform.Find("Canvas/Footter").gameObject;
        if (gameObject != null)
        {
            gameObject.SetActive(bOn);
        }
    }

    private void StartQuizTutorial(QmaEnums.QuizType _quizType)
    {
        QuizTutorialScene.contents_t data = default(QuizTutorialScene.contents_t);
        // The search stops at the first entry with the requested quiz type. If none matches, data
        // stays default, and the guard below ends the call when its scene name resolves to null.
        using (List<QuizTutorialScene.contents_t>.Enumerator enumerator = this.m_buttonlist.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                QuizTutorialScene.contents_t contents_t = enumerator.Current;
                if (contents_t.data.qtype == _quizType)
                {
                    data = contents_t;
                    break;
                }
            }
        }
        if (data.data.qtypename == null)
        {
            return;
        }
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        // cdata is a value copy, so the coroutine keeps the bClear state from click time even
        // though updateflg rewrites the list later.
        QuizTutorialScene.contents_t cdata = default(QuizTutorialScene.contents_t);
        cdata = data;
        QuizHistory.Initialize();
        QuizSearch instance = QuizSearch.Instance;
        // The node for this type comes from the list loaded in Start. QuizSearch is re-initialized
        // only when a node is found; otherwise it keeps its earlier state.
        XmlNode quizNodeByType = instance.GetQuizNodeByType(cdata.data.qtype, this.m_quiznodelist);
        if (quizNodeByType != null)
        {
            instance.Initialize(quizNodeByType);
        }
        base.StartCoroutine(this.co_quiz(cdata));
    }

    /// <summary>
    /// Marks an entry cleared when QuizTutorialCache holds a record with the same quiz type, and
    /// shows each button's Image_sumi child to match. It only ever sets bClear to true. For
    /// example, cache records for Ox and Slot light the marks on the first and sixth buttons.
    /// </summary>
    private void updateflg(List<QuizTutorialScene.contents_t> list)
    {
        List<QmaQuizTutorialInstanceData> list2 = QuizTutorialCache.Instance.List;
        for (int i = 0; i < list.Count; i++)
        {
            QuizTutorialScene.contents_t value = list[i];
            foreach (QmaQuizTutorialInstanceData qmaQuizTutorialInstanceData in list2)
            {
                if (qmaQuizTutorialInstanceData.QuizeType == value.data.qtype)
                {
                    value.bClear = true;
                    // The write-back is needed because value is a copy of the struct stored in the
                    // list.
                    list[i] = value;
                    break;
                }
            }
            if (value.button != null)
            {
                GameObject gameObject = value.button.transform.Find("Image_sumi").gameObject;
                gameObject.SetActive(value.bClear);
            }
        }
    }

    private IEnumerator co_quiz(QuizTutorialScene.contents_t cdata)
    {
        SingletonBehaviour<FooterMenu>.Instance.SetInteractable(false);
        this.FooterActive(false);
        // A no-op back-key handler is registered under this class name, so the back key does
        // nothing while the quiz runs.
        SingletonBehaviour<BackKeyManager>.Instance.Regist(base.GetType().FullName, new UnityAction(this.ignore));
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        // The menu is hidden only after the black wipe has fully covered the screen.
        yield return ScreenInfo.WaitWipe();
        this.setdisp(false, false);
        QuizBase.Initialize(3, 3, 3);
        yield return SceneFlowBase.co_scene(cdata.data.qtypename, SceneFlowBase.CoSceneOption.LoadEnd, delegate (Scene scene, LoadSceneMode mode)
        {
            this.quizloaded(scene, mode, cdata);
        }, null, null);
        while (!QuizBase.bIsQuizEnd)
        {
            yield return new WaitForEndOfFrame();
        }
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        ResponseCallback cbReadFlg = null;
        // Only a type that was not cleared at click time sends a clear request. The callback
        // object lets the coroutine wait further down for the request to complete.
        if (!cdata.bClear)
        {
            cbReadFlg = new ResponseCallback();
            GameRequest.QuizTutorial.Clear((uint)cdata.data.qtype, new RequestDelegate(cbReadFlg.Callback), null, new RequestDelegate(cbReadFlg.CloseCallback));
        }
        // The quiz scene is unloaded only once the wipe is in sync, so the swap back to the menu
        // stays hidden. The backdrop created in quizloaded is destroyed right after.
        yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());
        yield return SceneManager.UnloadSceneAsync(cdata.data.qtypename);
        UnityEngine.Object.Destroy(this.m_back);
        this.m_back = null;
        this.setdisp(true, true);
        if (cbReadFlg != null)
        {
            yield return new WaitWhile(() => !cbReadFlg.isFinish);
        }
        this.updateflg(this.m_buttonlist);
        ScreenInfo.WipeOut();
        this.FooterActive(true);
        // Footer interactivity returns to the value saved in Start rather than simply to true. The
        // back-key registration is removed last.
        SingletonBehaviour<FooterMenu>.Instance.SetInteractable(this.m_bFooterInteractableMem);
        SingletonBehaviour<BackKeyManager>.Instance.Unregist(base.GetType().FullName);
        yield break;
    }

    private void ignore()
    {
    }

    private void quizloaded(Scene scene, LoadSceneMode mode, QuizTutorialScene.contents_t cdata)
    {
        GameObject original = AbUtil.CreateResourceDefault<GameObject>("SceneData/Quiz/QuizTutorial.prefab");
        // The prefab is instantiated under this transform with its local layout, then detached to
        // the scene root.
        this.m_back = UnityEngine.Object.Instantiate<GameObject>(original, base.transform, false);
        this.m_back.transform.SetParent(null);
        // Only Choutatou gets a fixed difficulty, and the same add-time and decrease values go
        // into both the fields ending in 64 and those ending in 96.
        if (cdata.data.qtype == QmaEnums.QuizType.Choutatou)
        {
            QuizChoutatou2 quizChoutatou = GameObject.Find("QuizChoutatou").GetComponent<QuizChoutatou2>();
            if (quizChoutatou)
            {
                QmaTableTypes.UnisonQuizDifficultyDetail unisonQuizDifficulty = default(QmaTableTypes.UnisonQuizDifficultyDetail);
                unisonQuizDifficulty.add_time_chotato64 = (unisonQuizDifficulty.add_time_chotato96 = 40);
                unisonQuizDifficulty.dec_norma_chotato64 = (unisonQuizDifficulty.dec_norma_chotato96 = 12u);
                quizChoutatou.SetUnisonQuizDifficulty(unisonQuizDifficulty);
            }
        }
        // Lifting the wipe here reveals the loaded quiz, while co_quiz keeps waiting for the quiz
        // to end.
        ScreenInfo.WipeOut();
    }

    private void Awake()
    {
        base.Awake();
        // CoFadeOut() only creates the iterator here. Its body runs when the stored enumerator is
        // iterated, and as an iterator object it can be run through only once.
        base.CoPreExitUserProcess = this.CoFadeOut();
    }

    protected override IEnumerator Start()
    {
        // Each row links a button path under Body to a quiz type and a string table key. The last
        // row sits in a second group.
        QuizTutorialScene.bdt_t[] tbl = new QuizTutorialScene.bdt_t[]
        {
            new QuizTutorialScene.bdt_t("quizGroup/Buttons/QuizButton", QmaEnums.QuizType.Ox, "URL_QUIZTUTORIAL_OX"),
            new QuizTutorialScene.bdt_t("quizGroup/Buttons/QuizButton (1)", QmaEnums.QuizType.Yontaku, "URL_QUIZTUTORIAL_4taku"),
            new QuizTutorialScene.bdt_t("quizGroup/Buttons/QuizButton (2)", QmaEnums.QuizType.Rensou, "URL_QUIZTUTORIAL_Rensou"),
            new QuizTutorialScene.bdt_t("quizGroup/Buttons/QuizButton (3)", QmaEnums.QuizType.Narabekae, "URL_QUIZTUTORIAL_Narabekae"),
            new QuizTutorialScene.bdt_t("quizGroup/Buttons/QuizButton (4)", QmaEnums.QuizType.Mojipanel, "URL_QUIZTUTORIAL_Mojipanel"),
            new QuizTutorialScene.bdt_t("quizGroup/Buttons/QuizButton (5)", QmaEnums.QuizType.Slot, "URL_QUIZTUTORIAL_Slot"),
            new QuizTutorialScene.bdt_t("quizGroup/Buttons/QuizButton (6)", QmaEnums.QuizType.Senmusubi, "URL_QUIZTUTORIAL_Senmusubi"),
            new QuizTutorialScene.bdt_t("quizGroup/Buttons/QuizButton (7)", QmaEnums.QuizType.Junbanate, "URL_QUIZTUTORIAL_Junbannate"),
            new QuizTutorialScene.bdt_t("quizGroup (1)/Buttons/QuizButton (8)", QmaEnums.QuizType.Choutatou, "URL_QUIZTUTORIAL_Choutatou")
        };
        this.m_quiznodelist = QuizSearch.Instance.LoadQuizeNodeList(QuizSearch.TUTORIAL_QUIZ_XML);
        GameObject gameObject = base.transform.Find("Canvas/AspectRatioKeeper/QuizTutorial/image_frame/Body").gameObject;
        this.m_buttonlist = new List<QuizTutorialScene.contents_t>();
        foreach (QuizTutorialScene.bdt_t data in tbl)
        {
            // Every row needs Button_Next/Button/Text_name under its path, and the label gets the
            // display name for the quiz type.
            GameObject gameObject2 = gameObject.transform.Find(data.objpath + "/Button_Next").gameObject;
            GameObject gameObject3 = gameObject2.transform.Find("Button").gameObject;
            Button b = gameObject3.GetComponent<Button>();
            TextMeshProUGUI component = gameObject3.transform.Find("Text_name").gameObject.GetComponent<TextMeshProUGUI>();
            component.text = data.title;
            // d is declared inside the loop, so each click handler captures the quiz type of its
            // own entry.
            QuizTutorialScene.contents_t d = new QuizTutorialScene.contents_t(data, gameObject2, false);
            this.m_buttonlist.Add(d);
            b.onClick.AddListener(delegate ()
            {
                this.StartQuizTutorial(d.data.qtype);
            });
        }
        this.updateflg(this.m_buttonlist);
        // The footer's interactable state is saved here so that co_quiz can restore it after
        // disabling the footer.
        this.m_bFooterInteractableMem = SingletonBehaviour<FooterMenu>.Instance.GetInteractable();
        GameObject gameObject4 = base.gameObject.FindChildRecursively("Button_Back");
        gameObject4.GetComponent<Button>().onClick.AddListener(new UnityAction(this.Exit));
        yield return base.Start();
        yield return ScreenInfo.WaitWipe();
        ScreenInfo.WipeOut();
        yield break;
    }

    protected override void Update()
    {
        base.Update();
    }

    public override void Exit()
    {
        base.Exit();
    }

    private IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return ScreenInfo.WaitWipe();
        yield break;
    }

    [SerializeField]
    private List<QuizTutorialScene.contents_t> m_buttonlist;

    [SerializeField]
    private bool m_bDispHeaderMemory;

    [SerializeField]
    private XmlNodeList m_quiznodelist;

    private GameObject m_back;

    private bool m_bFooterInteractableMem;
}
