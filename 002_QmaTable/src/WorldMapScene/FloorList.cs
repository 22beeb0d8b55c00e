/*
 * Scrollable list of floor buttons for one dungeon. Room and story entries are created from
 * prefabs under a shared parent with a spacer kept last, and selecting any button scrolls the list
 * to it. Close buttons play a sound set up in Awake and also run the actions added through
 * AddCloseEvent.
 */
using static ObjNullChecker;
using ScrollRectExtensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WorldMapScene {
	public class FloorList : MonoBehaviour {

		private const float FOCUS_TIME = 0.2f;	//フォーカスするのにかける時間

		//Unity参照用
		[SerializeField]
		[Header("GameObjects")]
		private Text m_textDungeonName;

		[SerializeField]
		[NotNull]
		private Transform m_transformButtonParent;

		[SerializeField]
		[NotNull]
		private Button m_buttonClose;

		[SerializeField]
		[NotNull]
		private Button m_buttonCloseArea;

		[SerializeField]
		[NotNull]
		private ScrollRect m_scrollRect;

		[SerializeField]
		[NotNull]
		private Transform m_transformSpacer;

		[SerializeField]
		[NotNull]
		[Header("Assets")]
		private FloorButtonRoom m_prefabNodeStage;

		[SerializeField]
		[NotNull]
		private FloorButtonStory m_prefabNodeStory;

		//------------------------------------

		private void Awake() {
			m_buttonClose.onClick.AddListener(() => {
				SoundPlayer.PlaySe("SD_NO1");
			});
			m_buttonCloseArea.onClick.AddListener(() => {
				SoundPlayer.PlaySe("SD_NO1");
			});
		}

		//------------------------------------
		//公開関数
		public string dungeonName {
			set {
				m_textDungeonName.text = value;
			}
		}

		public void AddCloseEvent(UnityAction action) {
			// Adds without removing earlier actions, so repeated calls stack up and every added
			// action runs on each click.
			m_buttonClose.onClick.AddListener(action);
			m_buttonCloseArea.onClick.AddListener(action);
		}

		/// <summary>
		/// リストを初期化します
		/// </summary>
		public void ClearList() {
			// Collects buttons from the whole child hierarchy; Unity destroys them at the end of
			// the frame, so childCount still counts them until then.
			FloorButtonBase[] nodes = m_transformButtonParent.GetComponentsInChildren<FloorButtonBase>();
			foreach(FloorButtonBase child in nodes) {
				Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// 指定したボタンまでスクロールします
		/// </summary>
		/// <param name="childIdx">フォーカスしたいボタンの親から見たインデックス</param>
		public void FocusList(int childIdx) {
			// childCount includes the spacer, so the spacer's index also passes this check.
			if(childIdx < 0 || m_transformButtonParent.childCount <= childIdx) {
				//意図しない引数
				return;
			}

			//ボタンの位置を取得
			Vector3 wp = m_transformButtonParent.GetChild(childIdx).position;
			// Aims 5 world units above the button's position; the curve below then runs the scroll
			// linearly from 0 to 1 over FOCUS_TIME.
			wp.y += 5f;

			//スクロールカーブを作成
			AnimationCurve curve = AnimationCurve.Linear(0f, 0f, FOCUS_TIME, 1f);

			//指定ボタンにスクロール
			StartCoroutine(m_scrollRect.CoStartScrollByWorldPosition(wp, curve, null));
		}

		/// <summary>
		/// リストにボタンを追加
		/// </summary>
		public FloorButtonRoom AddListRoom() {
			var obj = Instantiate(m_prefabNodeStage.gameObject);
			// Passing false keeps the prefab's local position, rotation and scale under the new
			// parent instead of keeping its world placement.
			obj.transform.SetParent(m_transformButtonParent, false);

			// スペーサーを末尾に移動
			m_transformSpacer.SetAsLastSibling();

			FloorButtonRoom button = obj.GetComponent<FloorButtonRoom>();

			// The sibling index is read when the button is selected, so it stays correct after
			// later buttons are added and the spacer moves.
			button.AddSelectEvent(() => {
				FocusList(button.transform.GetSiblingIndex());
			});

			// Returns the same component already held in button.
			return obj.GetComponent<FloorButtonRoom>();
		}

		public FloorButtonStory AddListStroy() {
			var obj = Instantiate(m_prefabNodeStory.gameObject);
			obj.transform.SetParent(m_transformButtonParent, false);

			// スペーサーを末尾に移動
			m_transformSpacer.SetAsLastSibling();

			FloorButtonStory button = obj.GetComponent<FloorButtonStory>();

			button.AddSelectEvent(() => {
				FocusList(button.transform.GetSiblingIndex());
			});

			return obj.GetComponent<FloorButtonStory>();
		}

		//------------------------------------
	}
}
