/*
 * Shows or hides a lock icon on a thumbnail; Lock toggles m_lockImage and puts m_lockedSprite on
 * it when locking, and Initialize starts each element unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail {

	//=====================================================

	/// <summary>
	/// ロック表示エレメント
	/// </summary>
	[System.Serializable]
	public class ElementLock : ThumbnailElement {

		#region Serialize Fields

		[SerializeField]
		[Header("ゲームオブジェクト")]
		private Image m_lockImage;

		[SerializeField]
		[Header("アセット")]
		private Sprite m_lockedSprite;

        [SerializeField]
		private Sprite m_unlockedSprite;
		#endregion // Serialize Fields

		//=====================================================

		public bool Lock {
			// Reads as unlocked when no Image is wired.
			get { return m_lockImage != null ? m_lockImage.enabled : false; }
			set {
                // Without an Image the setter does nothing.
                if (m_lockImage == null)
                {
                    return;
                }
                
                if (value)
                {
                    m_lockImage.enabled = true;
                    m_lockImage.sprite = m_lockedSprite;
                }
                else
                {
                    // Unlocking only hides the Image and leaves its sprite as it was.
                    m_lockImage.enabled = false;
                }
			}
		}

		//=====================================================

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize () {
			base.Initialize();
			Lock = false;
		}

		//-----------------------------------------------------

		/// <summary>
		/// プロパティのReset
		/// </summary>
		private void Reset () {
			base.Reset();
			// Editor Reset wires the first child Image as the lock icon.
			m_lockImage = GetComponentInChildren<Image>();
		}

	}
}
