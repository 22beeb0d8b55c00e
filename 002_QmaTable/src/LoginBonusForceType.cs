/*
 * Forced-display login bonus scene. `Start` configures the reward prefab with a fixed category and
 * ID, wires the next button, and reads cached forced-bonus entry 1. It builds parallel sprite and
 * count lists, one entry per bonus item. The first item's image, count and acquisition message are
 * shown. Each next-button press advances a page counter and swaps only the image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using static ObjNullChecker;

/// <summary>
/// スプレッド:ログインボーナス 強制表示系シーン
/// </summary>
public class LoginBonusForceType : SceneFlowBase
{
    private int m_bonusItemNum;
    private int m_bonusCount;
    /// <summary>
    /// Kept parallel with `m_itemCountList`: index i in both belongs to item i.
    /// </summary>
    private List<Sprite> m_itemSpriteList;

    [SerializeField][NotNull][Header("GameObjects")]    private GameObject m_titleObject;
    [SerializeField][NotNull]                           private TextMeshProUGUI m_titleTextMeshPro;
    [SerializeField][NotNull]                           private Image m_titleImage;
    [SerializeField][NotNull]                           private GameObject m_itemObject;
    [SerializeField][NotNull]                           private Image m_itemImage;
    [SerializeField][NotNull]                           private TextMeshProUGUI m_itemNumTextMeshPro;
                                                        private List<LoginBonusItemInfo> m_itemInfoList;
                                                        private List<uint> m_itemCountList;
    [SerializeField][NotNull]                           private RewardPrefab m_itemRewardPrefab;
    [SerializeField][NotNull]                           private Button m_nextButton;
    [SerializeField][NotNull]                           private GameObject m_fukidashiObject;
    [SerializeField][NotNull]                           private Text m_fukidashiText;

    /// <summary>
    /// Passed with the Avatar category to the reward prefab in `Start`.
    /// </summary>
    private uint m_id = 100200;
    /// <summary>
    /// Starts at 0 by default and only ever increases.
    /// </summary>
    private int m_pageCount;
    private int m_pageNum;
    private QmaEnums.ItemCategory m_itemCategory = QmaEnums.ItemCategory.Avatar;

    private string itemName = "プレゼント";

    #region Unity function

    protected new void Awake()
    {
        base.Awake();

    }

    private void Start()
    {
        
        m_itemRewardPrefab.SetReward(m_itemCategory, m_id);
        // The page limit is fixed at 3, independent of the number of items.
        m_pageNum = 3;

        m_bonusCount = 0;

        m_nextButton.onClick.AddListener(SetNextItemInfo);

        SetLoginBonus();

    }

    private void Update()
    {
        base.Update();
    }
    #endregion

    void SetLoginBonus()
    {

        uint forceID = 1;
        QmaLoginBonusForceInstanceData loginBonus; //ログインボーナス取得レスポンス解析用

        // Always reads the cache entry with key 1.
        loginBonus = ResponseCacheBase<LoginBonusForceTypeCache>.Instance.Find(forceID);

        m_itemInfoList = new List<LoginBonusItemInfo>();
        m_itemInfoList = loginBonus.GetItem();
        m_bonusItemNum = m_itemInfoList.Count;
        string text = loginBonus.SendParam;
        m_titleTextMeshPro.text = text;

        int type = loginBonus.SendType;

        m_itemSpriteList = new List<Sprite>();
        m_itemCountList = new List<uint>();
        // With zero items both lists stay empty, and the index-0 reads below throw
        // `ArgumentOutOfRangeException`.
        if(m_bonusItemNum > 0)
        {
            for (int i = 0; i < m_bonusItemNum; i++)
            {
                string bonusItem = "SceneData/Icon/medium/item_time.png";

                // Replaces the default path assigned on the line above for every item.
                bonusItem = IconUtility.reward.GetPath(IconUtility.IconSize.Medium, (QmaEnums.ItemCategory)(int)m_itemInfoList[i].CategoryType, m_itemInfoList[i].CategoryID);
                m_itemSpriteList.Add(AbUtil.CreateResourceDefault<Sprite>(bonusItem));
                m_itemCountList.Add(m_itemInfoList[i].ItemNum);
            }

        }

        m_itemImage.sprite = m_itemSpriteList[0];
        m_itemNumTextMeshPro.text = "×" + m_itemCountList[0].ToString();


        itemName = RewardUtils.GetRewardName((QmaEnums.ItemCategory)(int)m_itemInfoList[0].CategoryType, m_itemInfoList[0].CategoryID);
        string resoltText = itemName + "を";
        // The message is the reward name followed by the count, e.g. a count of 5 gives
        // "…を5個手に入れた！".
        m_fukidashiText.text = resoltText + m_itemCountList[0].ToString() + "個手に入れた！";
    }

    private void SetNextItemInfo()
    {
        int num = m_pageCount + 1;
        m_pageCount++;
        // With `m_pageNum` at 3, the first three presses show indices 1 to 3, so at least 4
        // sprites are needed; later presses change nothing. The count text and message are not
        // updated here.
        if(m_pageCount < m_pageNum +1)
        {
            m_itemImage.sprite = m_itemSpriteList[m_pageCount];        //画像
        }
        else if(m_pageCount == m_pageNum+1)
        {        //最後のページまで行ったら
        }

    }

}
