/*
 * Pop-up for a chosen floor that shows the floor's name, its story text and the stamina it costs,
 * with a decide button and two close buttons, shown and hidden through animator triggers. Callers
 * replace the button actions through AddDecideEvent and AddCloseEvent, and the window also hands
 * out its challenge confirmation panel.
 */
using static ObjNullChecker;
using QuestSelect;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WorldMapScene {
	public class FloorInfoWindow : MonoBehaviour {

		//Unity参照用
		[SerializeField]
		[NotNull]
		[Header("GameObjects")]
		private GameObject m_objActiveRoot;

		[SerializeField]
		[NotNull]
		private Button m_buttonDecide;

		[SerializeField]
		[NotNull]
		private Text m_textConsumeHeartNum;

		[SerializeField]
		[NotNull]
		private Button m_buttonClose;

		[SerializeField]
		[NotNull]
		private Button m_buttonCloseAnyArea;

		[SerializeField]
		[NotNull]
		private Text m_textFloorName;

		[SerializeField]
		[NotNull]
		private Text m_textStory;

		[SerializeField]
		[NotNull]
		private QuestComfirm m_challangeWindow;

		[SerializeField]
		[NotNull]
		private Animator m_animator;

		//------------------------------------

		private void Start() {
			//閉じるボタンが複数あるので、まとめて処理してくれる関数を呼んでおく
			AddCloseEventDefault();
		}

		//------------------------------------
		//公開関数
		public void PlayIn() {
			// Activates the object before setting the trigger so that the in animation starts on a
			// visible window; PlayOut only sets the trigger and leaves the object active.
			gameObject.SetActive(true);
			m_animator.SetTrigger("in");
		}

		public void PlayOut() {
			m_animator.SetTrigger("out");
		}

		public void SetFloorName(string name) {
			m_textFloorName.text = name;
		}

		public void SetStoryText(string text) {
			m_textStory.text = StringUtil.QMCRichTextParse(text);
		}

		public void SetConsumeStamina(int num) {
			// A num of 3, for example, is shown as "-3".
			m_textConsumeHeartNum.text = string.Format("-{0}", num);
		}

		public void AddDecideEvent(UnityAction action) {
			// Drops any earlier listeners; on each click the action runs before the sound.
			m_buttonDecide.onClick.RemoveAllListeners();
			m_buttonDecide.onClick.AddListener(action);
			m_buttonDecide.onClick.AddListener(() => {
				SoundPlayer.PlaySe("SD_YES1");
			});
		}

		public void AddCloseEvent(UnityAction action) {
			// Removing all listeners also drops the sounds added in Start, so AddCloseEventDefault
			// adds them back after the action; if this runs before Start, Start adds a second pair
			// of sound listeners.
			m_buttonClose.onClick.RemoveAllListeners();
			m_buttonClose.onClick.AddListener(action);
			m_buttonCloseAnyArea.onClick.RemoveAllListeners();
			m_buttonCloseAnyArea.onClick.AddListener(action);

			AddCloseEventDefault();
		}

		private void AddCloseEventDefault() {
			m_buttonClose.onClick.AddListener(() => {
				SoundPlayer.PlaySe("SD_NO1");
			});
			m_buttonCloseAnyArea.onClick.AddListener(() => {
				SoundPlayer.PlaySe("SD_NO1");
			});
		}

		public QuestComfirm GetChallangeWindow() {
			return m_challangeWindow;
		}

		//------------------------------------
	}
}
