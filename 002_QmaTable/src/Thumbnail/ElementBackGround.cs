/*
 * Switches a thumbnail background between a default sprite and an empty sprite. The default is the
 * image's sprite captured at the first Initialize, and the empty one is an assigned asset.
 * SetDefault and SetEmpty both write through the sprite property, which ignores writes when no
 * image is linked.
 */
using static ObjNullChecker;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// Background要素
    /// </summary>
    [Serializable]
    public class ElementBackGround : ThumbnailElement
    {
        /// <summary>
        /// 設定対象の画像
        /// </summary>
        [SerializeField]
        private Image m_image = null;

        #region // アセット

        /// <summary>
        /// 初期状態の画像
        /// </summary>
        [SerializeField, Header("Assets")]
        private Sprite m_assetSpriteEmpty;

        /// <summary>
        /// デフォルトの画像: 初期化時にm_imageから取得して格納する
        /// </summary>
        private Sprite m_assetSpriteDefault;

        #endregion // アセット

        public Sprite sprite
        {
            // Returns null when no image is linked.
            get { return m_image == null ? null : m_image.sprite; }
            set
            {
                if (m_image == null)
                {
                    return;
                }
                m_image.sprite = value;
            }
        }

        #region // Initialize/Reset

        /// <summary>
        /// MonoBehaviourの初期化(Initialize)前処理
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Captured only once, so a later Initialize after SetEmpty does not store the empty
            // sprite as the default.
            if (m_assetSpriteDefault == null)
            {
                m_assetSpriteDefault = m_image.sprite;
            }
        }

        /// <summary>
        /// Reset
        /// </summary>
        protected override void Reset()
        {
            base.Reset();

            // Takes the first Image on this object or its active children.
            m_image = GetComponentInChildren<Image>();
        }
        #endregion // Initialize/Reset

        #region // 設定変更関連
        /// <summary>
        /// 画像をデフォルトに戻す
        /// </summary>
        public void SetDefault()
        {
            // Before the first Initialize the default is still null, so this clears the image's
            // sprite.
            sprite = m_assetSpriteDefault;
        }

        /// <summary>
        /// 画像を空の状態にする
        /// </summary>
        public void SetEmpty()
        {
            sprite = m_assetSpriteEmpty;
        }

        #endregion // 設定変更関連
    }
}
