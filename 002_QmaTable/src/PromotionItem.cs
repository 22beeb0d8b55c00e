/*
 * Drives one clickable promotion entry inside a scroll conveyor. Start hooks the attached Button
 * to OnClick, which maps the assigned Distination to a scene title and asks the nearest
 * MyPageSceneBase ancestor to transit there. OnAddHead and OnAddTail are the
 * IScrollRectConveyorItem callbacks. They re-raise those calls as UnityEvents carrying this item
 * and its index, and owners subscribe through OnPageHeadLoop and OnPageTailLoop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PromotionItem : MonoBehaviour, IScrollRectConveyorItem
{
    public PromotionItem.OnPageLoopEvent OnPageHeadLoop
    {
        get
        {
            return this.m_onPageLoopHeadEvent;
        }
    }

    public PromotionItem.OnPageLoopEvent OnPageTailLoop
    {
        get
        {
            return this.m_onPageLoopTailEvent;
        }
    }

    public QmaEnums.TransitionTarget Distination
    {
        get
        {
            return this.m_distination;
        }
        set
        {
            this.m_distination = value;
        }
    }

    private void Start()
    {
        // A Button must sit on the same GameObject. Distination should be set before a click,
        // since OnClick reads it at that moment.
        this.m_button = base.GetComponent<Button>();
        this.m_button.onClick.AddListener(delegate ()
        {
            this.OnClick();
        });
    }

    public void OnClick()
    {
        this.jump(this.m_distination);
    }

    public void OnAddHead(int itemIdx)
    {
        // Listeners receive this item and the index passed in. The events are created with the
        // instance, so Invoke works even when nothing has subscribed.
        this.OnPageHeadLoop.Invoke(this, itemIdx);
    }

    public void OnAddTail(int itemIdx)
    {
        this.OnPageTailLoop.Invoke(this, itemIdx);
    }

    private void jump(QmaEnums.TransitionTarget _distination)
    {
        string title = string.Empty;
        object transitionArgs = null;
        // Each case only picks a scene title and, for some targets, extra state. Several gacha
        // targets share the GachaSelect2 title and differ only in the static layout focus they set
        // before the move.
        switch (_distination)
        {
            // GachaTop leaves GachaSelect2.forcusLayoutType untouched, so whatever value an
            // earlier jump set is still in place.
            case QmaEnums.TransitionTarget.GachaTop:
                title = "GachaSelect2";
                break;
            case QmaEnums.TransitionTarget.WorldMap:
                title = "WorldMap";
                break;
            case QmaEnums.TransitionTarget.FragmentsComposition:
                title = "FragmentsComposition";
                break;
            case QmaEnums.TransitionTarget.WeaponComposition:
                title = "WeaponComposition";
                break;
            case QmaEnums.TransitionTarget.WeeklyDungeonTop:
                title = "SpecialDungeonTop";
                break;
            case QmaEnums.TransitionTarget.WiseMansTrial:
                title = "Dictionary";
                break;
            case QmaEnums.TransitionTarget.ScenarioTop:
            {
                // ScenarioTop opens the same CharaList scene as CharacterSelect, but it passes a
                // Hashtable whose moveScene entry selects FragmentsStory.
                Hashtable hashtable = new Hashtable();
                hashtable.Add("moveScene", CharaList.MoveScene.FragmentsStory);
                transitionArgs = hashtable;
                title = "CharaList";
                break;
            }
            case QmaEnums.TransitionTarget.CharacterSelect:
                title = "CharaList";
                break;
            case QmaEnums.TransitionTarget.Market:
                title = "ShopChange";
                break;
            case QmaEnums.TransitionTarget.ShopGem:
                title = "ShopGem";
                break;
            case QmaEnums.TransitionTarget.GachaOpening:
                title = "GachaSelect2";
                GachaSelect2.forcusLayoutType = QmaEnums.GachaLayoutType.Opening;
                break;
            case QmaEnums.TransitionTarget.GachaTimesale:
                title = "GachaSelect2";
                GachaSelect2.forcusLayoutType = QmaEnums.GachaLayoutType.Timesale;
                break;
            case QmaEnums.TransitionTarget.GachaEvent:
                title = "GachaSelect2";
                GachaSelect2.forcusLayoutType = QmaEnums.GachaLayoutType.Event;
                break;
            case QmaEnums.TransitionTarget.GachaGem:
                title = "GachaSelect2";
                GachaSelect2.forcusLayoutType = QmaEnums.GachaLayoutType.Stone;
                break;
            case QmaEnums.TransitionTarget.GachaKiseki:
                title = "GachaSelect2";
                GachaSelect2.forcusLayoutType = QmaEnums.GachaLayoutType.Kiseki;
                break;
            case QmaEnums.TransitionTarget.GachaTicket:
                title = "GachaSelect2";
                GachaSelect2.forcusLayoutType = QmaEnums.GachaLayoutType.Ticket;
                break;
        }
        // A target without a case keeps the empty title, and the click does nothing.
        if (string.Empty == title)
        {
            return;
        }
        // The transition is handed to the closest MyPageSceneBase above this object. With none in
        // the hierarchy, the click is dropped.
        MyPageSceneBase componentInParent = base.GetComponentInParent<MyPageSceneBase>();
        if (null != componentInParent)
        {
            componentInParent.TransitScene(title, transitionArgs);
        }
    }

    private QmaEnums.TransitionTarget m_distination;

    private Button m_button;

    private PromotionItem.OnPageLoopEvent m_onPageLoopHeadEvent = new PromotionItem.OnPageLoopEvent();

    private PromotionItem.OnPageLoopEvent m_onPageLoopTailEvent = new PromotionItem.OnPageLoopEvent();

    /// <summary>
    /// Event type that carries the raising item and the conveyor index.
    /// </summary>
    public class OnPageLoopEvent : UnityEngine.Events.UnityEvent<PromotionItem, int>
    {
    }
}
