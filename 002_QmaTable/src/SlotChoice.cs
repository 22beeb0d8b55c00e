/*
 * One endless-looking character reel for the slot quiz. InstantiateSlotText shuffles the reel's
 * letters and lays 7 copies of that sequence into the ScrollRectAdsorb content. Scroll events keep
 * nowCenterIndex current, and whenever scrolling settles the view jumps to the matching spot in
 * the middle blocks so the ends are never reached. Content indices run one ahead of SlotElement
 * indices, hence the −1 and +1 offsets. bFinishedRealSet is cleared when a forced scroll to the
 * answer starts and set again when a scroll settles.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SlotChoice : MonoBehaviour
{
    public GameObject SlotTextNode;
    public GameObject SlotTextCanvus;
    public Button ButtonUp;
    public Button ButtonDown;

    private ScrollRectAdsorb SlotScroll;

    private List<GameObject> SlotElement = new List<GameObject>();
    private int slotTextNum;
    private int slotIndexNum;
    private int nowCenterIndex;
    /// <summary>
    /// Shuffled order of the letter positions, so useAnsIndex[i] is the position of the letter
    /// shown in slot i of each block.
    /// </summary>
    private int[] useAnsIndex = new int[4];
    private bool bFinishedRealSet = true;

    void Start()
    {
    }

    void Update()
    {
    }

    public void InstantiateSlotText(int slotNum,string choiceText)
    {
        // Seven blocks of slotNum elements each; for example, 3 letters give 21 elements.
        int slotElemNum = slotNum * 7;
        slotTextNum = slotNum;
        slotIndexNum = slotElemNum;

        System.Array.Resize(ref useAnsIndex, slotNum);
        for (int i = 0; i < slotNum; i++)
        {
            useAnsIndex[i] = i;
        }

        int n = useAnsIndex.Length;
        // Because k is always below n, no letter stays in its own place when there are at least 2
        // letters. For example, 2 letters always become [1,0], so the correct letter (position 0)
        // never leads a block.
        while (1 < n)
        {
            n--;
            int k = Random.Range(0, n);
            int tmp = useAnsIndex[k];
            useAnsIndex[k] = useAnsIndex[n];
            useAnsIndex[n] = tmp;
        }

        for (int num = 0; num < slotElemNum; num ++)
        {
            SlotElement.Add(Instantiate(SlotTextNode));
            SlotElement[num].transform.SetParent(SlotTextCanvus.transform, false);
        }

        for (int num = 0; num < slotNum; num++)
        {
            // Block b holds the same shuffled letters at indices b × slotTextNum through b ×
            // slotTextNum + slotTextNum − 1.
            SlotElement[num].GetComponentInChildren<Text>().text = choiceText.Substring(useAnsIndex[num], 1);
            SlotElement[num + slotTextNum].GetComponentInChildren<Text>().text = choiceText.Substring(useAnsIndex[num], 1);
            SlotElement[num + (slotTextNum*2)].GetComponentInChildren<Text>().text = choiceText.Substring(useAnsIndex[num], 1);
            SlotElement[num + (slotTextNum * 3)].GetComponentInChildren<Text>().text = choiceText.Substring(useAnsIndex[num], 1);
            SlotElement[num + (slotTextNum * 4)].GetComponentInChildren<Text>().text = choiceText.Substring(useAnsIndex[num], 1);
            SlotElement[num + (slotTextNum * 5)].GetComponentInChildren<Text>().text = choiceText.Substring(useAnsIndex[num], 1);
            SlotElement[num + (slotTextNum * 6)].GetComponentInChildren<Text>().text = choiceText.Substring(useAnsIndex[num], 1);
        }

        // ButtonUp moves the target to the next content index and ButtonDown to the previous one.
        ButtonUp.onClick.AddListener(TouchDown);
        ButtonDown.onClick.AddListener(TouchUp);

        SlotScroll = this.GetComponent<ScrollRectAdsorb>();

        SlotScroll.onCenterChange.AddListener((int preIndex, int nowIndex) =>
        {
            SetCenterIndex(nowIndex);
        });

        SlotScroll.onAdsorbEnd.AddListener((int nowIndex) =>
        {
            // After each settle the reel is moved back into the middle blocks and marked finished.
            SetSlotRealScroll(nowIndex);
        });

        // The middle element of all the copies, for example 21 / 2 = 10.
        nowCenterIndex = slotIndexNum / 2;
        SlotScroll.SetTargetContentImmediate(nowCenterIndex);

        SlotTextNode.SetActive(false);

    }

    void TouchUp()
    {
        int currentContent = SlotScroll.GetCurrentContent();

        // At the start of block 1 the reel jumps to the same spot three blocks later and then
        // steps back one. With 3 letters, a centre of 3 jumps to 11 and targets 10.
        if (nowCenterIndex == slotTextNum)
        {
            int realAnswerIndexDown = nowCenterIndex + ( slotTextNum * 3 ) - 1;
            SlotScroll.SetTargetContentImmediate(realAnswerIndexDown);
            SlotScroll.SetAdorbTargetByContentIdx(realAnswerIndexDown - 1);
        }
        else
        {
            SlotScroll.SetAdorbTargetByContentIdx(currentContent - 1);
        }
        SoundPlayer.PlaySe("SD_SLOT");
    }

    void TouchDown()
    {
        int currentContent = SlotScroll.GetCurrentContent();

        // At the last element of block 5 it jumps back two blocks and steps forward one. With 3
        // letters, 17 jumps to 11 and targets 12.
        if (nowCenterIndex == slotTextNum * 6 - 1)
        {
            int realAnswerIndexUp = nowCenterIndex - ( slotTextNum * 5 ) + ( slotTextNum * 3 );
            SlotScroll.SetTargetContentImmediate(realAnswerIndexUp);
            SlotScroll.SetAdorbTargetByContentIdx(realAnswerIndexUp + 1);
        }
        else
        {
            SlotScroll.SetAdorbTargetByContentIdx(currentContent + 1);
        }
        SoundPlayer.PlaySe("SD_SLOT");
    }

    public string GetCurrentAnswer()
    {
        // Content indices run one ahead of SlotElement indices.
        int answerIndex = SlotScroll.GetCurrentContent() - 1;

        return SlotElement[answerIndex].GetComponentInChildren<Text>().text;
    }

    void SetSlotRealScroll(int nowIndex)
    {
        // Integer division gives the block number, so realIndex is nowIndex modulo slotTextNum.
        int remainder = nowIndex / slotTextNum;

        int realIndex = nowIndex - (remainder * slotTextNum);
        // The landing spot is mapped to the same letter in content range 3n+1 to 4n. With n = 3,
        // 16 maps to 10 and 15 maps to 12, because a remainder of 0 maps to 4n.
        if (realIndex == 0)
        {
            int realAnswerIndex = slotTextNum * 4;
            SlotScroll.SetTargetContentImmediate(realAnswerIndex);
        }
        else
        {
            int realAnswerIndex = realIndex + ( slotTextNum * 3 );
            SlotScroll.SetTargetContentImmediate(realAnswerIndex);
        }

        SetScrollStartFlag(true);
    }

    public void ResetRealPos()
    {
        SlotScroll.SetTargetContentImmediate(slotIndexNum / 2);
    }

    public void SetRealAnswerString(string answer)
    {

        // Only block 1 is searched, and the target is idx + 1 because of the content offset. If a
        // letter appears twice, the last match wins. If it is absent, the finished flag is left
        // unchanged.
        for (int index = 0; index < slotTextNum; index++)
        {
            int idx = slotTextNum + index;
            if (SlotElement[idx].GetComponentInChildren<Text>().text == answer)
            {
                SetScrollStartFlag(false);
                SlotScroll.SetTargetContent(idx + 1);
            }
        }
    }

    public void SetOutSlot(string slotText)
    {
        // All copies in all seven blocks are marked.
        for (int num = 0; num < slotIndexNum; num++)
        {
            if (SlotElement[num].GetComponentInChildren<Text>().text == slotText)
            {
                SlotElement[num].GetComponent<Animator>().SetTrigger("wrong");
            }
        }
    }

    public void SetStringColor(string answerString)
    {
        // Only the element under the current content position is coloured.
        int answerIndex = SlotScroll.GetCurrentContent() - 1;

        string slotAnswer = GetCurrentAnswer();

        if (slotAnswer == answerString)
        {
            SlotElement[answerIndex].GetComponent<Animator>().SetTrigger("correct");
        }
        else
        {
            SlotElement[answerIndex].GetComponent<Animator>().SetTrigger("wrong");
        }
    }

    public void SetSlotButtonEnabled(bool bEnabled)
    {
        ButtonUp.enabled = bEnabled;
        ButtonDown.enabled = bEnabled;
        // Disabling the scroll component as well stops dragging, not just the buttons.
        SlotScroll.enabled = bEnabled;
    }

    public void SetScrollStartFlag(bool bFlag)
    {
        bFinishedRealSet = bFlag;
    }

    void SetCenterIndex(int nowIndex)
    {   
        nowCenterIndex = nowIndex;

        if (SlotScroll.IsDragging())
        {
            SoundPlayer.PlaySe("SD_SLOT");
        }

    }

    public bool IsFinishedRealSet()
    {
        return bFinishedRealSet;
    }

    /// <summary>
    /// Returns the total element count (letters × 7), not the number of letters.
    /// </summary>
    public int RealTextCount()
    {
        return slotIndexNum;
    }
}
