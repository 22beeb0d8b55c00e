/*
 * Shows or hides a single rarity badge on one Image. Initialize hides it through SetNoRarity.
 * Assigning the write-only rarity property turns the image back on and picks one of five sprites.
 * Reset, which runs in the editor, takes the Image from the same GameObject.
 */
namespace Thumbnail {
    using UnityEngine;
    using UnityEngine.UI;
    using GameObjectExtensions;

    [System.Serializable]
    public class ElementRarityIcon : ThumbnailElement {
        // レアリティ
        public QmaEnums.Rarity rarity { set { SetRarity( value ); } }
        [SerializeField]
        [Header("レアリティ(ゲームオブジェクト)")]
        Image m_image = default( Image );
        [SerializeField]
        [Header("レアリティ(アセット)")]
        Sprite m_assetSpriteN = default( Sprite );
        [SerializeField]
        Sprite m_assetSpriteR = default( Sprite );
        [SerializeField]
        Sprite m_assetSpriteSR = default( Sprite );
        [SerializeField]
        Sprite m_assetSpriteSSR = default( Sprite );
        [SerializeField]
        Sprite m_assetSpriteUR = default( Sprite );
        public override void Initialize() {
            base.Initialize();
            SetNoRarity();
        }
        /// <summary>
        /// 表示オブジェクトの初期化
        /// </summary>
        public void SetNoRarity() {
            m_image.enabled = false;
        }
        /// <summary>
        /// レアリティの変更
        /// </summary>
        /// <param name="_rarity"></param>
        private void SetRarity( QmaEnums.Rarity _rarity ) {
            // The image is enabled before the switch. A rarity that matches no case still shows
            // the image, with whatever sprite it already had.
            m_image.enabled = true;
            switch( _rarity ) {
                // ノーマル
                case QmaEnums.Rarity.Normal:
                    m_image.sprite = m_assetSpriteN;
                    break;
                // レア
                case QmaEnums.Rarity.Rare:
                    m_image.sprite = m_assetSpriteR;
                    break;
                // スーパーレア
                case QmaEnums.Rarity.SuperRare:
                    m_image.sprite = m_assetSpriteSR;
                    break;
                // ダブルスーパーレア
                case QmaEnums.Rarity.SuperSuperRare:
                    m_image.sprite = m_assetSpriteSSR;
                    break;
                // ウルトラレア
                case QmaEnums.Rarity.UltimateRare:
                    m_image.sprite = m_assetSpriteUR;
                    break;
            }
        }

        protected override void Reset() {
            base.Reset();

            this.m_image = GetComponent<Image>();
        }
    }
}
