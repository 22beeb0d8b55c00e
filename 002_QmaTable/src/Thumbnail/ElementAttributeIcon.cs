/*
 * Shows an attribute (emblem) icon. Assigning attribute stores the value and swaps the image
 * sprite for that emblem, and Initialize resets it to Emblem.None.
 */
using static ObjNullChecker;
using Qma;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// 属性アイコン
    /// </summary>
    [Serializable]
    public class ElementAttributeIcon : ThumbnailElement
    {
        /// <summary>
        /// 属性画像
        /// </summary>
        [SerializeField, NotNull]
        private Image m_image = null;

        /// <summary>
        /// 属性
        /// </summary>
        private QmaEnums.Emblem m_attribute;

        /// <summary>
        /// 属性設定/取得
        /// </summary>
        public QmaEnums.Emblem attribute
        {
            get { return m_attribute; }
            // Every assignment refreshes the sprite, even when the value is unchanged.
            set { SetAttribute(value); }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            SetAttribute(QmaEnums.Emblem.None);
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        private void Start()
        {
            // Only forwards to the base handler.
            base.Start();
        }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// 属性設定
        /// </summary>
        /// <param name="_attribute">属性</param>
        private void SetAttribute(QmaEnums.Emblem _attribute)
        {
            m_attribute = _attribute;
            // The sprite comes from IconUtility's attackType icon set, keyed by the emblem.
            m_image.sprite = IconUtility.attackType.GetSprite(m_attribute);
        }
    }
}
