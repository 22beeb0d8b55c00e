using System;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Text.RegularExpressions;


/// <summary>
/// 描画テキスト改行「上手い感じ」処理
/// </summary>
[RequireComponent(typeof(Text)), ExecuteInEditMode]
public class QMATextHyphenation : UnityEngine.EventSystems.UIBehaviour
{
    /// <summary>
    /// Source text. The Text component's text is rebuilt from this value and overwritten each time.
    /// </summary>
    [TextArea(3, 10), SerializeField]
    private string m_inputText;
    private RectTransform m_rectTransform;
    private Text m_text;
    //表示1行の最大文字数
    [SerializeField] private int m_lineLetterCount = 19;

    private RectTransform rectTransform
    {
        get
        {
            if (m_rectTransform == null)
            {
                m_rectTransform = GetComponent<RectTransform>();
            }
            return m_rectTransform;
        }
    }
    private Text text
    {
        get
        {
            if (m_text == null)
            {
                m_text = GetComponent<Text>();
            }
            return m_text;
        }
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // Reformats only when the rect's size changes. Editing m_inputText alone does not refresh
        // the text.
        UpdateText(m_inputText);
    }

    private void UpdateText(string str)
    {
        // Unity's own wrapping is turned off, so line breaks come only from this formatter.
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        text.text = GetFormatedText(str, m_lineLetterCount);
    }

    public static string GetFormatedText(string msg, int lineLetterMax)
    {
        if (string.IsNullOrEmpty(msg)) { return string.Empty; }

        var formattedMsg = new StringBuilder();

        // 禁則処理(HTMLタグの中は除外しないといけない)のため予め取得しておく
        var htmlMatchs = Regex.Matches(msg, "<.*?>");

        char nullChar = '\0';
        int lineLetterNum = 0;

        for (int i = 0; i < msg.Length; i++)
        {
            char nowChar = msg[i];
            char nextChar = (i < msg.Length - 1) ? msg[i + 1] : nullChar;

            // この文字がHTMLタグに含まれるか
            bool isInclude = false;
            foreach (Match match in htmlMatchs)
            {
                int startIndex = match.Groups[0].Index;
                int endIndex = startIndex + match.Groups[0].Length;
                if (startIndex <= i && i < endIndex)
                {
                    isInclude = true;
                    break;
                }
            }

            // 判定処理

            // 「改行文字だった」 または 「HTMLタグに含まれる」 場合は 文字追加のみ
            if (isInclude)
            {
                formattedMsg.Append(nowChar);
            }
            else if (nowChar == '\n')
            {
                lineLetterNum = 0;
                formattedMsg.Append(nowChar);
            }

            // 「現在追加で1文字描画すると、改行されるであろう」 場合
            else if (lineLetterMax <= lineLetterNum + 1)
            {
                // 次の文字が行頭に置けない文字なら、次の文字もこの行に入れる
                if (nullChar != nextChar && CHECK_HYP_FRONT(nextChar))
                {
                    formattedMsg.Append(nowChar);
                    formattedMsg.Append(nextChar);
                    // Skips the character that was just appended.
                    i++;
                }
                else
                {
                    formattedMsg.Append(nowChar);
                }
                if (i < msg.Length - 1 && msg[i + 1] != '\n') formattedMsg.Append('\n');
                lineLetterNum = 0;
            }
            else
            {
                // 色々判定した上で 「ただ単に文字の描画を1プラスする」 場合
                formattedMsg.Append(nowChar);

                // 「特定文字(例:改行)」以外のなら1文字分カウント
                if (!CHECK_NON_COUNT_LETTER(nowChar))
                {
                    lineLetterNum++;
                }
            }
        }

        return formattedMsg.ToString();
    }

    /// <summary>
    /// 【文字数カウントしない文字】
    /// 改行文字など
    /// </summary>
    private static readonly char[] NON_COUNT_LETTER = (string.Empty + '\n' + Environment.NewLine).ToCharArray();
    private static bool CHECK_NON_COUNT_LETTER(char str)
    {
        // NewLine may add '\r'. Duplicate entries in the array are harmless here.
        return Array.Exists(NON_COUNT_LETTER, item => item == str);
    }

    /// <summary>
    /// 【行頭に入れてはいけない文字】
    /// 終了括弧など
    /// </summary>
    private static readonly char[] HYP_FRONT =
        (",)]｝、。）〕〉》」』】〙〗〟’”｠»ァィゥェォッャュョヮヵヶっぁぃぅぇぉっゃゅょゎ‐゠–〜ー?!！？‼⁇⁈⁉・:;。.").ToCharArray();
    private static bool CHECK_HYP_FRONT(char str)
    {
        return Array.Exists(HYP_FRONT, item => item == str);
    }

    /// <summary>
    /// 【行末に入れてはいけない文字】
    /// 開始括弧など
    /// </summary>
    private static readonly char[] HYP_BACK =
        ("(（[｛〔〈《「『【〘〖〝‘“｟«").ToCharArray();
    private static bool CHECK_HYP_BACK(char str)
    {
        return Array.Exists(HYP_BACK, item => item == str);
    }

    /// <summary>
    /// 【欧米文字】
    /// </summary>
    private static readonly char[] HYP_LATIN =
        ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789<>=/().,".ToCharArray());
    private static bool IsLatin(char s)
    {
        return Array.Exists(HYP_LATIN, item => item == s);
    }
}
