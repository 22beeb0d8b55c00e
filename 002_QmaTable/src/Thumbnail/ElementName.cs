/*
 * Name label for a thumbnail; thumbnailName reads and writes the text held by the ElementTextOrTMP
 * base, and the lifecycle methods only forward to the base.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Thumbnail {
	//=====================================================

	/// <summary>
	/// テキストエレメント OR MeshProテキスト しかありえない コンポーねきで拡張したいときはオブジェクトとして派生させてください
	/// </summary>
	[System.Serializable]
	public class ElementName : ElementTextOrTMP {

		//=====================================================

		public string thumbnailName {
			get {return text;}
			set {
				text = value;
			}
		}

		//=====================================================

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize () {
			base.Initialize();
		}

		//-----------------------------------------------------

		/// <summary>
		/// プロパティのReset
		/// </summary>
		protected override void Reset () {
			base.Reset();
		}

		/// <summary>
		/// 基底クラスのAwakeを呼び出す
		/// </summary>
		private void Awake () {
			// Unity calls Awake on this class, so it forwards to the base explicitly to run the
			// base setup.
			base.Awake();
		}

		//-----------------------------------------------------
	}
}
