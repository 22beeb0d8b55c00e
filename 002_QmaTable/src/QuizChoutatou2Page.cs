/*
 * Holds one page of choice buttons in a looping scroll. SwapButtons parks the current children
 * under a holding transform, adopts a new slice of buttons and records its page index. It then
 * re-enables the GridLayoutGroup. Update leaves the grid on for one frame and turns it off on the
 * next, so it arranges the buttons once. Conveyor head and tail callbacks are passed on as events
 * that carry the page and the item index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static ObjNullChecker;
using System.Collections.Generic;
using UnityEngine.UI;


public class QuizChoutatou2Page : MonoBehaviour, IScrollRectConveyorItem
{
  public class OnPageLoopEvent : UnityEngine.Events.UnityEvent<QuizChoutatou2Page, int> { }

  private bool m_bUsedLayout = false;
  private GridLayoutGroup m_gridLayoutGroup = null;

  private OnPageLoopEvent m_onPageLoopHeadEvent = new OnPageLoopEvent();
  private OnPageLoopEvent m_onPageLoopTailEvent = new OnPageLoopEvent();

  private int m_pageIdx = -1;

  public OnPageLoopEvent OnPageHeadLoop { get { return m_onPageLoopHeadEvent; } }
  public OnPageLoopEvent OnPageTailLoop { get { return m_onPageLoopTailEvent; } }

  private void Awake()
  {
    m_gridLayoutGroup = GetComponent<GridLayoutGroup>();
  }

  private void Update()
  {
    if (m_gridLayoutGroup.enabled)
    {
      if (m_bUsedLayout)
      {
        m_gridLayoutGroup.enabled = false;
      }
      else
      {
        m_bUsedLayout = true;
      }
    }
  }

  public void OnAddHead(int itemIdx)
  {
    OnPageHeadLoop.Invoke(this, itemIdx);
  }

  public void OnAddTail(int itemIdx)
  {
    OnPageTailLoop.Invoke(this, itemIdx);
  }

  public void SetButtonActive(bool bActive)
  {
    // Only children whose state differs are toggled; activating also re-arms the one-frame layout
    // pass.
    for (int i = 0, iMax = transform.childCount; i < iMax; ++i)
    {
      var kObjChild = transform.GetChild(i).gameObject;
      if (kObjChild.activeSelf != bActive)
      {
        kObjChild.SetActive(bActive);
      }
    }

    if (bActive)
    {
      m_bUsedLayout = false;
      m_gridLayoutGroup.enabled = true;
    }
    else
    {
      m_gridLayoutGroup.enabled = false;
    }
  }

  public void SwapButtons(List<QuizChoutatou2Button> buttonList, Transform swapParent, int pageIdx)
  {
    m_pageIdx = pageIdx;

    // Walks backwards because each reparented child leaves this transform and shifts the indices
    // after it.
    for (int i = transform.childCount - 1; 0 <= i; --i)
    {
      transform.GetChild(i).SetParent(swapParent, false);
    }

    for (int i = 0, iCnt = buttonList.Count; i < iCnt; ++i)
    {
      buttonList[i].transform.SetParent(transform, false);
    }

    m_bUsedLayout = false;
    m_gridLayoutGroup.enabled = true;
  }

  public bool IsContainsButton(QuizChoutatou2Button button)
  {
    for (int i = 0; i < transform.childCount; ++i)
    {
      // Checks direct children only, by transform identity.
      if (transform.GetChild(i) == button.transform)
      {
        return true;
      }
    }

    return false;
  }

  public int GetPageIdx()
  {
    return m_pageIdx;
  }
}
