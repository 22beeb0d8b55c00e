/*
 * Shows a customization level as '+N' text, blank at 0, and Initialize resets it to 0.
 */
using System;
using TMPro;
using UnityEngine;

namespace Thumbnail
{
    /// <summary>
    /// カスタム度要素
    /// </summary>
    [Serializable]
    public class ElementCustomLevel : ThumbnailElement
    {
        /// <summary>
        /// テキスト(強化値)
        /// </summary>
        [SerializeField, Header("強化値(ゲームオブジェクト)")]
        private TextMeshProUGUI m_textLevel;

        /// <summary>
        /// カスタム度
        /// </summary>
        private uint m_level = 0;

        /// <summary>
        /// カスタム度設定/取得
        /// </summary>
        public uint level
        {
            get { return m_level; }
            // Every assignment rewrites the text.
            set { SetLevel(value); }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            SetLevel(0);
        }

        /// <summary>
        /// 強化値表示を設定
        /// </summary>
        /// <param name="_level">強化値</param>
        private void SetLevel(uint _level)
        {
            m_level = _level;

            // 設定変更用途時は表示しない
            if (0 < m_level)
            {
                // Example: level 5 shows '+5'.
                m_textLevel.text = string.Format("+{0}", m_level);
            }
            else
            {
                m_textLevel.text = string.Empty;
            }
        }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            base.Reset();

            // Takes the first TextMeshProUGUI on this object or its active children.
            m_textLevel = GetComponentInChildren<TextMeshProUGUI>();
        }
    }
}
