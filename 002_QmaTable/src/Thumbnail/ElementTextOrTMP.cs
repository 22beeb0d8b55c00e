/*
 * Writes text to a legacy Text, a TextMeshProUGUI, or both, whichever is present. Reset fills the
 * two references from the children.
 */
namespace Thumbnail
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    [System.Serializable]
    public class ElementTextOrTMP : ThumbnailElement {

        [SerializeField]
        [HideInInspector]
        private Text m_text = null;
        [SerializeField]
        [HideInInspector]
        private TextMeshProUGUI m_textTMP = null;

        public string text
        {
            get { return GetText(); }
            set { SetText( value ); }
        }


        public override void Initialize()
        {
            base.Initialize();
            this.text = string.Empty;
        }

        protected override void Reset()
        {
            base.Reset();
            // Passing true includes inactive children, so labels that start hidden are still
            // found.
            m_text     = GetComponentInChildren< Text >( true );
            m_textTMP  = GetComponentInChildren< TextMeshProUGUI >( true );
        }

        /// <summary>
        /// テキストを設定
        /// </summary>
        /// <param name="_text"></param>
        public void SetText( string _text ) {
            // Both targets are written, so they stay in step when both exist.
            if( m_text != null ) {
                m_text.text = _text;
            }
            if( m_textTMP != null ) {
                m_textTMP.text = _text;
            }
        }

        /// <summary>
        /// テキストを取得
        /// </summary>
        /// <returns></returns>
        public string GetText() {
            // When both exist, the legacy Text wins for reading. With neither present, an empty
            // string is returned.
            if( m_text != null ) {
                return m_text.text;
            }
            if( m_textTMP != null ) {
                return m_textTMP.text;
            }
            return string.Empty;
        }
    }
}
