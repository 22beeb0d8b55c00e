/*
 * Picks the equipment background sprite from a list, indexed by slot count.
 */
namespace Thumbnail {
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    /// <summary>
    /// 装備背景
    /// 
    /// PRHD-None
    /// 
    /// </summary>
    [System.Serializable]
    public class ElementWeaponBackGround : ElementBackGround {

        [SerializeField]
        [Header( "Assets" )]
        List< Sprite > m_assetSprites = default( List<Sprite> );

        protected override void Reset() {
            base.Reset();
        }

        public void SetSlonNum( int slotNum ) {
            // An index past the end falls back to the first sprite. For example, with 3 sprites,
            // slotNum 5 uses index 0.
            if( m_assetSprites.Count <= slotNum ) {
                slotNum = 0;
            }
            sprite = m_assetSprites[ slotNum ];
        }
    }
}
