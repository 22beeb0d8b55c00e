/*
 * Shows a weapon-type icon. Assigning equipType stores the type and loads its medium-size sprite
 * from IconUtility, and Initialize resets it to Ax.
 */
using static ObjNullChecker;
using Qma;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// 武器種類アイコン
    /// </summary>
    [Serializable]
    public class ElementEquipTypeIcon : ThumbnailElement
    {
        /// <summary>
        /// 武器種のアイコン
        /// </summary>
        [SerializeField, NotNull]
        private Image m_image = null;

        /// <summary>
        /// 武器種類
        /// </summary>
        private QmaEnums.EquipType m_equipType = QmaEnums.EquipType.Ax;

        /// <summary>
        /// 武器種類設定/取得
        /// </summary>
        public QmaEnums.EquipType equipType
        {
            get { return m_equipType; }
            set { SetEquipType(value); }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            SetEquipType(QmaEnums.EquipType.Ax);
        }

        private void Start()
        {
            // Only forwards to the base handler.
            base.Start();
        }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            base.Reset();

            // The search includes inactive children.
            m_image = GetComponentInChildren<Image>(true);
        }

        /// <summary>
        /// 武器種類を設定
        /// </summary>
        /// <param name="_type">武器種類</param>
        private void SetEquipType(QmaEnums.EquipType _type)
        {
            m_equipType = _type;

            // Medium is the only icon size used by this element.
            m_image.sprite = IconUtility.equipType.GetSpriteFromId(IconUtility.IconSize.Medium, m_equipType);
        }
    }
}
