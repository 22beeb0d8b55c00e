/*
 * Node component for QMAListViewBase. It exposes the click and long-tap events of its
 * LongTapButton so the list can subscribe to them, raises OnDestroyNode from OnDestroy so the list
 * can drop the node from its selection, and provides an overridable hook for showing the
 * multi-selected state. The button-state properties treat a missing button as disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using static ObjNullChecker;

namespace QMAListView
{
    public class QMAListViewNode : MonoBehaviour
    {
        /// <summary>ノードに配置されているLongTapButton</summary>
        [SerializeField, NotNull, Header("GameObjects")]
        private LongTapButton m_button;


        /// <summary>
        /// 選択時のイベント
        /// </summary>
        public UnityEvent OnSelect
        {
            // Returns the button's own event, so listeners the list adds sit directly on the
            // button. Unlike ButtonEnable, this getter does not check m_button for null.
            get { return m_button.onClick; }
        }


        /// <summary>
        /// 長押し時のイベント
        /// </summary>
        public UnityEvent OnLongTap
        {
            get { return m_button.onLongTap; }
        }


        /// <summary>
        /// 破棄時に送られるイベント
        /// </summary>
        public UnityEvent OnDestroyNode
        {
            get { return m_onDestroyNode; }
        }
        private UnityEvent m_onDestroyNode = new UnityEvent();


        /// <summary>
        /// この、ノードに配置されているLongTapButtonのInteractableの情報
        /// です。
        /// <para>trueで有効状態、falseで無効状態です。</para>
        /// <para>無効状態で指を載せても色の変化やイベントなどは発火しません。</para>
        /// <para>主にモーダル状態のときなどに使用します。</para>
        /// </summary>
        public bool Interactive
        {
            // Alias for ButtonInteractable, with the same null handling.
            get { return this.ButtonInteractable; }
            set { this.ButtonInteractable = value; }
        }

        /// <summary>
        /// ボタンのenabledプロパティ
        /// </summary>
        public bool ButtonEnable
        {
            get
            {
                // With no button assigned, the getter reports false and the setter does nothing.
                if (null == m_button)
                    return false;
                return m_button.enabled;
            }
            set
            {
                if (null == m_button)
                    return;
                m_button.enabled = value;
            }
        }

        /// <summary>
        /// ボタンのInteractableプロパティ
        /// </summary>
        public bool ButtonInteractable
        {
            get
            {
                if (null == m_button)
                    return false;
                return m_button.interactable;
            }
            set
            {
                if (null == m_button)
                    return;
                m_button.interactable = value;
            }
        }

        public void Awake()
        {
        }

        public void OnDestroy()
        {
            // Lets QMAListViewBase remove this node from its multi-selection when the GameObject
            // is destroyed.
            m_onDestroyNode.Invoke();
        }

        /// <summary>
        /// 複数選択可能なリストにセットされたノードが選択された時に呼ぶ
        /// </summary>
        /// <param name="selected">false: 選択解除時。true: 選択時</param>
        public virtual void OnMultiselected(bool selected)
        {
            // Do nothing.
        }
    }
}
