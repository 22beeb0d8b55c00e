/*
 * Shows a "new" badge by instantiating m_assetNewPrefab under this object on demand and destroying
 * it when cleared; isNew is true exactly while that instance exists.
 */
using UnityEngine;

namespace Thumbnail {

	//=====================================================

	public class ElementNew : ThumbnailElement {

		#region Serialize Fields

		[SerializeField]
		[Header("アセット")]
		private GameObject m_assetNewPrefab;

		#endregion // Serialize Fields

		//-----------------------------------------------------

		private GameObject m_objNew;

		//=====================================================

		public bool isNew {
			get { return m_objNew != null; }
			set { SetIsNew(value); }
		}

		//=====================================================

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize () {
			base.Initialize();
			SetIsNew(false);
		}

		//-----------------------------------------------------

		/// <summary>
		/// リセット
		/// </summary>
		private void Reset () {
			base.Reset();
		}

		//-----------------------------------------------------

		/// <summary>
		/// Newのフラグを設定
		/// </summary>
		private void SetIsNew (bool _isNew) {
			if (_isNew) {
				// Setting true twice keeps a single instance; with no prefab assigned nothing is
				// created and isNew stays false.
				if (m_objNew == null && m_assetNewPrefab != null) {
					m_objNew = Instantiate(m_assetNewPrefab);
					// worldPositionStays false keeps the prefab's local layout under this element.
					m_objNew.transform.SetParent(transform, false);
					m_objNew.SetActive(true);
				}
			} else {
				if (m_objNew != null) {
					Destroy(m_objNew);
					m_objNew = null;
				}
			}
		}
	}
}
