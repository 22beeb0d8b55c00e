/*
 * Overlay for an unusable thumbnail; its reason text maps onto the inherited text and Initialize
 * clears it.
 */
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// 使用不可時の表示オーバーレイ
    /// </summary>
    public class ElementDisable : ElementTextOrTMP
    {
        public string reasonText { get { return text; } set { text = value; } }

        public override void Initialize()
        {
            base.Initialize();
            reasonText = string.Empty;
        }
    }
}
