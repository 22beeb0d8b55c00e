/*
 * Drives a thumbnail's selection overlay, its rank number and two explanation texts. The selected
 * and selectType setters both end in SetSelect. Because SetSelectType re-applies the stored
 * selected flag, the two can be set in either order. Initialize resets the number to 0, the flag
 * to false and the type to NotSelect. Awake hides the children first, so nothing shows before a
 * state is set.
 */
namespace Thumbnail {
    using System.Diagnostics;
    using UnityEngine;
    using TMPro;
	using GameObjectExtensions;

    public class ElementSelect : ThumbnailElement {
        // 選択
        public int number { get { return m_number; } set { SetNumber( value ); } }
        public bool selected { get { return m_bSelected; } set { SetSelect( value ); } }
        public SelectType selectType { get { return m_selectType; } set { SetSelectType( value ); } }
        [SerializeField]
        [Header( "ゲームオブジェクト" )]
        GameObject m_objSelect = default( GameObject );
        [SerializeField]
        GameObject m_objLost = default( GameObject );
        [SerializeField]
        [Header( "ReAttach" )]
        TextMeshProUGUI[] m_textNumber = default( TextMeshProUGUI[] );
        /// <summary>
        /// These two are looked up by child name on first use and then cached.
        /// </summary>
        TextMeshProUGUI m_textExplainNormal = default( TextMeshProUGUI );
        TextMeshProUGUI m_textExplainLost = default( TextMeshProUGUI );
        bool m_bSelected = default( bool );
        int m_number = default( int );
        SelectType m_selectType = default( SelectType );
        public enum SelectType {
            NotSelect,
            Normal,
            Lost,
        }
        public override void Initialize() {
            base.Initialize();
            SetNumber( 0 );
            SetSelect( false );
            SetSelectType( SelectType.NotSelect );
        }
        protected override void Awake() {
            base.Awake();
            SetActiveChildren( false );
        }
        protected override void Reset() {
            base.Reset();
        }
        [ContextMenu( "ReAttach" )]
        [Conditional( "UNITY_EDITOR" )]
        void ReAttach() {
            m_textNumber = gameObject.FindChildrenWithComponent<TextMeshProUGUI>( "Text Number" );
        }
        /// <summary>
        /// 表示するオブジェクトの変更
        /// </summary>
        /// <param name="_selected"></param>
        void SetSelect( bool _selected ) {
            m_bSelected = _selected;
            if( m_bSelected == false ) {
                SetActiveChildren( false );
            }
            else {
                // Every child is hidden first, so that only the overlay picked below stays
                // visible.
                SetActiveChildren( false );
                switch( m_selectType ) {
                    // NotSelect shows the same overlay as Normal. Only Lost swaps to the lost
                    // object.
                    case SelectType.NotSelect:
                        m_objSelect.SetActive( true );
                        m_objLost.SetActive( false );
                        break;
                    case SelectType.Normal:
                        m_objSelect.SetActive( true );
                        m_objLost.SetActive( false );
                        break;
                    case SelectType.Lost:
                        m_objSelect.SetActive( false );
                        m_objLost.SetActive( true );
                        break;
                }
            }
        }
        /// <summary>
        /// 実体の変更
        /// </summary>
        /// <param name="_selectType"></param>
        void SetSelectType( SelectType _selectType ) {
            m_selectType = _selectType;

            // Re-running SetSelect applies the new type at once if the thumbnail is already
            // selected.
            SetSelect( m_bSelected );
        }
        /// <summary>
        /// 順位の変更
        /// </summary>
        /// <param name="_num"></param>
        void SetNumber( int _num ) {
            m_number = _num;

            for( int i = 0; i < m_textNumber.Length; i++) {
                // The number text is shown only for positive values, but its text is always
                // written. For example, 0 leaves a hidden "0", and 3 shows "3".
                if( 0 < m_number) {
                    m_textNumber[i].enabled = true;
                }
                else {
                    m_textNumber[i].enabled = false;
                }
                m_textNumber[i].text = m_number.ToString();
            }
        }
        /// <summary>
        /// 説明文の追加
        /// </summary>
        /// <param name="_text"></param>
        public void SetExplainNormal( string _text ) {
            if( m_textExplainNormal == null ) {
                // The label is searched for under the select overlay. If it is not found, the text
                // is dropped, and the next call searches again.
                m_textExplainNormal = m_objSelect.FindChildWithComponent<TextMeshProUGUI>( "Text_go" );
                if( m_textExplainNormal == null ) {
                    return;
                }
            }
            m_textExplainNormal.text = _text;
        }
        /// <summary>
        /// 説明文の追加
        /// </summary>
        /// <param name="_text"></param>
        public void SetExplainLost( string _text ) {
            if( m_textExplainLost == null ) {
                // This is the same lazy lookup as above, but under the lost overlay and with its
                // own child name.
                m_textExplainLost = m_objLost.FindChildWithComponent<TextMeshProUGUI>( "Text_mae" );
                if( m_textExplainLost == null ) {
                    return;
                }
            }
            m_textExplainLost.text = _text;
        }
    }
}
