/*
 * Serves as the base for a thumbnail's parts and ties each part's visibility to the active flag of
 * its own GameObject. Initialize hides the part, and subclasses can override Initialize, Visible,
 * Awake and Reset to add their own behaviour.
 */
using UnityEngine;

namespace Thumbnail
{
    [System.Serializable]
    public class ThumbnailElement : MonoBehaviour
    {
        /// <summary>
        /// Awake.
        /// Instantiate時に呼ばれます.
        /// </summary>
        protected virtual void Awake()
        {

        }

        /// <summary>
        /// Start.
        /// </summary>
        protected void Start()
        {
            //何も登録して無いので現状空回り。
        }

        /// <summary>
        /// Reset
        /// エディタ上からコンポーネント追加などされた時に呼ばれます.
        /// </summary>
        protected virtual void Reset()
        {

        }

        //////////////////////////////////////////////////////////////////////
        // 表示状態プロパティ                                               //
        //////////////////////////////////////////////////////////////////////
        public virtual bool Visible {
            get
            {
                // activeSelf reports only this object's own flag, so a part can read as visible
                // while an inactive parent still keeps it hidden.
                return gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }

        //////////////////////////////////////////////////////////////////////
        // パブリック メンバ関数                                            //
        //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 初期化
        /// </summary>
        public virtual void Initialize()
        {
            Visible = false;
        }

        //////////////////////////////////////////////////////////////////////
        // プロテクテッド                                                   //
        //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 含まれる子要素の表示状態を切り替える.
        /// </summary>
        protected void SetActiveChildren(bool _active)
        {
            // Only direct children are toggled; the element's own active flag is left unchanged.
            for (int i = 0; i < this.transform.childCount; i++)
            {
                var go_avatar = this.transform.GetChild(i).gameObject;
                go_avatar.SetActive(_active);
            }
        }
    }
}
