/*
 * Holds a price and shows it as plain decimal text in a TextMeshPro label; SetPrice keeps the
 * stored value and the text in step.
 */
using UnityEngine;
using TMPro;

namespace Thumbnail{

	//=====================================================

	/// <summary>
	/// 価格エレメント
	/// </summary>
	public class ElementPrice : ThumbnailElement {

		#region Serialize Fields

		[SerializeField]
		private TextMeshProUGUI m_textPrice;

		#endregion // Serialize Fields

		//-----------------------------------------------------

		private uint	m_price;

		//=====================================================

		public uint price {
			get { return m_price; }
			set {SetPrice(value);}
		}

		//=====================================================

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize () {
			base.Initialize();
			// Setting 0 writes "0", which the next line clears, so a fresh element reads price 0
			// but shows nothing.
			price = 0;
			m_textPrice.text = string.Empty;
		}

		//-----------------------------------------------------

		/// <summary>
		/// リセット
		/// </summary>
		private void Reset () {
			base.Reset();
			// Looks for the label on this same object, not on its children.
			m_textPrice = GetComponent<TextMeshProUGUI>();
		}

		//-----------------------------------------------------

		/// <summary>
		/// 価格の設定
		/// </summary>
		public void SetPrice (uint _price) {
			m_price = _price;
			m_textPrice.text = m_price.ToString();
		}
	}
}
