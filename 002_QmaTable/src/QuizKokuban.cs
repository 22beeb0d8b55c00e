/*
 * Drives a four-row quiz blackboard made of QuizKokubanLine rows, routing text to them, setting
 * how far each is revealed and playing the reveal row by row. SetText stores rows 0–3 directly and
 * rows 4–7 as a second page. CoPlayTextOpen plays each row's own reveal coroutine in turn. When
 * any second-page text is non-empty, it swaps that text in after a pause and plays again.
 * m_curDispLineCoroutine is non-null while this sequence runs, and isOpenEnd, PlayTextOpen and
 * StopTextOpen all test it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;
using TMPro;

public class QuizKokuban : MonoBehaviour
{
    #region SerializeField

    [SerializeField, NotNull][Header("GameObjects")]
    private GameTimerKokuban m_timer;

    /// <summary>
    /// 文字を表示するとき、そのたびにレイアウトを組み直すので
    /// レイアウトコンポーネントを無効化する。
    /// </summary>
    [SerializeField]
    private VerticalLayoutGroup m_verticalLayout;

    /// <summary>
    /// Start indexes rows 0 to 3 directly, so the array needs at least four entries.
    /// </summary>
    [SerializeField]
    private QuizKokubanLine[] m_lines = new QuizKokubanLine[4];

    [SerializeField]
    private QuizKokubanGenre m_genre;

    #endregion

    #region PrivateField

    /// <summary>
    /// 問題表示で出題者側の分岐があったときに、分岐で別れた文字列1,2を格納したリスト
    /// Setで代入したあと、必要なときにこのリストの内容を一行ずつ表示する。
    /// </summary>
    private List<string> m_nextPageLines;

    /// <summary>
    /// 現在文字を表示している行。
    /// 0 から始まる行番号。
    /// </summary>
    private int m_curDispLine = 0;

    /// <summary>
    /// 今現在の行に何文字表示しているか。
    /// １から始まる文字数。最大１５。
    /// </summary>
    private int m_curDispLetterOfLine = 0;

    /// <summary>
    /// 一文字ずつ表示するコルーチン。実行中かどうか知りたいのでフィールドで取っておく。
    /// </summary>
    private IEnumerator m_curDispLineCoroutine;

    /// <summary>
    /// 全行を表示していく外側のコルーチン。停止用に保持する。
    /// </summary>
    private Coroutine m_playTextOpenCoroutine;

    #endregion

    private QmaEnums.QuizType m_qType = QmaEnums.QuizType.Ox;


    public GameTimerKokuban Timer
    {
        get
        {
            return m_timer;
        }
    }

    public QmaEnums.QuizType qType
    {
        get
        {
            return m_qType;
        }
        set
        {
            SetQuizType(value);
        }
    }

    public int CurDispLine
    {
        get
        {
            return m_curDispLine;
        }
    }

    public int CurDispLetterOfLine
    {
        get
        {
            return m_curDispLetterOfLine;
        }
    }

    /// <summary>
    /// 文章の表示が終わっているかどうか
    /// </summary>
    public bool isOpenEnd => m_curDispLineCoroutine == null;

    #region UnityMethod

    private void Awake()
    {
        // 分岐問題の次ページ用文章の初期化。値はダミーでよいのでとりあえず空文字を格納
        m_nextPageLines = new List<string>() { string.Empty, string.Empty, string.Empty, string.Empty };
        m_nextPageLines.Capacity = 4;
    }

    private void Start()
    {
        for (int i = 0; i < 4; ++i)
        {
            // Gives each row's hint overlay its 1-based label, ヒント1 to ヒント4.
            m_lines[i].SetLineIndex(i);
        }

        // Starts with nothing shown: row 0 is asked to animate to 0 letters and the other rows
        // close.
        SetTextOpen(0, 0);
    }

    void OnPostRender()
    {
        if (m_verticalLayout.enabled)
        {
            m_verticalLayout.enabled = false;
        }
    }

    #endregion

    #region PublicMethod

    /// <summary>
    /// 行またはNextPageLinesに文章をセットするメソッド
    /// </summary>
    /// <param name="rowIdx"></param>
    /// <param name="quizText"></param>
    public void SetText(int rowIdx, string quizText)
    {
        // 4行以上を指定された場合、分岐用の文章を格納する
        if (rowIdx < 4)
        {
            // rowIdx must be 0 to 7. Values 4 to 7 map to second-page slots 0 to 3, so 5 goes to
            // slot 1.
            m_lines[rowIdx].SetText(quizText);
        }
        else
        {
            m_nextPageLines[rowIdx - 4] = quizText;
        }
    }

    public void SetTextOpen(int lineIdx, int letterCount, bool bImmediate = false)
    {
        // lineIdx may equal the row count, which opens every row fully. The loop compares rows
        // with the unclamped lineIdx. For example, (2, 5) opens rows 0 and 1 fully, reveals 5
        // letters of row 2 and closes row 3.
        m_curDispLine = Mathf.Clamp(lineIdx, 0, m_lines.Length);
        m_curDispLetterOfLine = Mathf.Clamp(letterCount, 0, 15);

        for (int i = 0; i < m_lines.Length; ++i)
        {
            if (i < lineIdx)
            {
                m_lines[i].SetTextOpen(15);
            }
            else if (i == lineIdx)
            {
                if (bImmediate)
                {
                    m_lines[i].SetTextOpen(letterCount);
                }
                else
                {
                    m_lines[i].PlayTextOpen(letterCount);
                }
            }
            else
            {
                m_lines[i].SetTextOpen(0);
            }
        }
    }

    public void StopTextOpen()
    {
        // There is nothing to stop unless a reveal sequence is running. Stopping one also halts
        // the timer.
        if (m_curDispLineCoroutine == null)
        {
            return;
        }

        if (m_playTextOpenCoroutine != null)
        {
            StopCoroutine(m_playTextOpenCoroutine);
            m_playTextOpenCoroutine = null;
        }
        m_curDispLineCoroutine = null;

        Timer.Stop();
    }

    public void SetQuizType(QmaEnums.QuizType _qType, bool bForce = false)
    {
        // bForce reapplies a type that has not changed. The qType setter never forces.
        if (m_qType == _qType && !bForce)
        {
            return;
        }
        m_qType = _qType;
        for (int i = 0; i < m_lines.Length; ++i)
        {
            m_lines[i].SetQuizType(m_qType);

            switch (m_qType)
            {
                case QmaEnums.QuizType.Rensou:
                    // なし
                    break;
                case QmaEnums.QuizType.Choutatou:
                    // This sits inside the row loop, so the same height of 278 is set once per
                    // row.
                    RectTransform rect = transform as RectTransform;
                    rect.sizeDelta = new Vector2(rect.sizeDelta.x, 278.0f);
                    break;
            }
        }
    }

    public void SetQuizGenre(QmaEnums.QuizGenre genre)
    {
        m_genre.SetGenre(genre);
    }

    public void SetSpellBook(bool bSpell)
    {
        m_genre.SetSpellBook(bSpell);
    }

    #endregion

    public void PlayTextOpen()
    {
        // Calls made while a sequence is running are ignored, so reveals never overlap.
        if (m_curDispLineCoroutine != null)
        {
            return;
        }

        m_playTextOpenCoroutine = StartCoroutine(CoPlayTextOpen());
    }

    IEnumerator CoPlayTextOpen()
    {
        if (m_curDispLineCoroutine != null)
        {
            yield break;
        }

        for (int i = 0; i < m_lines.Length; ++i)
        {
            m_curDispLineCoroutine = m_lines[i].CoPlayTextOpen();
            // Yielding each row's enumerator waits for that row to finish before the next row
            // starts.
            yield return m_curDispLineCoroutine;
        }

        // 分岐問題でない場合はここでコルーチン終了
        // 分岐問題の場合は、次の問題文をセットし、各行のマスクを０にしてコルーチンを再度呼び出す
        int isExitNextPage = m_nextPageLines.FindIndex((str) => str != string.Empty);

        if (isExitNextPage != -1)
        {
            for (int i = 0; i < m_lines.Length; ++i)
            {
                // Rows are reset to fill 0 before the pause, so the second page starts hidden.
                m_lines[i].SetText(m_nextPageLines[i]);
                m_lines[i].SetFillRate(0.0f);
            }
            yield return new WaitForSeconds(QuizKokubanLine.BRANCHED_QUIZ_WAIT_TIME);

            for (int i = 0; i < m_lines.Length; ++i)
            {
                m_curDispLineCoroutine = m_lines[i].CoPlayTextOpen();
                yield return m_curDispLineCoroutine;
            }
        }

        // Cleared last, so isOpenEnd becomes true only after the whole sequence, second page
        // included.
        m_curDispLineCoroutine = null;
    }

    /// <summary>
    /// Hides all rows by changing only the mask, leaving stored text and letter counts as they are.
    /// </summary>
    public void ResetTextFillRate()
    {
        for (int i = 0; i < m_lines.Length; ++i)
        {
            m_lines[i].SetFillRate(0.0f);
        }
    }
}
