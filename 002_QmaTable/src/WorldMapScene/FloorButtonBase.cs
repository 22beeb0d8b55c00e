/*
 * Base for world map floor buttons; it lets callers register click actions on a serialized button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WorldMapScene
{
    public class FloorButtonBase : MonoBehaviour
    {
        [SerializeField, ObjNullChecker.NotNull(), Header("FloorButtonBase")]
        private Button m_buttonSelect;

        // Use this for initialization
        protected void Start()
        {

        }

        /// 選択されたイベントを追加
        public void AddSelectEvent(UnityAction action)
        {
            // Each call adds another listener; listeners added earlier are kept.
            m_buttonSelect.onClick.AddListener(action);
        }
    }

}
