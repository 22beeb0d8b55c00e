/*
 * Builds and drives the paged, looping scroll of answer buttons. Initialize seeds a System.Random
 * and tracks the centred page's index. CreatePage clones pages, creates one button per ButtonInfo
 * under the swap holder, shuffles the list with the seeded random and gives each page a
 * consecutive slice. The same seed therefore gives the same layout. Buttons keep their pre-shuffle
 * IDs, so GetButtonFromID still finds them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static ObjNullChecker;
using System.Collections.Generic;
using System;

public class QuizChoutatou2Scroll : MonoBehaviour
{
  [SerializeField, NotNull, Header("GameObjects")]
  private QuizChoutatou2Button m_srcObjChoutatouButton = null;
  [SerializeField, NotNull]
  private ScrollRect m_scroll;
  [SerializeField, NotNull]
  private ScrollRectAdsorbEx m_scrollAdsorb = null;
  [SerializeField, NotNull]
  private ScrollRectConveyorEx m_scrollConvetor = null;
  [SerializeField, NotNull]
  private Transform m_transformSwap = null;
  [SerializeField, NotNull]
  private QuizChoutatou2Page m_srcPage8 = null;
  [SerializeField, NotNull]
  private QuizChoutatou2Page m_srcPage12 = null;

  private List<QuizChoutatou2Button> m_buttonList = new List<QuizChoutatou2Button>();
  private List<QuizChoutatou2Page> m_pages = new List<QuizChoutatou2Page>();

  private System.Random m_random = null;
  private int m_pageNum;
  private int m_centerPageIdx;
  /// <summary>
  /// Initialize is public and also runs from Awake; this flag keeps the centre listener from being
  /// registered twice.
  /// </summary>
  private bool m_bInitialized;

  private void Awake()
  {
    Initialize();
  }

  public void Initialize()
  {
    if (m_bInitialized)
    {
      return;
    }
    m_bInitialized = true;

    m_srcPage8.gameObject.SetActive(false);
    m_srcPage12.gameObject.SetActive(false);

    var wsGameControl = FindObjectOfType<QmaWsGameControl>();
    // Uses the game's seed when a QmaWsGameControl exists, otherwise a fixed constant, so the
    // shuffle is reproducible either way.
    int seed = (wsGameControl != null) ? wsGameControl.GetGameSeed() : 573;
    m_random = new System.Random(seed);

    m_scrollAdsorb.OnCenterChange.AddListener((_fromTarget, _toTraget) =>
    {
      {
        var page = _toTraget.GetComponent<QuizChoutatou2Page>();
        if (page != null)
        {
          // Only targets carrying a page update the index, which is the display index SwapButtons
          // stored on that page.
          m_centerPageIdx = page.GetPageIdx();
        }
      }
    });
  }

  private void Start()
  {
    // The conveyor is set up again at the end of CreatePage, once the pages exist.
    m_scrollConvetor.SetUp();
  }
  public void AddEventOnPageChange(UnityEngine.Events.UnityAction<Transform, Transform> action)
  {
    m_scrollAdsorb.OnCenterChange.AddListener(action);
  }

  public void SetCurrentPageImmediate(int pageIdx)
  {
    m_centerPageIdx = pageIdx;
    // pageIdx must be within m_pages.
    m_scrollAdsorb.SetTargetImmediate(m_pages[pageIdx].transform);
  }

  public int GetCurrentPageIdx()
  {
    return m_centerPageIdx;
  }

  public int GetPageNum()
  {
    return m_pageNum;
  }

  public void SetNextPage()
  {
    m_scrollAdsorb.SetTargetNext();
  }

  public void SetPrevPage()
  {
    m_scrollAdsorb.SetTargetPrev();
  }

  public void CreatePage(int pageNum, QuizChoutatou2.QUIZ_OPTIONS option, QuizChoutatou2UI.ButtonInfo[] buttonInfos)
  {
    // Any option other than CHOICES_8 uses the 12-button template.
    var srcPage = (option == QuizChoutatou2.QUIZ_OPTIONS.CHOICES_8) ? m_srcPage8 : m_srcPage12;

    m_pages.Clear();

    for (int i = 0; i < pageNum; ++i)
    {
      var objPage = Instantiate(srcPage.gameObject);
      objPage.name = "Page_" + i;
      objPage.SetActive(true);
      objPage.transform.SetParent(m_scroll.content, false);
      m_pages.Add(objPage.GetComponent<QuizChoutatou2Page>());
    }

    m_pageNum = pageNum;

    for (int i = 0, iMax = buttonInfos.Length; i < iMax; ++i)
    {
      AddButton(buttonInfos[i].answer, buttonInfos[i].isCorrect, buttonInfos[i].onPushAction);
    }

    // シャッフル
    {
      int buttonCnt = m_buttonList.Count;
      // Makes 2n random swaps; a draw where both indices match leaves the list unchanged for that
      // step.
      for (int swapCnt = 0; swapCnt < buttonCnt * 2; ++swapCnt)
      {
        int index1 = m_random.Next(0, buttonCnt);
        int index2 = m_random.Next(0, buttonCnt);
        UtilsMath.Swap(m_buttonList, index1, index2);
      }

      for (int i = 0, iMax = m_pages.Count; i < iMax; ++i)
      {
        // Page i takes buttons i·k to i·k+k−1, e.g. 24 buttons on 3 pages gives k = 8, and page 1
        // gets 8 to 15.
        SetPageButtons(i, i);
      }
    }

    m_scrollConvetor.SetUp();
  }

  public void AddButton(string answerText, bool isCorrect, UnityEngine.Events.UnityAction<QuizChoutatou2Button> action)
  {
    var newButtonObj = GameObject.Instantiate(m_srcObjChoutatouButton.gameObject);
    newButtonObj.transform.SetParent(m_transformSwap, false);
    var newButton = newButtonObj.GetComponent<QuizChoutatou2Button>();

    // The ID is the count before adding, so buttons are numbered 0, 1, 2 in creation order.
    newButton.SetButtonID(m_buttonList.Count);
    newButton.SetAnswerText(answerText);
    newButton.SetIsCorrect(isCorrect);
    newButton.AddOnClickAction(action);

    m_buttonList.Add(newButton);
  }

  public QuizChoutatou2Button GetButtonFromID(int id)
  {
    // Returns null when no button has that ID.
    return m_buttonList.Find((button) => { return button.GetButtonID() == id; });
  }

  public void SetButtonVisibleAll(bool bEnable)
  {
    for (int i = 0, iMax = m_pages.Count; i < iMax; ++i)
    {
      m_pages[i].SetButtonActive(bEnable);
    }
  }

  public void SetButtonEnableAll(bool bEnable)
  {
    for (int i = 0, iMax = m_buttonList.Count; i < iMax; ++i)
    {
      m_buttonList[i].SetButtonEnable(bEnable);
    }
  }

  /// <summary>
  /// Buttons that are already resolved are left untouched.
  /// </summary>
  private void SetButtonEnableAllUnselectedOnly(bool bEnable)
  {
    for (int i = 0, iMax = m_buttonList.Count; i < iMax; ++i)
    {
      if (m_buttonList[i].GetChoiceStatus() == QuizChoutatou2Button.CHOICE_STATUS.NOT_INPUT)
      {
        m_buttonList[i].SetButtonEnable(bEnable);
      }
    }
  }

  /// <summary>
  /// C# % keeps the sign, so negatives are shifted: with 3 pages, -1 gives -1 % 3 = -1, then +3 =
  /// 2, and 2 % 3 = 2; 4 gives 1. This needs a page count above zero.
  /// </summary>
  private int ConvertLoopedPageIdx(int idx)
  {
    int foundIdx = idx;
    if (0 <= idx)
    {
      foundIdx = idx % GetPageNum();
    }
    else
    {
      foundIdx = ((idx % GetPageNum()) + GetPageNum()) % GetPageNum();
    }

    return foundIdx;
  }

  private void SetPageButtons( int _initialPageIdx, int _dispPageIdx )
  {
    int oneButtonNum = GetOnePageButtonNum();
    // Because of integer division, leftover buttons (e.g. the 25th of 25 on 3 pages) stay under
    // the swap transform.
    m_pages[_initialPageIdx].SwapButtons(m_buttonList.GetRange(oneButtonNum * _dispPageIdx, oneButtonNum), m_transformSwap, _dispPageIdx);
  }

  public bool IsButtonContainCurrentPage(QuizChoutatou2Button button)
  {
    return m_pages[m_centerPageIdx].IsContainsButton(button);
  }

  private int GetOnePageButtonNum()
  {
    if (m_pageNum <= 0)
    {
      return 0;
    }
    // E.g. 24 buttons over 3 pages gives 8 per page.
    return m_buttonList.Count / m_pageNum;
  }
}
