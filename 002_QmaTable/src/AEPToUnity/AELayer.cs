/*
 * Base component for imported layers laid out in UI space. It stores the layer and parent indices,
 * sets up a RectTransform anchored at the top-left and a CanvasGroup for opacity, and exposes
 * setters that write straight to those components. Layers nest by parenting GameObjects, so child
 * layers are read back from the transform hierarchy rather than from a stored list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AEPToUnity
{
    public class AELayer : MonoBehaviour
    {
        private CanvasGroup m_canvasGroup = null;

        public int layerIdx = -1;

        public int parentIdx { get; set; }

        public Types.LayerType type { get; protected set; }

        public CanvasGroup canvasGroup
        {
            // Reuses an existing CanvasGroup or adds one, and turns off raycast blocking when it
            // first caches it.
            get
            {
                if (null == m_canvasGroup)
                {
                    m_canvasGroup = this.gameObject.GetComponent<CanvasGroup>();
                    if (null == m_canvasGroup)
                        m_canvasGroup = this.gameObject.AddComponent<CanvasGroup>();

                    m_canvasGroup.blocksRaycasts = false;
                }
                return m_canvasGroup;
            }
        }

        public virtual void Reset()
        {
            this.layerIdx = -1;
            this.parentIdx = -1;

            var rectTransform = this.gameObject.GetComponent<RectTransform>();
            if (null == rectTransform)
            {
                rectTransform = this.gameObject.AddComponent<RectTransform>();
            }
            // Anchors and pivot at (0,1) put the origin at the parent's top-left corner, so
            // anchored positions are measured from that corner.
            rectTransform.anchorMin = new Vector2(0, 1);
            rectTransform.anchorMax = new Vector2(0, 1);
            rectTransform.pivot = new Vector2(0, 1);
            rectTransform.position = new Vector2(0, 0);

            // set CanvasGroup to be able to control alpha
            this.gameObject.AddComponent<CanvasGroup>();
            this.canvasGroup.interactable = false;
            this.canvasGroup.blocksRaycasts = false;
        }

        public void AddLayer(AELayer layer)
        {
            layer.SetParent(this.gameObject);
            // Making the new child the first sibling puts the most recently added layer first in
            // the hierarchy, so it draws beneath layers added earlier. Adding A and then B gives
            // the child order B, A.
            layer.transform.SetAsFirstSibling();
        }

        /// <summary>
        /// Returns only direct children that carry an AELayer, in hierarchy order. Deeper
        /// descendants are not included.
        /// </summary>
        public List<AELayer> GetLayers()
        {
            List<AELayer> ret = new List<AELayer>();

            foreach (Transform child in this.gameObject.transform)
            {
                var layer = child.gameObject.GetComponent<AELayer>();
                if (null != layer)
                {
                    ret.Add(layer);
                }
            }
            return ret;
        }

        public void SetIdx(int idx)
        {
            this.layerIdx = idx;
        }

        public void SetSize(float w, float h)
        {
            RectTransform r = this.gameObject.GetComponent<RectTransform>();
            r.sizeDelta = new Vector2(w, h);
        }

        public Vector2 GetSize()
        {
            RectTransform r = this.gameObject.GetComponent<RectTransform>();
            return r.sizeDelta;
        }

        public void SetParent(GameObject parent)
        {
            RectTransform r = this.gameObject.GetComponent<RectTransform>();
            // Passing false for worldPositionStays keeps the local position, rotation and scale as
            // they were, now relative to the new parent.
            r.SetParent(parent.transform, false);
        }

        public virtual void SetPivot(Vector2 pivot)
        {
            RectTransform r = this.gameObject.GetComponent<RectTransform>();
            r.pivot = pivot;
        }

        public void SetPosition(Vector2 position)
        {
            RectTransform r = this.gameObject.GetComponent<RectTransform>();
            r.position = position;
        }

        public void SetRotate(Quaternion rotate)
        {
            RectTransform r = this.gameObject.GetComponent<RectTransform>();
            r.rotation = rotate;
        }

        public void SetScale(Vector2 scale)
        {
            RectTransform r = this.gameObject.GetComponent<RectTransform>();
            r.localScale = scale;
        }

        public void SetOpacity(float opacity)
        {
            // CanvasGroup alpha also fades every child layer under this one.
            this.canvasGroup.alpha = opacity;
        }
    }
}
