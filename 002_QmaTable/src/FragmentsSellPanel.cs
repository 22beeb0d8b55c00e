/*
 * Holds the fragments picked for selling, up to one per icon slot under the icon root. It keeps
 * the total price, the count, the slot sprites and the button states in step with that list. Add,
 * Remove and Clear each change the list and then call UpDateDisplay. Tapping a filled slot raises
 * OnSellIconClick with that slot's info. Sell listeners are attached from outside through OnSell,
 * and ClearEvents drops all outside listeners while keeping Reset wired to Clear.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;
using static ObjNullChecker;


public class FragmentsSellPanel : MonoBehaviour
{
    /// <summary>
    /// Data for one selected fragment: price feeds the shown total and sprite fills its slot.
    /// </summary>
    public class SellFragmentsInfo
    {
        public ulong serialId;
        public int price;
        public Sprite sprite;
    }

    public class OnSellFragmentsClickEvent : UnityEngine.Events.UnityEvent<SellFragmentsInfo> { }

    [SerializeField, NotNull, Header("GameObjects")]
    Text m_textSellCount = null;
    public Button.ButtonClickedEvent OnSell { get { return m_buttonSell.onClick; } }
    [SerializeField, NotNull]
    Text m_textSellPrice = null;
    [SerializeField, NotNull]
    Button m_buttonSell = null;
    [SerializeField, NotNull]
    Button m_buttonReset = null;
    public Button.ButtonClickedEvent OnReset { get { return m_buttonReset.onClick;  } }
    [SerializeField, NotNull]
    Transform m_transformIconRoot = null;
    [SerializeField, NotNull]
    GameObject m_objHelpMessage = null;

    OnSellFragmentsClickEvent m_onSellIconClick = new OnSellFragmentsClickEvent();
    public OnSellFragmentsClickEvent OnSellIconClick { get { return m_onSellIconClick; } }

    /// <summary>
    /// One Image per child of the icon root, in child order; its count is the selection limit.
    /// </summary>
    List<Image> m_imageSellItemIcons = new List<Image>();

    List<SellFragmentsInfo> m_itemInfos = new List<SellFragmentsInfo>();

    public int SellCountMax { get { return m_imageSellItemIcons.Count; } }

    void Awake()
    {
        // Each child gets a pointer-down trigger, and the sibling index is read at tap time, so
        // slot i maps to m_itemInfos[i].
        foreach (Transform child in m_transformIconRoot)
        {
            EventTrigger eventTrigger = child.gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((eventData) => { OnPanelClick(child.GetSiblingIndex()); });
            eventTrigger.triggers.Add(entry);
            
            m_imageSellItemIcons.Add(child.GetComponent<Image>());
        }

        // Reset clears the selection; ClearEvents adds this listener back after removing the others.
        OnReset.AddListener(() => { Clear(); });

        // Runs once with an empty list, so the slots start with the empty sprite and Sell and
        // Reset start disabled.
        UpDateDisplay();
    }


    public void ClearEvents()
    {
        OnSell.RemoveAllListeners();
        OnSellIconClick.RemoveAllListeners();
        OnReset.RemoveAllListeners();
        OnReset.AddListener(() => { Clear(); });
    }

    public void Add(SellFragmentsInfo info)
    {
        // A full selection shows a red popup and drops the new entry rather than replacing an old
        // one.
        if (SellCountMax <= m_itemInfos.Count)
        {
            PopupMessage message = ScreenInfo.CreatePopupMessage();
            message.SetMessage("同時に売却できる上限を超えています");
            message.SetColor(PopupMessage.Color.Red);
            return;
        }

        m_itemInfos.Add(info);
        UpDateDisplay();
    }

    public List<UInt64> GetSelectFragmentsSerialList()
    {
        List<UInt64> returnSerialList = new List<UInt64>();

        foreach(SellFragmentsInfo info in m_itemInfos)
        {
            returnSerialList.Add(info.serialId);
        }

        return returnSerialList;
    }

    public void Remove(uint serialId)
    {
        // Removes every entry with that serial at once; an unknown serial only refreshes the
        // display.
        m_itemInfos.RemoveAll(info => info.serialId == serialId);
        UpDateDisplay();
    }

    public void Clear()
    {
        m_itemInfos.Clear();
        UpDateDisplay();
    }

    public int GetSelectedNum()
    {
        return m_itemInfos.Count;
    }


    void OnPanelClick(int siblingIdx)
    {
        // Taps on empty slots, whose index is past the selection, raise nothing.
        if (siblingIdx < m_itemInfos.Count)
        {
            OnSellIconClick.Invoke(m_itemInfos[siblingIdx]);
        }
    }

    void UpDateDisplay()
    {
        int sumSellPrice = 0;

        foreach(SellFragmentsInfo info in m_itemInfos)
        {
            sumSellPrice += info.price;
        }

        // A negative total shows as 0.
        m_textSellPrice.text    = UtilsMath.Clamp(sumSellPrice, 0, int.MaxValue).ToString();
        m_textSellCount.text    = UtilsMath.Clamp(m_itemInfos.Count, 0, int.MaxValue).ToString();

        for (int i = 0;i < m_imageSellItemIcons.Count;++i)
        {
            // Slots beyond the selection get the empty-slot sprite, loaded again for each such
            // slot on every refresh; with 2 items and 5 slots, slots 0–1 show item sprites and
            // slots 2–4 the empty sprite.
            if (m_itemInfos.Count <= i)
            {
                string emptyPath = "SceneData/Common/texture/EmptySlot.png";
                Sprite sprite = AbUtil.CreateResourceDefault<Sprite>(emptyPath);
                
                m_imageSellItemIcons[i].sprite = sprite;
            } else
            {
                m_imageSellItemIcons[i].sprite = m_itemInfos[i].sprite;
            }
        }

        // Sell and Reset are usable only with at least one item, and the help message shows only
        // when nothing is selected.
        if (0 < GetSelectedNum())
        {
            m_buttonSell.interactable   = true;
            m_buttonReset.interactable  = true;
            m_objHelpMessage.SetActive(false);
        }
        else
        {
            m_buttonSell.interactable   = false;
            m_buttonReset.interactable  = false;
            m_objHelpMessage.SetActive(true);
        }

        
    }
}
