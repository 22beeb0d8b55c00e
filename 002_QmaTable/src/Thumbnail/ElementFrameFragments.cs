/*
 * Shows a rarity frame for a skill fragment by instantiating a per-rarity prefab under this
 * object. Setting rarity destroys the previous frame object, picks the asset for that rarity and
 * parents a new active copy here. SetNoRarity, which Initialize calls, destroys the current copy
 * and sets the stored rarity to -1.
 */
using static ObjNullChecker;
using Qma;
using System;
using UnityEngine;

namespace Thumbnail
{
	/// <summary>
	/// スキルフラグメント用アセットのレアリティごとの枠
	/// </summary>
	[Serializable]
    public class ElementFrameFragments : ThumbnailElement
    {
        /// <summary>
        /// ★
        /// </summary>
        [SerializeField, NotNull, Header("アセット")]
        private GameObject m_assetN;

        /// <summary>
        /// ★★
        /// </summary>
        [SerializeField, NotNull]
        private GameObject m_assetR;

        /// <summary>
        /// ★★★
        /// </summary>
        [SerializeField, NotNull]
        private GameObject m_assetSR;

        /// <summary>
        /// ★★★★
        /// </summary>
        [SerializeField, NotNull]
        private GameObject m_assetSSR;

        /// <summary>
        /// ★★★★★
        /// </summary>
        [SerializeField, NotNull]
        private GameObject m_assetUR;

        /// <summary>
        /// ★★★★★★
        /// </summary>
        [SerializeField, NotNull]
        private GameObject m_assetURPlus;

        /// <summary>
        /// Rarity as an int, or -1 after SetNoRarity.
        /// </summary>
        private int m_rarity;
        /// <summary>
        /// The frame object currently instantiated under this element.
        /// </summary>
        GameObject m_obj;

        public QmaEnums.Rarity rarity
        {
            set { SetRarityFragments(value); }
        }

        private void Start()
        {
            base.Start();
        }

        private void Reset()
        {
            base.Reset();
        }
        public override void Initialize()
        {
            base.Initialize();
            SetNoRarity();
        }

        public void SetNoRarity()
        {
            m_rarity = -1;
			if (m_obj!=null)
			{
				Destroy(m_obj);
			}
		}

        private void SetRarityFragments(QmaEnums.Rarity _rarity)
        {
            // The previous frame is destroyed first so only one copy stays attached.
            if (m_obj != null)
            {
                Destroy(m_obj);
            }

            m_rarity = (int)_rarity;
            GameObject asset = null;
            // Mapping: Normal uses m_assetN, Rare m_assetR, SuperRare m_assetSR, SuperSuperRare
            // m_assetSSR and UltimateRare m_assetUR.
            switch (_rarity)
            {
                case QmaEnums.Rarity.Normal:
                    asset = m_assetN;
                    break;
				case QmaEnums.Rarity.Rare:
					asset = m_assetR;
					break;
				case QmaEnums.Rarity.SuperRare:
					asset = m_assetSR;
					break;
				case QmaEnums.Rarity.SuperSuperRare:
                    asset = m_assetSSR;
                    break;
				case QmaEnums.Rarity.UltimateRare:
					asset = m_assetUR;
					break;

            }

            m_obj = Instantiate<GameObject>(asset);
            if (m_obj != null)
            {
                // SetActive(true) makes the copy active even if its source object is inactive, and
                // SetParent with false keeps the prefab's local layout.
                m_obj.SetActive(true);
                m_obj.transform.SetParent(transform, false);
            }
        }
    }
}
