/*
 * Frame image whose sprite can only be written, through the sprite property; Reset links the first
 * Image on this object or its active children.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// 画像枠
    /// </summary>
    [Serializable]
    public class ElementFrame : ThumbnailElement
    {
        /// <summary>
        /// スプライト
        /// </summary>
        [SerializeField, Header("枠")]
        private Image m_image;

        /// <summary>
        /// スプライト設定
        /// </summary>
        public Sprite sprite { set { m_image.sprite = value; } }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            base.Reset();

            m_image = GetComponentInChildren<Image>();
        }
    }
}
