/*
 * A world map dungeon icon that links a button, a name label, an icon image and a completion badge
 * to a dungeon id. A click plays a select sound, if enabled, and then calls any listeners, which
 * receive the dungeon id. UpdateBadge shows or clears the badge from the dungeon cache's
 * completion list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace WorldMapScene
{
    /// <summary>
    /// ダンジョン一個一個のアイコン
    /// </summary>
    public class DungeonIconBase : MonoBehaviour
    {
        /// <summary>
        /// The button's own click event, so listeners added here run alongside OnClick.
        /// </summary>
        public UnityEvent onSelect { get { return m_buttonSelect.onClick; } }

        /// <summary>
        /// ダンジョン名
        /// </summary>
        public string dungeonName
        {
            set
            {
                m_textDungeonName.text = value;
            }
        }

        /// <summary>
        /// アイコン画像
        /// </summary>
        public Sprite dungeonIcon
        {
            set
            {
                m_imageDungeonIcon.sprite = value;
            }
        }

        /// <summary>
        /// アイコン画像
        /// </summary>
        public string dungeonIconName
        {
            get
            {
                // Reads the name of the sprite currently shown on the image.
                return m_imageDungeonIcon.sprite.name;
            }
        }

        /// <summary>
        /// ダンジョンID
        /// </summary>
        public uint dungeonId
        {
            get
            {
                return m_dungeonId;
            }
            set
            {
                m_dungeonId = value;
            }
        }

        public bool SeOn
        {
            set
            {
                m_bSeOn = value;
            }
        }

        [SerializeField, ObjNullChecker.NotNull(), Header("GameObjects"),]
        private Button m_buttonSelect;

        /// <summary>
        /// ダンジョン名
        /// </summary>
        [SerializeField, ObjNullChecker.NotNull()]
        private TMPro.TextMeshProUGUI m_textDungeonName;

        /// <summary>
        /// アイコン画像
        /// </summary>
        [SerializeField, ObjNullChecker.NotNull()]
        private Image m_imageDungeonIcon;

        private uint m_dungeonId;
        private QmaBadge m_badge = null;

        private bool m_bSeOn = true;

        /// <summary>
        /// The id is read when the click happens, so a later change of dungeonId is passed to the
        /// listener.
        /// </summary>
        public void AddOnSelectedEvent(UnityAction<uint> action)
        {
            m_buttonSelect.onClick.AddListener(
                ()=> {
                    action.Invoke(m_dungeonId);
                });
        }

        private void Awake()
        {
            m_buttonSelect.onClick.AddListener(OnClick);
            // Reuses a badge already on the icon image, or adds one, so repeated setups do not
            // stack badges.
            m_badge = m_imageDungeonIcon.gameObject.GetComponent<QmaBadge>() ??
                        m_imageDungeonIcon.gameObject.AddComponent<QmaBadge>();
        }

        /// <summary>
        /// Simulates a tap: plays the button's pressed animation trigger and calls every click
        /// listener, including the sound.
        /// </summary>
        public void Push()
        {
            m_buttonSelect.animator.SetTrigger(m_buttonSelect.animationTriggers.pressedTrigger);
            m_buttonSelect.onClick.Invoke();
        }

        public void UpdateBadge()
        {
            // An id of 0 counts as unset and leaves the badge untouched.
            if(dungeonId == 0)
            {
                return;
            }

            if(null == m_badge)
            {
                return;
            }

            // A completed dungeon shows a Number badge with value 0; any other dungeon has its
            // badge cleared.
            if (ResponseCacheBase<DungeonCache>.Instance.CompleteList.ExistsComplete(dungeonId))
            {
                m_badge.ShowRequest(QmaBadge.Type.Number, 0);
            }
            else
            {
                m_badge.Clear();
            }
        }

        private void OnClick()
        {
            // SeOn lets callers silence the select sound without removing the click listener.
            if(m_bSeOn)
            {
                SoundPlayer.PlaySe("SD_MODE_SELECT");
            }
        }


    }
}
