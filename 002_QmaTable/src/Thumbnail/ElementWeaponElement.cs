/*
 * Keeps a reference to an Image, which Reset takes from the first Image in the children. No other
 * behavior is defined here.
 */
namespace Thumbnail
{
    using UnityEngine;
    using UnityEngine.UI;
    /// <summary>
    /// 装備属性
    /// 
    /// PRHD-None
    /// 
    /// </summary>
    [System.Serializable]
    public class ElementWeaponElement : ThumbnailElement
    {
        [SerializeField]
        private Image m_image = default(Image);

        protected override void Reset()
        {
            base.Reset();
            this.m_image = base.GetComponentInChildren< Image >();
        }
    }
}
