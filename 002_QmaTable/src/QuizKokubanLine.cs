/*
 * Reveals one blackboard row by widening a RectMask2D fill over its text. SetText caches the text,
 * computes the maximum fill from its byte count and, when the text contains '*', the pause point.
 * CoPlayTextOpen grows the fill over time, pausing at that point to append the rest. The
 * letter-based calls, PlayTextOpen and SetTextOpen, aim instead at a fill derived from font size
 * and rect width. In the Rensou type the text is centred, and a hint overlay fades out as the fill
 * grows, following a shared curve.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuizKokubanLine : MonoBehaviour
{
    public const int ONE_LINE_LETTER_MAX = 15;
    /// <summary>
    /// Two bytes per letter for 15 letters. SetText divides byte counts by this, so a count of 15
    /// bytes gives a fill of 0.5.
    /// </summary>
    public const int ONE_LINE_STRING_BYTE = 30;

    /// <summary>
    /// Seconds per letter of change in CoTextOpen; going from 3 to 10 letters takes 7 × 0.01 = 0.07
    /// s.
    /// </summary>
    public static readonly float ONE_LETTER_OPEN_TIME = 0.010f;

    public static readonly float FILL_AMOUNT_ADD_VALUE_NORMAL = 0.9f;     // 1秒間で90%埋まる値
    public static readonly float FILL_AMOUNT_ADD_VALUE_RENSOU = 0.75f;    // 1秒間で75%埋まる値

    public static readonly float BRANCHED_QUIZ_WAIT_TIME = 0.6f;

    /// <summary>
    /// Static: the first Awake builds it and every row then shares it.
    /// </summary>
    private static AnimationCurve m_curveRensouMask;

    public float openRate => m_openRate;

    public int OpenLetterCount => m_openLetterCount;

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

    [SerializeField]
    private UnityEngine.UI.Text m_text;

    [SerializeField]
    private RectMask2DFillAmount m_mask;

    [SerializeField]
    private GameObject m_objRensouMask;

    [SerializeField]
    private Text m_textRensouMask;

    [SerializeField]
    private CanvasGroup m_alphaRensouMask;

    private float m_openRate = 0.0f;

    private Coroutine m_coLetterOpen;

    /// <summary>
    /// Starts as null, so the first SetText call, even with an empty string, is never skipped as
    /// unchanged.
    /// </summary>
    private string m_originText = null;

    private bool m_isOpenEnd = false;

    public bool isOpenEnd => m_isOpenEnd;

    #region UnityMethod

    void Awake()
    {
        SetQuizType(QmaEnums.QuizType.Ox);
        SetLineIndex(0);
        SetText(string.Empty);
        SetTextOpenRate(0.0f);

        if(m_curveRensouMask == null)
        {
            // Alpha is 1 at fill 0, reaches 0 at fill 0.5 and stays at 0 up to fill 1, so the hint
            // overlay is gone by the halfway point.
            m_curveRensouMask = new AnimationCurve()
            {
                keys = new Keyframe[] { new Keyframe(0.0f, 1.0f, 0.0f, -1.0f), new Keyframe(0.5f, 0.0f, -0.8f, 0.0f), new Keyframe(1.0f, 0.0f) }
            };
        }
    }
    #endregion

    #region PublicMethod

    void OnValidate()
    {
        InitializeLayout();
    }

    public void SetLineIndex(int lineIndex)
    {
        m_textRensouMask.text = "ヒント" + (lineIndex+1).ToString() ;
    }

    public void SetText(string _quizText)
    {
        // An identical string returns early and keeps the current text and ratios.
        if (m_originText == _quizText)
        {
            return;
        }

        m_originText = _quizText;

        int waitPointIdx = m_originText.IndexOf('*');

        // Only the first two pieces are used: the part before the first '*' shows now, and the
        // second piece is appended at the pause.
        string[] splitText = m_originText.Split('*');

        // 分岐ありの文章の場合、最初の一文を表示しておく。
        if (waitPointIdx != -1)
        {
            m_text.text = splitText[0];
        }
        else
        {
            m_text.text = m_originText;
        }

        // fillAmount の最大値を割り出しておく。
        string str = _quizText.Replace("*", string.Empty);
        // The byte count excludes the marker, so '*' never adds to the fill width.
        m_openMaxRatio = (float)StringUtil.GetByteCount(str) / (float)ONE_LINE_STRING_BYTE;

        // 分岐ありの場合は分岐ポイントを、分岐なしの場合は１を代入する。
        if (waitPointIdx != -1)
        {
            m_waitPointRatio = (float)StringUtil.GetByteCount(splitText[0]) / (float)ONE_LINE_STRING_BYTE;

            // fillRate描画を調整
            // 「ポイント移行テキストが２バイトからの開始で、ポイント前テキストが１バイト終わりだった場合」
            // つまり「分岐前が立体1」「分岐後が立方体1」とハイフンのある場合、このままfillrate引き延ばすと
            // ハイフンで文字切れてしまうので、分岐前テキストを引き延ばして調整する。
            bool chk_str = splitText[0].Length > 0 && splitText[1].Length > 0;

            if (chk_str)
            {
                bool chk_byte = (!StringUtil.IsChar2Byte(splitText[1][0])) && (!StringUtil.IsChar2Byte(splitText[0][splitText[0].Length - 1]));
                if (chk_byte)
                {
                    m_waitPointRatio += 0.01f;
                }
            }
        }
        else
        {
            // 1.0 marks a row without a branch, and CoPlayTextOpenNormal tests for it to decide
            // whether to pause.
            m_waitPointRatio = 1.0f;
        }
    }

    /// <summary>
    /// Rect2DMaskコンポーネントの最大長と、テキストサイズとLineFeedSpaceが一致するとき、
    /// そろった長さのときに、最大まで文が表示されるようにテキストのレイアウトを操作する。
    /// </summary>
    void InitializeLayout()
    {
        // Setting the width to fontSize × 15 makes CulcOpenRate return exactly 1.0 at 15 letters.
        // OnValidate calls this in the editor.
        m_text.rectTransform.sizeDelta = new Vector2(m_text.fontSize * ONE_LINE_LETTER_MAX, m_text.rectTransform.sizeDelta.y);
        m_text.alignByGeometry = false;
    }

    /// <summary>
    /// 一文字ずつ表示する
    /// </summary>
    public void PlayTextOpen(int letterCount = 15)
    {
        letterCount = Mathf.Clamp(letterCount, 0, ONE_LINE_LETTER_MAX);
        // Asking for the current count does nothing. Otherwise, any running animation is stopped
        // first so that two animations never drive the mask together.
        if(m_openLetterCount == letterCount)
        {
            return;
        }

        StopTextOpen();
        m_coLetterOpen = StartCoroutine(CoTextOpen(letterCount));
    }

    /// <summary>
    /// 文章を表示
    /// </summary>
    /// <param name="letterCount"></param>
    public void SetTextOpen(int letterCount = 15)
    {
        letterCount = Mathf.Clamp(letterCount, 0, ONE_LINE_LETTER_MAX);
        // The count is set before StopTextOpen, so it reflects the jump even if an animation was
        // midway.
        m_openLetterCount = letterCount;

        StopTextOpen();

        float rate = CulcOpenRate(letterCount);

        SetTextOpenRate(rate);
    }

    public void StopTextOpen()
    {
        if (m_coLetterOpen != null)
        {
            StopCoroutine(m_coLetterOpen);
            m_coLetterOpen = null;
        }
    }

    /// <summary>
    /// 出題形式によって文章の表示のおかしい部分を修正するメソッド
    /// </summary>
    /// <param name="_qType"></param>
    public void SetQuizType(QmaEnums.QuizType _qType)
    {
        m_qType = _qType;

        // 文章を講座の中心に置くかどうかのフラグ
        m_text.alignment = TextAnchor.MiddleLeft;
        m_objRensouMask.SetActive(false);
        switch (_qType)
        {
            case QmaEnums.QuizType.Rensou:
                m_text.alignment = TextAnchor.MiddleCenter;
                m_objRensouMask.SetActive(true);
                break;
        }
    }
    #endregion

    private float m_openMaxRatio = 1.0f;
    /// <summary>
    /// Holds -1 until SetText runs, which replaces it with the branch ratio or 1.0.
    /// </summary>
    private float m_waitPointRatio = -1;

    #region PrivateField

    /// <summary>
    /// -1から始まる開かれている文字数
    /// 
    /// </summary>
    private int m_openLetterCount = -1;

    /// <summary>
    /// 設定されている出題形式
    /// </summary>
    private QmaEnums.QuizType m_qType = QmaEnums.QuizType.Ox;

    #endregion

    /// <summary>
    /// fillRateを指定して文章を表示させる
    /// </summary>
    /// <param name="_openRate"></param>
    private void SetTextOpenRate(float _openRate)
    {
        m_openRate = _openRate;

        // Rensou passes the raw rate to the mask and drives the overlay alpha from it. Other types
        // clamp the rate to 0–1.
        if (m_qType == QmaEnums.QuizType.Rensou)
        {
            // 連想クイズの場合は
            m_mask.fillAmount = m_openRate;
            m_alphaRensouMask.alpha = m_curveRensouMask.Evaluate(m_openRate);
        }
        else
        {
            m_mask.fillAmount = Mathf.Clamp(m_openRate, 0.0f, 1.0f);
        }
    }

    private float CulcOpenRate(int openLetterCount)
    {
        int fontSize = m_text.fontSize;
        // For example, font size 30 with a 450-wide rect gives 30 × 5 / 450 ≈ 0.33 for 5 letters.
        return (float)fontSize * openLetterCount / m_text.rectTransform.rect.width;
    }

    IEnumerator CoTextOpen(int letterCount)
    {
        int preOpenLetterCount = m_openLetterCount;
        // The target count is recorded at once, so a later PlayTextOpen with the same target is
        // skipped even if this animation gets stopped.
        m_openLetterCount = letterCount;

        int openLetterCount = Mathf.Abs(m_openLetterCount - preOpenLetterCount);

        if (openLetterCount == 0)
        {
            m_coLetterOpen = null;
            yield break;
        }

        float timeAll = ONE_LETTER_OPEN_TIME * openLetterCount;

        float curOpenRate = m_openRate;

        float targetOpenRate = CulcOpenRate(m_openLetterCount);

        // The curve runs linearly from the current rate, which may be midway through an earlier
        // animation, to the target over timeAll seconds. The letter difference is absolute, so it
        // works for both opening and closing.
        var curve = AnimationCurve.Linear(0.0f, curOpenRate, timeAll, targetOpenRate);

        yield return Utils.CoWaitTime(timeAll, (float elapsedTime) =>
        {
            SetTextOpenRate(curve.Evaluate(elapsedTime));
        });

        m_coLetterOpen = null;
    }

    public IEnumerator CoPlayTextOpen()
    {
        if (qType != QmaEnums.QuizType.Rensou)
        {
            yield return CoPlayTextOpenNormal();
        }
        else
        {
            yield return CoPlayTextOpenRensou();
        }

        m_isOpenEnd = true;
    }

    IEnumerator CoPlayTextOpenNormal()
    {
        // 空文字のとき、文章の表示がないので、手動で表示する
        if (m_originText.CompareTo(string.Empty) == 0)
        {
            // For empty text m_openMaxRatio is 0, so the mask stays closed and the row simply
            // waits 0.6 s to keep pace with the others.
            SetFillRate(m_openMaxRatio);

            // 表示されたのを目視してもらうために、数秒待つ。（他の行と足並みをそろえるのもあるけど……）
            yield return new WaitForSeconds(BRANCHED_QUIZ_WAIT_TIME);
        }

        // 描画がないか、MaxRatio未満の場合は、ポイントが最小値か最大値であるので、
        // 三点リーダーを表示するしない含めて、この処理は行わない
        float firstRatio = Mathf.Min(m_waitPointRatio, m_openMaxRatio);
        // The fill grows by 0.9 per second from its current value. With no branch and a maximum of
        // 0.6, starting from 0 it takes about 0.67 s. QuizKokuban resets the fill to 0 before its
        // second page so this starts from empty.
        while (m_mask.fillAmount < firstRatio)
        {
            float rate = m_mask.fillAmount + FILL_AMOUNT_ADD_VALUE_NORMAL * Time.deltaTime;

            rate = Mathf.Min(rate, firstRatio);

            SetFillRate(rate);

            yield return null;
        }

        //　分岐問題の場合は、分岐ポイントで一時停止する
        if (m_waitPointRatio != 1.0f)
        {
            // Pauses for 0.6 s at the branch, then appends the second piece, which the mask
            // reveals as it keeps growing.
            yield return new WaitForSeconds(BRANCHED_QUIZ_WAIT_TIME);

            string[] splitStr = m_originText.Split('*');

            m_text.text = m_text.text + splitStr[1];
        }

        while (m_mask.fillAmount < m_openMaxRatio)
        {
            float rate = m_mask.fillAmount + FILL_AMOUNT_ADD_VALUE_NORMAL * Time.deltaTime;

            rate = Mathf.Min(rate, m_openMaxRatio);

            SetFillRate(rate);

            yield return null;
        }
    }

    IEnumerator CoPlayTextOpenRensou()
    {
        // 連送の先行表示
        while (m_mask.fillAmount < 1.0f)
        {
            // At 0.75 per second the fill takes about 1.33 s from empty, and the row then holds
            // for 2 s.
            float rate = m_mask.fillAmount + FILL_AMOUNT_ADD_VALUE_RENSOU * Time.deltaTime;

            rate = Mathf.Min(rate, 1.0f);

            SetFillRate(rate);

            yield return null;
        }
        yield return new WaitForSeconds(2.0f);
    }

    public void SetFillRate(float rate)
    {
        // Unlike SetTextOpenRate, this neither clamps the rate nor updates m_openRate, so openRate
        // keeps the last letter-based value.
        m_mask.fillAmount = rate;
        if (m_qType == QmaEnums.QuizType.Rensou)
        {
            m_alphaRensouMask.alpha = m_curveRensouMask.Evaluate(rate);
        }
    }
}
