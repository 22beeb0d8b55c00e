/*
 * Shows a story episode entry in the floor list, with its episode number, title, an event icon and
 * a clear mark, and plays a confirm sound when it is selected.
 */
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.UI;

namespace WorldMapScene {
	public class FloorButtonStory : FloorButtonBase {

		//Unity参照用
		[SerializeField]
		[NotNull]
		[Header("GameObjects")]
		private Text m_textEpisodeNo;

		[SerializeField]
		[NotNull]
		private Text m_textTitle;

		[SerializeField]
		[NotNull]
		private GameObject m_objStoryEventIcon;

		[SerializeField]
		[NotNull]
		private GameObject m_objClearMark;

		//------------------------------------

		private void Start() {
			base.Start();

			AddSelectEvent(delegate {
				SoundPlayer.PlaySe("SD_YES1");
			});
		}

		//------------------------------------
		//公開関数
		public uint episodeNo {
			// Write-only; the value 3, for example, is shown as "第 3 話".
			set {
				m_textEpisodeNo.text = string.Format("第 {0} 話", UtilsMath.Clamp(value, uint.MinValue, uint.MaxValue));
			}
		}

		public string title {
			set {
				m_textTitle.text = value;
			}
		}

		/// <summary>
		/// The icon's active state is the only storage, so the getter returns the last value set,
		/// or the prefab's starting state if none was set.
		/// </summary>
		public bool isStoryEvent {
			get {
				return m_objStoryEventIcon.activeSelf;
			}
			set {
				m_objStoryEventIcon.SetActive(value);
			}
		}

		public bool isCleared {
			get {
				return m_objClearMark.activeSelf;
			}
			set {
				m_objClearMark.SetActive(value);
			}
		}

		//------------------------------------
	}
}
