/*
 * Holds small emblem images, one per fragment slot. SetEmblem fills one slot, and Clear, which
 * Initialize calls, hides them all.
 */
using static ObjNullChecker;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// スキルフラグメントスロットの属性アイコンGameObject群
    /// </summary>
    public class ElementEquipFragmentsEmblems : ThumbnailElement
    {
        [SerializeField]
        private List<Image> m_imageIcons = new List<Image>();

        public override void Initialize()
        {
            base.Initialize();
            Clear();
        }

        public void SetEmblem(int idx, QmaEnums.Emblem emblem)
        {
            // Negative indices and indices past the end of the list are ignored.
            if (idx < 0 || m_imageIcons.Count <= idx)
                return;

            m_imageIcons[idx].enabled = true;
            m_imageIcons[idx].sprite = IconUtility.attackType.GetSpriteSmall(emblem);
        }

        public void Clear()
        {
            for (int idx = 0; idx < m_imageIcons.Count; ++idx)
            {
                // The sprite is dropped and the image disabled so an empty slot draws nothing.
                m_imageIcons[idx].sprite = null;
                m_imageIcons[idx].enabled = false;
            }
        }
    }
}
