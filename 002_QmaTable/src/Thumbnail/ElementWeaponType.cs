/*
 * Records a weapon type for the thumbnail. Reset takes m_image from the first Image in the
 * children.
 */
namespace Thumbnail
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 装備タイプ
    /// 
    /// PRHD-None
    /// 
    /// </summary>
    [System.Serializable]
    public class ElementWeaponType : ThumbnailElement
    {
        public QmaEnums.WeaponType weaponType { get { return m_weaponType; } set { SetWeaponType( value ); } }

        [SerializeField]
        private Image m_image = default(Image);

        private QmaEnums.WeaponType m_weaponType = default(QmaEnums.WeaponType);

        protected override void Reset()
        {
            base.Reset();
            this.m_image = base.GetComponentInChildren< Image >();
        }

        void SetWeaponType( QmaEnums.WeaponType _weaponType ) {
            // Only the value is stored. The image is not changed here.
            this.m_weaponType = _weaponType;
        }
    }
}
