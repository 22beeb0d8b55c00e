/*
 * Displays a count as text in one of two formats and leaves it blank for 0 or 1. The count and
 * format setters both re-render, and Initialize clears the count but not the format.
 */
using static ObjNullChecker;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// カウント要素
    /// </summary>
    [Serializable]
    public class ElementCountText : ElementTextOrTMP
    {
        /// <summary>
        /// カウントの書式
        /// </summary>
        public enum Format
        {
            /// <summary>
            /// Item renders as '×N'.
            /// </summary>
            Item,       //× アイテム毎の個数
            SpellBookPage, //所持数: 合計ページ数 
        }
        /// <summary>
        /// カウント
        /// </summary>
        private uint m_count;

        /// <summary>
        /// 書式
        /// </summary>
        private Format m_format;

        /// <summary>
        /// カウント設定/取得
        /// </summary>
        public uint count
        {
            get { return m_count; }
            set { SetCount(value); }
        }

        /// <summary>
        /// 書式設定/取得
        /// </summary>
        public Format format
        {
            get { return m_format; }
            set { SetFormat(value); }
        }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            base.Reset();
        }

        #region // Initialize/Reset
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            SetCount(0);
        }
        #endregion // Initialize/Reset

        /// <summary>
        /// カウント設定
        /// </summary>
        /// <param name="_count">カウント</param>
        private void SetCount(uint _count)
        {
            m_count = _count;

            // Counts of 0 and 1 show nothing. Example: 3 with Item gives '×3', and with
            // SpellBookPage '所持数: 3'.
            if (1 < m_count)
            {
                switch (m_format)
                {
                    case Format.Item:
                        text = string.Format("×{0}", m_count);
                        break;
                    case Format.SpellBookPage:
                        text = string.Format("所持数: {0}", m_count);
                        break;
                }
            }
            else
            {
                text = string.Empty;
            }
        }

        /// <summary>
        /// 書式設定
        /// </summary>
        /// <param name="_format">カウント</param>
        private void SetFormat(Format _format)
        {
            m_format = _format;

            // Re-renders the stored count so a format change shows at once.
            SetCount(count);
        }
    }
}
