/*
 * Marks a thumbnail as a present by toggling m_objIcon active; isPresent reads the icon's own
 * active flag, and Initialize starts with it hidden.
 */
using UnityEngine;

namespace Thumbnail {
	public class ElementPresent : ThumbnailElement {

		#region Serialize Fields

		[SerializeField]
		private GameObject m_objIcon;

		#endregion // Serialize Fields

		//=====================================================

		public bool isPresent {
			// activeSelf ignores parents, so it can read true while the thumbnail itself is
			// inactive.
			get { return m_objIcon.activeSelf; }
			set { SetIsPresent(value); }
		}

		//=====================================================

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize () {
			base.Initialize();
			SetIsPresent(false);
		}

		//-----------------------------------------------------

		/// <summary>
		/// プロパティのReset
		/// </summary>
		private void Reset () {
			base.Reset();
		}
		//-----------------------------------------------------

		/// <summary>
		/// アイテムがプレゼントかどうかの設定
		/// </summary>
		private void SetIsPresent (bool _isPresent) {
			m_objIcon.SetActive(_isPresent);
		}
	}
}
