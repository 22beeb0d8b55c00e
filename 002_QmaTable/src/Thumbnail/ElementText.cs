/*
 * Wraps one TextMeshProUGUI. The write-only Text property sets it directly, and Initialize empties
 * it.
 */
namespace Thumbnail {
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class ElementText : ThumbnailElement {
        public string Text { set { this.m_text.text = value; } }

        [SerializeField]
        TextMeshProUGUI m_text = default( TextMeshProUGUI );

        public override void Initialize() {
            base.Initialize();

            this.m_text.text = string.Empty;
        }
    }
}
