/*
 * Shows a row of skill icons, one slot each, under a parent transform. Initialize hides the
 * template slot and then clears the row. AddSkill appends a clone of the template and shows it
 * only when an icon can be found. slotNum counts every child, including clones left hidden.
 */
namespace Thumbnail {
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// かけらセット可能個数
    /// 
    /// PRHD-None
    /// 
    /// </summary>
    public class ElementSetFragments : ThumbnailElement {
        // 装備スロット数
        public uint slotNum { get { return ( uint ) m_slotParent.transform.childCount; } }

        [SerializeField]
        private Transform m_slotParent = default(Transform);
        [SerializeField]
        private GameObject m_srcObjSlot = default(GameObject);

        [SerializeField]
        [Header( "Assets" )]
        private Sprite m_assetSpriteSlotEmpty = default( Sprite );
        [SerializeField]
        private Sprite m_assetSpriteSlotFill = default( Sprite );


        public override void Initialize() {
            base.Initialize();

            this.m_srcObjSlot.SetActive( false );

            Clear();
        }

        // スロットのクリア
        public void Clear() {
            foreach( Transform child in this.m_slotParent ) {
                // Unity's Destroy takes effect at the end of the frame, so slotNum still counts
                // these children right after Clear.
                GameObject.Destroy( child.gameObject );
            }
        }

        // スロットへのアイコン追加
        public void AddSkill(uint _skillId) {
            GameObject objSlot = GameObject.Instantiate( this.m_srcObjSlot );
            // The clone stays inactive unless an Image child and a sprite for the id are both
            // found. Even so, it still adds to slotNum.
            objSlot.SetActive( false );
            objSlot.transform.SetParent( this.m_slotParent, false );

            var iconImg = objSlot.GetComponentInChildren<Image>();
            if( iconImg != null ) {
                var sprite = IconUtility.skillSlot.GetSpriteFromId( IconUtility.IconSize.Small, _skillId );
                if( sprite != null ) {
                    iconImg.sprite = sprite;

                    objSlot.SetActive( true );
                }
            }
        }

        protected override void Reset() {
            base.Reset();
        }
    }
}
