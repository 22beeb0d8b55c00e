/*
 * Shows a current value against a limit as text; with the default format, current 3 and limit 10
 * render as '3/10'.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// 上限付個数表示 Element
    /// </summary>
    [Serializable]
    public class ElementCountWithUpperLimitText : ThumbnailElement
    {
        /// <summary>
        /// テキスト
        /// </summary>
        [SerializeField, Header("上限付き個数")] private Text m_text;

        private uint m_current;
        private uint m_limit;
        /// <summary>
        /// {0} takes the current value and {1} the limit.
        /// </summary>
        private string m_textFormat = "{0}/{1}";

        /// <summary>
        /// 現在値
        /// </summary>
        public uint current { get { return m_current; } set { SetData(value, m_limit); } }

        /// <summary>
        /// 制限値
        /// </summary>
        public uint limit { get { return m_limit; } set { SetData(m_current, value); } }

        /// <summary>
        /// Takes effect on the next current or limit assignment; the text is not redrawn here.
        /// </summary>
        public string textFormat { set { m_textFormat = value; } }

        private void Reset()
        {
            base.Reset();
            m_text = GetComponentInChildren<Text>(true);
        }

        private void SetData(uint _current, uint _limit)
        {
            m_current = _current;
            m_limit = _limit;
            // Each setter passes the other stored value, so changing one keeps the other.
            m_text.text = string.Format(m_textFormat, m_current, m_limit);
        }
    }
}
