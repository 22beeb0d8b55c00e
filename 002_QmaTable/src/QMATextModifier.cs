/*
 * Rewrites a UI Text's content through StringUtil.QMCRichTextParse, once at Start and again each
 * time the Text reports dirty vertices.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Textに付けるコンポーネント。
/// テキスト内のタグを解析し、テキストの変更までを行うコンポーネント。
/// </summary>
[RequireComponent(typeof(Text))]
public class QMATextModifier : UnityEngine.EventSystems.UIBehaviour
{
    private Text m_text;
    public Text text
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

    /// <summary>
    /// The first rewrite runs before the callback is registered, so the initial content is
    /// converted even if nothing later dirties the vertices.
    /// </summary>
    public void Start()
    {
        base.Start();

        // 初回更新
        UpdateText(text.text);

        // 頂点更新時の更新
        text.RegisterDirtyVerticesCallback(() =>
        {
            UpdateText(text.text);
        });
    }

    private void UpdateText(string str)
    {
        // タグの要素類を解析して置き換える
        text.text = StringUtil.QMCRichTextParse(str);
    }
}
