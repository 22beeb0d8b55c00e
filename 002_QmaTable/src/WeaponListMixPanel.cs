/*
 * Holds the mix selection: one base weapon shown through a WeaponListNode, and up to MixCountMax
 * ingredient entries. The limit equals the number of Image children found under the ingredient
 * root at Start. Every change to the selection or to the user's magica ends in UpdateDisplay.
 * UpdateDisplay rewrites the level texts and fills each slot with its entry's sprite or the
 * empty-slot sprite. It also enables the mix button only when a base exists, at least one
 * ingredient is set, and the summed mix cost fits the user's magica. Clicking a filled slot raises
 * OnIconTouch with that entry, while the remove and mix buttons are exposed as events for the
 * caller.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using static ObjNullChecker;

/// <summary>
/// 武器所持リストのパネル
/// </summary>

public class WeaponListMixPanel : MonoBehaviour
{
    private const string BUTTON_DECIDE_SE = "SD_YES1";
    private const string BUTTON_REMOVE_SE = "SD_NO1";

    /// <summary>
    /// アイコンをクリックしたときのイベント
    /// </summary>
    public class OnIconTouchEvent : UnityEvent<MixItemInfo> { }
    /// <summary>
    /// 合成アイコンの詳細情報
    /// </summary>
    public class MixItemInfo
    {
        /// <summary>
        /// The sprite is what the slot shows. instanceData supplies the SerialId used for removal
        /// and the MixCost summed by GetNeedMagica.
        /// </summary>
        public Sprite sprite = null;
        public QmaWeaponInstanceData instanceData = new QmaWeaponInstanceData();
    }
    [SerializeField, NotNull, Header("GameObjects")]
    private Text m_textLvBefore = null;
    [SerializeField, NotNull]
    private Text m_textLvAfter = null;
    [SerializeField, NotNull]
    private Text m_textMoneyNeed = null;
    [SerializeField, NotNull]
    private Text m_textExpGainCurrent = null;
    [SerializeField, NotNull]
    private Text m_textResult = null;
    [SerializeField, NotNull]
    private Transform m_transformBaseRoot = null;
    [SerializeField, NotNull]
    private Transform m_transformSozaiRoot = null;
    [SerializeField, NotNull]
    private GameObject m_objHelpMessage = null;
    [SerializeField, NotNull]
    private QMAGaugeExp m_gaugeExp = null;
    [SerializeField, NotNull]
    private WeaponListNode m_nodeBase = null;
    [SerializeField, NotNull]
    private Button m_buttonRemoveBase = null;
    [SerializeField, NotNull]
    private Button m_buttonRemoveAll = null;
    [SerializeField, NotNull]
    private Button m_buttonMix = null;
    [SerializeField, NotNull, Header("Assets")]
    private Sprite m_spriteEmptySlot = null;
    /// <summary>
    /// Serialized so inspector values reach the texts through OnValidate. UpdateDisplay rewrites
    /// both through the clamping properties.
    /// </summary>
    [SerializeField, NotNull, Header("Parameters")]
    private UInt32 m_lvBefore = 0;
    [SerializeField, NotNull]
    private UInt32 m_lvAfter = 0;
    /// <summary>
    /// Filled in Start in child order, and its count is the ingredient limit. Before Start it is
    /// empty, so AddSozai rejects every entry.
    /// </summary>
    private List<Image> m_imageSozaiList = new List<Image>();
    private UInt32 m_currentDispExp = 0;
    private UInt32 m_addedDispExp = 0;
    /// <summary>
    /// Set only by SetUserMagica. Until then it is 0, so the mix button is enabled only when the
    /// total cost is 0.
    /// </summary>
    private UInt32 m_userMagica = 0;
    /// <summary>
    /// Entry i is shown in slot i, and clicking slot i reports entry i.
    /// </summary>
    private List<MixItemInfo> m_itemInfos = new List<MixItemInfo>();
    private OnIconTouchEvent m_onIconTouch = new OnIconTouchEvent();
    
    /// <summary>
    /// 必要魔法書の数
    /// </summary>
    public UInt32 NeedMagica
    {
        get
        {
            UInt32 needMagica = 0;
            // TryParse leaves 0 on failure, so empty or non-numeric text reads as 0.
            UInt32.TryParse(m_textMoneyNeed.text, out needMagica);
            return needMagica;
        }
        set
        {
            // The value is kept only as text, and the getter parses it back. UpdateDisplay never
            // writes this text.
            m_textMoneyNeed.text = UtilsMath.Clamp(value, 0u, UInt32.MaxValue).ToString();
        }
    }

    /// <summary>
    /// 基礎武器を取り除くボタン
    /// </summary>
    public Button.ButtonClickedEvent OnBaseRemove
    {
        get
        {
            return m_buttonRemoveBase.onClick;
        }
    }

    /// <summary>
    /// 全武器を取り除くボタン
    /// </summary>
    public Button.ButtonClickedEvent OnAllRemove
    {
        get
        {
            return m_buttonRemoveAll.onClick;
        }
    }

    /// <summary>
    /// 合成開始
    /// </summary>
    public Button.ButtonClickedEvent OnMix
    {
        get
        {
            return m_buttonMix.onClick;
        }
    }

    /// <summary>
    /// 合成前レベル
    /// </summary>
    public UInt32 lvBefore
    {
        get
        {
            return m_lvBefore;
        }
        set
        {
            // Clamped to 0..Const.Weapon.MaxLevel before display, so the getter returns the
            // clamped value.
            m_lvBefore = UtilsMath.Clamp(value, 0u, Const.Weapon.MaxLevel);
            m_textLvBefore.text = m_lvBefore.ToString();
        }
    }
    /// <summary>
    /// 合成後レベル
    /// </summary>
    public UInt32 lvAfter
    {
        get
        {
            return m_lvAfter;
        }
        set
        {
            m_lvAfter = UtilsMath.Clamp(value, 0u, Const.Weapon.MaxLevel);
            m_textLvAfter.text = m_lvAfter.ToString();
        }
    }

    /// <summary>
    /// 合成パネルに登録できる武器の枚数最大値を示す
    /// </summary>
    public int MixCountMax
    {
        get
        {
            // 具材の枚数と同一
            return m_imageSozaiList.Count;
        }
    }

    /// <summary>
    /// アイコンをクリックしたときのイベント
    /// </summary>
	public OnIconTouchEvent OnIconTouch
	{
		get
		{
			return m_onIconTouch;
		}
	}

	/// <summary>
	/// イベント破棄
	/// </summary>
	public void ClearEvents()
    {
        // These properties return the buttons' own onClick events. This therefore also removes the
        // listeners Start added: after this call, the remove buttons no longer clear the panel or
        // play sounds.
        OnMix.RemoveAllListeners();
        OnAllRemove.RemoveAllListeners();
        OnBaseRemove.RemoveAllListeners();
        OnIconTouch.RemoveAllListeners();
    }

    /// <summary>
    /// ユーザーの魔法書制限を扱うため外から入れる仕様
    /// </summary>
    public void SetUserMagica(UInt32 input)
    {
        m_userMagica = input;

        UpdateDisplay();
    }

    /// <summary>
    /// 具材を足す
    /// </summary>
    /// <param name="info"></param>
    public void AddSozai(MixItemInfo info)
    {
        // When the panel is full, a red popup is shown and nothing is added. Duplicates are not
        // checked here.
        if(MixCountMax <= m_itemInfos.Count)
        {
            PopupMessage nmenuMessage = ScreenInfo.CreatePopupMessage();
            nmenuMessage.SetMessage("同時に合成できる上限を超えています");
            nmenuMessage.SetColor(PopupMessage.Color.Red);
            return;
        }

        m_itemInfos.Add(info);
        UpdateDisplay();
    }
    /// <summary>
    /// さくじょ
    /// </summary>
    public void RemoveSozai(UInt64 serialId)
    {
        // Removes every entry with the matching SerialId. An unknown id leaves the list unchanged
        // but still refreshes the display.
        m_itemInfos.RemoveAll((info) => { return info.instanceData.SerialId == serialId; });
        UpdateDisplay();
    }

    /// <summary>
    /// 具材のトータル経験値
    /// </summary>
    /// <returns></returns>
    public UInt32 GetTotalSozaiExp()
    {
        UInt32 result = 0;
        return result;
    }

    /// <summary>
    /// 必要なマギカの数
    /// </summary>
    /// <returns></returns>
    public UInt32 GetNeedMagica()
    {
        UInt32 result = 0;
        // Example: entries costing 100, 150 and 50 give 300, which UpdateDisplay compares with
        // m_userMagica.
        foreach (var item in m_itemInfos)
        {
            result += item.instanceData.MixCost;
        }
        return result;
    }

    /// <summary>
    /// 使う具材を取得
    /// </summary>
    public List<MixItemInfo> GetMixItemInfos()
    {
        // Returns the live list, not a copy. Changes made by the caller alter the panel's state
        // without triggering UpdateDisplay.
        return m_itemInfos;
    }

    /// <summary>
    /// 使う具材のシリアル
    /// </summary>
    public List<UInt64> GetSozaiSerials()
    {
        // Serials are returned in slot order, matching GetSozaiDatas.
        List<UInt64> list = new List<UInt64>();

        for (int ii = 0; ii < m_itemInfos.Count; ii++)
        {
            list.Add(m_itemInfos[ii].instanceData.SerialId);
        }
        return list;
    }

    /// <summary>
    /// 使う具材のインスタンスデータ
    /// </summary>
    public List<QmaWeaponInstanceData> GetSozaiDatas()
    {
        List<QmaWeaponInstanceData> list = new List<QmaWeaponInstanceData>();

        for (int ii = 0; ii < m_itemInfos.Count; ii++)
        {
            list.Add(m_itemInfos[ii].instanceData);
        }
        return list;
    }


    /// <summary>
    /// 具材すべてを取り除く
    /// </summary>
    public void ClearSozai()
    {
        m_itemInfos.Clear();

        UpdateDisplay();
    }

    /// <summary>
    /// ベースのアイコンに設定する
    /// </summary>
    public void SetBase(QmaWeaponInstanceData weaponData)
    {
        // 選択済みのアイコンを設定
        m_nodeBase.SetData(weaponData);

        // 存在する場合は表示してアイコンを読み込む
        if(weaponData.SerialId != 0)
        {
            m_nodeBase.gameObject.SetActive(true);

            m_nodeBase.IconLoadStart();
        }

        UpdateDisplay();
    }

    public QmaWeaponInstanceData GetBaseData()
    {
        return m_nodeBase.InstanceData;
    }

    /// <summary>
    /// ベースのデータのみを取り除く
    /// </summary>
    public void ClearBase()
    {
        // Hides the node, clears its data and refreshes the mix button state.
        m_nodeBase.gameObject.SetActive(false);
        m_nodeBase.SetData(new QmaWeaponInstanceData());
        UpdateDisplay();
    }

    /// <summary>
    /// すべて取り除く
    /// </summary>
    public void ClearAll()
    {
        // Each call refreshes the display on its own, and then the gauge is emptied.
        ClearBase();
        ClearSozai();
        m_gaugeExp.Clear();
    }
    
    /// <summary>
    /// 表示の更新
    /// </summary>
    private void UpdateDisplay()
    {
        // レベル情報更新
        lvBefore = m_lvBefore;
        // The after text is blanked and then immediately rewritten by the lvAfter setter.
        m_textLvAfter.text = string.Empty;
        lvAfter = m_lvAfter;

        m_textExpGainCurrent.text = string.Empty;
        // 結果テキスト更新
        m_textResult.text = string.Empty;

        // イメージ更新
        for (int ii = 0; ii < m_imageSozaiList.Count; ii++)
        {
            // Example: with 5 slots and 2 entries, slots 0 and 1 show the entry sprites and slots
            // 2 to 4 show the empty sprite.
            if (m_itemInfos.Count <= ii)
            {// 具材武器が存在しないので
                m_imageSozaiList[ii].sprite = m_spriteEmptySlot;
            }
            else
            {
                m_imageSozaiList[ii].sprite = m_itemInfos[ii].sprite;
            }
        }

        // 合成ボタン(具材武器とベース武器が存在し、かつ、必要魔法書を所持している場合有効)
        if (0 < m_itemInfos.Count && m_nodeBase.InstanceData.SerialId != 0 && GetNeedMagica() <= m_userMagica)
        {
            m_buttonMix.interactable = true;
        }
        else
        {
            m_buttonMix.interactable = false;
        }
    }

    private void Start()
    {
        // Only children carrying an Image become slots, and each gets an EventTrigger for pointer
        // clicks.
        foreach (Transform child in m_transformSozaiRoot)
        {
            // 子供の種類の数を調べて武器の数を同じにする
            if (null != child.GetComponent<Image>())
            {
                EventTrigger trigger = child.gameObject.AddComponent<EventTrigger>();
                EventTrigger.Entry click = new EventTrigger.Entry();
                click.eventID = EventTriggerType.PointerClick;
                click.callback.AddListener(
                    (eventData) => OnPanelClick(child.GetSiblingIndex()));
                trigger.triggers.Add(click);
                m_imageSozaiList.Add(child.GetComponent<Image>());
            }
        }

        NeedMagica = 0;

        // リストからのイベント削除もまとめて
        OnBaseRemove.AddListener(() =>
        {
            ClearBase();
        });
        OnAllRemove.AddListener(() =>
        {
            ClearAll();
        });

        // The panel's gauge runs in preview mode for common exp, unlike the result animation's
        // gauge.
        m_gaugeExp.SetPreviewMode(true);
        m_gaugeExp.SetExpKind(QMAGaugeExp.ExpKind.Common);

        // The base node is display-only: no button, small size, and no stats, price or selection
        // icons.
        m_nodeBase.ButtonEnable = false;
        m_nodeBase.SetSize(WeaponListNode.eSize.Small);
        m_nodeBase.SetStatusVisible(false);
        m_nodeBase.PriceDisp = false;
        m_nodeBase.SetEnableBaseSelectIcon(false);
        m_nodeBase.SetEnableSelectIcon(false);

        // ボタン押下時のSE
        m_buttonRemoveBase.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe(BUTTON_DECIDE_SE);
        });
        m_buttonRemoveAll.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe(BUTTON_REMOVE_SE);
        });
        m_buttonMix.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe(BUTTON_REMOVE_SE);
        });

        UpdateDisplay();
    }

    private void OnValidate()
    {
        // Runs in the editor on inspector changes. Before Start the slot list is empty, so only
        // the texts and the button state update.
        UpdateDisplay();
    }

    /// <summary>
    /// イメージスロットのパネルクリック
    /// </summary>
    private void OnPanelClick(int siblingIdx)
    {
        // アイコン選択のイベントを発生する
        if (siblingIdx < m_itemInfos.Count)
        {
            m_onIconTouch.Invoke(m_itemInfos[siblingIdx]);
        }
    }
}
