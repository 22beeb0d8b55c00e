/*
 * Plays the multi-pull gacha presentation for a list of pulled fragments. Start copies that list
 * from the scene argument, initCircle builds one crystal and one indicator per fragment and
 * records per-fragment display data, and startAnimation then shows the fragments one at a time.
 * The fragment list, m_GachaInfoList and m_GachaNowList share indices, so entry i of each
 * describes the same pull. The Animator is driven only through its parameters: crystal number, the
 * stepup flags, lottery number and end. Finishing raises m_flagEnd, which Update turns into the
 * CoWaitEnd coroutine that waits for the wipe and then calls Exit.
 */
using static Master;
using QmaTableTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ガチャ演出.
/// </summary>
public class GachaProduct : MyPageSceneBase
{
    /// <summary>
    /// GameObjects.
    /// </summary>
    [SerializeField, Header("GameObjects"), ObjNullChecker.NotNull]
    private Animator m_animatorGacha;

    /// <summary>
    /// Advances to the next fragment, or finishes on the last one; startAnimation replaces its
    /// listener at every step.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Button m_buttonEnd;

    /// <summary>
    /// Ends the whole presentation from any step by freezing the Animator and raising m_flagEnd.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Button m_buttonSkip;

    /// <summary>
    /// Parent of the single thumbnail or card for the current fragment; setThumb and setCard empty
    /// it before adding a new child.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_cardRoot;

    /// <summary>
    /// Holds the Circle_layout_NN variants; initCircle uses the child whose name matches the
    /// fragment count.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_cristalCircle;

    /// <summary>
    /// Container for the per-fragment indicator copies; initCircle activates it while filling it
    /// and deactivates it at the end.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private RectTransform m_rectTransformGachaNow;

    /// <summary>
    /// Templates for the indicators, chosen by displayed rarity: blue for Normal and Rare, yellow
    /// for SR, red for SSR and rainbow for UR. initCircle clones them and then hides the templates.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_cristalNowBlue;

    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_cristalNowRainbow;

    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_cristalNowRed;

    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_cristalNowYellow;

    /// <summary>
    /// Shows the name of the fragment currently presented.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Text m_message;


    /// <summary>
    /// 終了分岐用のフラグ
    /// </summary>
    private bool m_flagEnd = false;


    /// <summary>
    /// Nフラグ(Nごとにパーティクル)
    /// </summary>
    [SerializeField]
    private bool m_flagN = true;

    /// <summary>
    /// Rフラグ(Rごとにパーティクル)
    /// </summary>
    [SerializeField]
    private bool m_flagR = false;

    /// <summary>
    /// SRフラグ(SRごとにパーティクル)
    /// </summary>
    [SerializeField]
    private bool m_flagSR = false;

    /// <summary>
    /// SSRフラグ(SSRごとにパーティクル)
    /// </summary>
    [SerializeField]
    private bool m_flagSSR = false;

    /// <summary>
    /// URフラグ(URごとにパーティクル)
    /// </summary>
    [SerializeField]
    private bool m_flagUR = false;

    /// <summary>
    /// 最大の枚数
    /// </summary>
    [SerializeField]
    private uint m_gachaMax = 10;

    /// <summary>
    /// 開始分岐用のフラグ
    /// </summary>
    private bool m_flagStart = false;

    /// <summary>
    /// Argument the caller places in userData.sceneArg; Start copies only fragmentsParamList from
    /// it.
    /// </summary>
    public class SceneArgs
    {
        public List<Gacha.FragmentsParam> fragmentsParamList = new List<Gacha.FragmentsParam>();
        public List<Gacha.ExtraParam> ExtraParamList = new List<Gacha.ExtraParam>();
    }

    /// <summary>
    /// Working copy of the pulled fragments for this run, filled in Start and read by initCircle
    /// and startAnimation.
    /// </summary>
    private GachaResult.SceneArgs m_sceneArg = new GachaResult.SceneArgs();

    public static List<Gacha.FragmentsParam> dummy = new List<Gacha.FragmentsParam>()
    {
            new Gacha.FragmentsParam()
            {
                id = 10101,
                serial = 0,
                isNew = false,
                rarity_first = QmaEnums.Rarity.Normal,
                rarity_after = QmaEnums.Rarity.Normal,
            },
    };

    /// <summary>
    /// Display data for one pull: the rarity the crystal first appears as, the master detail, and
    /// which stepup animator bools to raise. At most one stepup flag is true; for Normal and Rare
    /// they all stay false.
    /// </summary>
    public class GachaInfo
    {
        public QmaEnums.Rarity rarity_first;
        public QmaTableTypes.FragmentsDetail detail;
        public bool stepup0;
        public bool stepup1;
        public bool stepup2;
        public bool stepupCrystal;
    }

    /// <summary>
    /// Filled by initCircle in the order of the fragment list, so startAnimation can read it by the
    /// same index.
    /// </summary>
    private List<GachaInfo> m_GachaInfoList = new List<GachaInfo>();

    /// <summary>
    /// One indicator clone per fragment, at the same index as the fragment list.
    /// </summary>
    private List<GameObject> m_GachaNowList = new List<GameObject>();

    /// <summary>
    /// 終了時の効果音削除.
    /// </summary>
    private void OnDestroy()
    {
        // Stops this sound effect when the object is destroyed, so it does not outlive the scene.
        SoundPlayer.StopSe("SD_GACYA_01", 0);
    }

    /// <summary>
    /// 起動時
    /// </summary>
    private void Awake()
    {
        base.Awake();

        // Kept hidden until initCircle activates it and sets the crystal count.
        m_animatorGacha.gameObject.SetActive(false);
    }
    /// <summary>
    /// 初期化
    /// </summary>
    protected override IEnumerator Start()
    {
        yield return base.Start();
        GachaProduct.SceneArgs args = null;
        if (userData.sceneArg != null)
        {
            // A scene argument of any other type yields null here and falls through to the
            // voice-loading branch with an empty fragment list.
            args = userData.sceneArg as GachaProduct.SceneArgs;
        }

        if (args != null)
        {
            foreach (Gacha.FragmentsParam param in args.fragmentsParamList)
            {
                m_sceneArg.fragmentsParamList.Add(param);
            }
        }
        else
        {
            SoundPlayer.LoadMetisVoice();
            // Waits until the voice is loaded before the presentation continues.
            yield return SoundPlayer.IsMenuVoiceLoading(SoundPlayer.CharaId.metis);
        }

        // Must run before startAnimation, which reads m_GachaInfoList and m_GachaNowList by index.
        initCircle();

        // Waits for any wipe still in progress before opening the screen.
        yield return ScreenInfo.WaitWipe();

        ScreenInfo.WipeOut();

        SoundPlayer.StartDucking();

        // Starts at the first fragment. With three fragments the end button moves through indices
        // 1 and 2, and index 3 reaches the finish branch.
        startAnimation(m_sceneArg.fragmentsParamList, 0);
    }

    /// <summary>
    /// 毎フレーム
    /// </summary>
    protected override void Update()
    {
        if (!m_flagStart)
        {
            // Polled every frame until the Animator enters scene2_01; the first indicator is then
            // hidden once, because startAnimation hides indicators only for index above 0.
            if (m_animatorGacha.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.scene2_01"))
            {
                m_flagStart = true;
                if (m_GachaNowList[0] != null)
                {
                    m_GachaNowList[0].SetActive(false);
                }
            }
        }

        if (m_flagEnd)
        {
            // Cleared at once so the end coroutine is started only once per raise.
            m_flagEnd = false;
            StartCoroutine(CoWaitEnd());
        }
        base.Update();
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    public override void Exit()
    {
        // Pairs with StartDucking in Start.
        SoundPlayer.StopDucking();
        base.Exit();
    }

    /// <summary>
    /// 終了待ち
    /// </summary>
    private IEnumerator CoWaitEnd()
    {
        // Waits for the black wipe started by the finish path before stopping sounds and leaving.
        yield return ScreenInfo.WaitWipe();
        SoundPlayer.StopSeAll();
        Exit();
        yield return null;
    }

    /// <summary>
    /// Maps a displayed rarity to a crystal prefab path. Normal and Rare share one prefab, and any
    /// other value returns null.
    /// </summary>
    private string getNamePrefabCristal(QmaEnums.Rarity rarity)
    {
        string fileName = null;
        switch (rarity)
        {
            case QmaEnums.Rarity.Normal:
            case QmaEnums.Rarity.Rare:
                fileName = "SceneData/MyPage/Gacha/multi/prefab/crystal_circle/crystal_circle_normal.prefab";
                break;
            case QmaEnums.Rarity.SuperRare:
                fileName = "SceneData/MyPage/Gacha/multi/prefab/crystal_circle/crystal_circle_yellow.prefab";
                break;
            case QmaEnums.Rarity.SuperSuperRare:
                fileName = "SceneData/MyPage/Gacha/multi/prefab/crystal_circle/crystal_circle_red.prefab";
                break;
            case QmaEnums.Rarity.UltimateRare:
                fileName = "SceneData/MyPage/Gacha/multi/prefab/crystal_circle/crystal_circle_rainbow.prefab";
                break;
        }

        return fileName;
    }

    private void initCircle()
    {
        //クリスタルの数判定
        int num = m_sceneArg.fragmentsParamList.Count;
        m_animatorGacha.gameObject.SetActive(true);
        // The Animator picks its circle layout from this count.
        m_animatorGacha.SetInteger("crystal number", num);

        //クリスタルのサークルの名前を作る
        string strCrystalCircleName = string.Format("Circle_layout_{0:D2}", num);

        //クリスタルのサークルを表示
        m_cristalCircle.gameObject.SetActive(true);
        //子のtransfomを全部取る
        Transform[] childTransform = m_cristalCircle.gameObject.GetComponentsInChildren<Transform>(true);
        Transform[] nodeChildTransform = null;
        GameObject circleObj = null;
        foreach (Transform childTf in childTransform)
        {
            // Exact name match; if no layout child matches, nodeChildTransform stays null and no
            // crystals are placed on nodes.
            if (childTf.gameObject.name.CompareTo(strCrystalCircleName) == 0)
            {
                circleObj = childTf.gameObject;
                nodeChildTransform = childTf.gameObject.GetComponentsInChildren<Transform>(true);
                break;
            }
        }

        m_GachaNowList.Clear();
        m_rectTransformGachaNow.gameObject.SetActive(true);
        foreach (Gacha.FragmentsParam param in m_sceneArg.fragmentsParamList)
        {
            GachaInfo info = new GachaInfo();

            // The master detail is dereferenced below, so every id in the list is expected to
            // exist in FragmentsAccessor.
            info.detail = FragmentsAccessor.Find(param.id);

            float flagStepup = UnityEngine.Random.Range(1, 100);

            // Chooses the crystal's first shown rarity from the real rarity and
            // param.rarity_first. Example: a UR fragment whose rarity_first is SSR shows red with
            // stepup1. With rarity_first SR, or any value other than UR, R or SSR, it shows yellow
            // with stepup2.
            switch (info.detail.rarity)
            {
                case QmaEnums.Rarity.Normal:
                case QmaEnums.Rarity.Rare:
                    //R AND N画面に出てくるクリスタル:青
                    info.rarity_first = info.detail.rarity;
                    break;
                case QmaEnums.Rarity.SuperRare:
                    // An SR that first appears as R shows a blue crystal and sets only
                    // stepupCrystal.
                    if (param.rarity_first == QmaEnums.Rarity.Rare)
                    {
                        //R画面に出てくるクリスタル:青
                        info.rarity_first = QmaEnums.Rarity.Rare;
                        info.stepup0 = false;
                        info.stepup1 = false;
                        info.stepup2 = false;
                        info.stepupCrystal = true;
                    }
                    else
                    {
                        //SR画面に出てくるクリスタル:黄色
                        info.rarity_first = info.detail.rarity;
                        info.stepup0 = true;
                        info.stepup1 = false;
                        info.stepup2 = false;
                        info.stepupCrystal = false;
                    }
                    break;
                case QmaEnums.Rarity.SuperSuperRare:
                    // An SSR is shown as R, SR or SSR depending on rarity_first; each case sets
                    // exactly one stepup flag.
                    if (param.rarity_first == QmaEnums.Rarity.Rare)
                    {
                        //R画面に出てくるクリスタル:青
                        info.rarity_first = QmaEnums.Rarity.Rare;
                        info.stepup0 = false;
                        info.stepup1 = false;
                        info.stepup2 = false;
                        info.stepupCrystal = true;
                    }
                    else if(param.rarity_first == QmaEnums.Rarity.SuperRare)
                    {
                        //SR画面に出てくるクリスタル:黄色
                        info.rarity_first = QmaEnums.Rarity.SuperRare;
                        info.stepup0 = false;
                        info.stepup1 = true;
                        info.stepup2 = false;
                        info.stepupCrystal = false;
                    }
                    else
                    {
                        //SSR画面に出てくるクリスタル:赤
                        info.rarity_first = info.detail.rarity;
                        info.stepup0 = true;
                        info.stepup1 = false;
                        info.stepup2 = false;
                        info.stepupCrystal = false;
                    }
                    break;
                case QmaEnums.Rarity.UltimateRare:
                    // A UR has four presentations, from the direct rainbow crystal down to a blue
                    // R crystal.
                    if (param.rarity_first == QmaEnums.Rarity.UltimateRare)
                    {
                        //UR画面に出てくるクリスタル:虹
                        info.rarity_first = info.detail.rarity;
                        info.stepup0 = true;
                        info.stepup1 = false;
                        info.stepup2 = false;
                        info.stepupCrystal = false;
                    }
                    else if (param.rarity_first == QmaEnums.Rarity.Rare)
                    {
                        //R画面に出てくるクリスタル:青
                        info.rarity_first = QmaEnums.Rarity.Rare;
                        info.stepup0 = false;
                        info.stepup1 = false;
                        info.stepup2 = false;
                        info.stepupCrystal = true;
                    }
                    else if(param.rarity_first == QmaEnums.Rarity.SuperSuperRare)
                    {
                        //SSR画面に出てくるクリスタル:赤
                        info.rarity_first = QmaEnums.Rarity.SuperSuperRare;
                        info.stepup0 = false;
                        info.stepup1 = true;
                        info.stepup2 = false;
                        info.stepupCrystal = false;
                    }
                    else
                    {
                        //SR画面に出てくるクリスタル:黄色
                        info.rarity_first = QmaEnums.Rarity.SuperRare;
                        info.stepup0 = false;
                        info.stepup1 = false;
                        info.stepup2 = true;
                        info.stepupCrystal = false;
                    }
                    break;
            }

            GameObject list = null;
            // The indicator colour follows the displayed rarity, not the real one; values outside
            // the four cases fall back to blue.
            if (info.rarity_first == QmaEnums.Rarity.Normal || info.rarity_first == QmaEnums.Rarity.Rare)
            {
                list = Instantiate(m_cristalNowBlue);
            }
            else if (info.rarity_first == QmaEnums.Rarity.SuperRare)
            {
                list = Instantiate(m_cristalNowYellow);
            }
            else if (info.rarity_first == QmaEnums.Rarity.SuperSuperRare)
            {
                list = Instantiate(m_cristalNowRed);
            }
            else if (info.rarity_first == QmaEnums.Rarity.UltimateRare)
            {
                list = Instantiate(m_cristalNowRainbow);
            }
            else
            {
                list = Instantiate(m_cristalNowBlue);
            }

            // Passing false keeps the clone's local layout relative to the container.
            list.transform.SetParent(m_rectTransformGachaNow, false);
            list.SetActive(true);
            m_GachaNowList.Add(list);
            // Appended in the same order as m_GachaNowList.
            m_GachaInfoList.Add(info);
        }

        //ノードの数分
        for (int i = 1; i <= num; i++)
        {
            int j = i - 1;
            GachaInfo info = m_GachaInfoList[j];
            //ノードに追加するクリスタルをインスタンス生成
            var crystalObj = AbUtil.CreateResourceDefault<GameObject>(getNamePrefabCristal(info.rarity_first));

            //サークルが子供を持っていたらループ
            if (nodeChildTransform != null)
            {
                foreach (Transform nodeTf in nodeChildTransform)
                {
                    //ノードの名前の照合
                    if (nodeTf.gameObject.name.CompareTo(string.Format("crystal_node{0:D2}", i)) == 0)
                    {
                        //ノードをとる前にもってたクリスタルを消去する
                        foreach (Transform objTf in nodeTf.gameObject.transform)
                        {
                            // Clears a crystal left on the node from a previous layout before
                            // adding the new one.
                            GameObject.Destroy(objTf.gameObject);
                        }
                        //ノードに子供に追加する
                        var cristalInstance = GameObject.Instantiate(crystalObj);
                        cristalInstance.transform.SetParent(nodeTf.gameObject.transform, false);
                        cristalInstance.SetActive(true);
                        break;
                    }
                }
            }
        }

        // Hides the indicator container and the four templates once the clones exist.
        m_rectTransformGachaNow.gameObject.SetActive(false);
        m_cristalNowBlue.SetActive(false);
        m_cristalNowRainbow.SetActive(false);
        m_cristalNowRed.SetActive(false);
        m_cristalNowYellow.SetActive(false);

    }

    /// <summary>
    /// Shows the fragment at index and rewires both buttons. Each press of the end button calls
    /// this again with index + 1, until the index passes the last entry.
    /// </summary>
    private void startAnimation(List<Gacha.FragmentsParam> fragmentsIdList, int index)
    {
        //最後の枚数を取得したら終了
        if (fragmentsIdList.Count <= index)
        {
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
            m_animatorGacha.SetBool("end", true);
            m_flagEnd = true;
            return;
        }

        if (index > 0)
        {
            // Hides the indicator at the current index when moving past the first fragment.
            if (m_GachaNowList[index] != null)
            {
                m_GachaNowList[index].SetActive(false);
            }
            
        }


        //クリスタルのレア度
        uint fragmentId = fragmentsIdList[index].id;
        bool isNew = fragmentsIdList[index].isNew;
        GachaInfo info = m_GachaInfoList[index];
        QmaTableTypes.FragmentsDetail detail = info.detail;
        setThumb(fragmentId, isNew);

        int number = 0;
        // lottery number comes from the real rarity, 0 for Normal up to 4 for UR, while the stepup
        // flags encode how the crystal changes on the way there.
        switch (detail.rarity)
        {
            case QmaEnums.Rarity.Normal:
                number = 0;
                break;
            case QmaEnums.Rarity.Rare:
                number = 1;
                break;
            case QmaEnums.Rarity.SuperRare:
                number = 2;
                break;
            case QmaEnums.Rarity.SuperSuperRare:
                number = 3;
                break;
            case QmaEnums.Rarity.UltimateRare:
                number = 4;
                break;
        }

        //アニメーション再生
        m_animatorGacha.SetBool("stepup0", info.stepup0);
        m_animatorGacha.SetBool("stepup1", info.stepup1);
        m_animatorGacha.SetBool("stepup2", info.stepup2);
        m_animatorGacha.SetBool("stepup crystal", info.stepupCrystal);
        m_animatorGacha.SetInteger("lottery number", number);
        string messageText = detail.name;
        m_message.text = messageText;

        // Captured by the lambda below, so each listener advances from its own step.
        int next = index + 1;
        // Removes the previous step's listener so presses do not stack calls.
        m_buttonEnd.onClick.RemoveAllListeners();
        // On the last fragment the end button finishes the presentation instead of advancing.
        if (fragmentsIdList.Count-1 == index)
        {
            m_buttonEnd.onClick.AddListener(() => {
                // Setting speed to zero freezes the current animation while the wipe covers the
                // screen.
                m_animatorGacha.speed = 0.0f;
                m_animatorGacha.SetBool("end", true);

                SoundPlayer.PlaySe("SD_YES1");
                ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
                m_flagEnd = true;
            });
        }
        else
        {
            m_buttonEnd.onClick.AddListener(() => {
                SoundPlayer.PlaySe("SD_YES1");
                startAnimation(fragmentsIdList, next);
            });
        }

        m_buttonSkip.onClick.RemoveAllListeners();
        // Skip finishes from any step in the same way as the last end press.
        m_buttonSkip.onClick.AddListener(() => {
            m_animatorGacha.speed = 0.0f;
            m_animatorGacha.SetBool("end", true);

            SoundPlayer.PlaySe("SD_YES1");
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
            m_flagEnd = true;
        });
    }

    /// <summary>
    /// Replaces the card under m_cardRoot with a fragment prefab; an empty prefab name leaves the
    /// current children untouched.
    /// </summary>
    private void setCard(QmaEnums.Rarity rarity, string prefabName)
    {
        if (prefabName.Length > 0)
        {
            //前のカードが残ってたら消す
            for (int i = 0; i < m_cardRoot.transform.childCount; i++)
            {
                Transform cardTf = m_cardRoot.transform.GetChild(i);
                // Destruction takes effect at frame end, so childCount does not shrink and the
                // loop reaches every child.
                DestroyObject(cardTf.gameObject);
            }

            var go = FragmentsMainPrefub.InstantiateFragmentsGameObject(rarity, prefabName);
            go.transform.SetParent(m_cardRoot.transform, false);
            FragmentsMainPrefub script = go.GetComponent<FragmentsMainPrefub>();
            script.LevelDisp = false;
            script.RankDisp = false;
        }
    }

    /// <summary>
    /// Replaces whatever is under m_cardRoot with a fragment thumbnail for fragmentsId, marked new
    /// when isNew is set.
    /// </summary>
    private void setThumb(uint fragmentsId, bool isNew)
    {
        //フラグメンツ便りのやつが残ってたら消す
        for (int i = 0; i < m_cardRoot.transform.childCount; i++)
        {
            Transform fragmentsTf = m_cardRoot.transform.GetChild(i);
            DestroyObject(fragmentsTf.gameObject);
        }
        
        var thumb = Thumbnail.Factory.CreateFragmentsThumbnail(m_cardRoot.transform, Thumbnail.Factory.ThumbnailSize.Normal);
        // Looks up the master detail again by id to fill the thumbnail.
        var detail = Master.FragmentsAccessor.Find(fragmentsId);
        thumb.SetIllustSize(Thumbnail.ElementIllust.FragmentsIllustSize.Thumbnail);
        thumb.SetFromDetail(detail);
        thumb.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
        thumb.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);
        thumb.thumbnailNameVisible = false;
        thumb.isNew = isNew;
        // Centres the thumbnail on m_cardRoot.
        thumb.transform.localPosition = new Vector2(0, 0);
    }
}
