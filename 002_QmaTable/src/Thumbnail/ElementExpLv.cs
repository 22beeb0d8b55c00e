/*
 * Hosts an experience gauge instantiated from one of four prefab assets. Initialize(GaugeType,
 * ExpKind) destroys any previous gauge, instantiates the prefab for the chosen type under this
 * object and sets its exp kind. exp, addExp, SetLvCap and GetGaugeExp all act on that instance, so
 * they need that call first.
 */
using Qma;
using System;
using UnityEngine;

namespace Thumbnail
{
    /// <summary>
    /// 経験値・LV Element
    /// </summary>
    public class ElementExpLv : ThumbnailElement
    {
        /// <summary>
        /// Selects which of the four gauge prefabs Initialize instantiates.
        /// </summary>
        public enum GaugeType
        {
            Default = 0,
            Card = 1,
            CardThumb = 2,
            CharaTHumb = 3,
        }
        /// <summary>
        /// 経験値ゲージ
        /// </summary>
        [SerializeField, Header("アセット")]
        private QMAGaugeExp m_assetExpGauge;
        [SerializeField]
        private QMAGaugeExp m_assetExpGaugeCard;
        [SerializeField]
        private QMAGaugeExp m_assetExpGaugeCardTh;
        [SerializeField]
        private QMAGaugeExp m_assetExpGaugeCharaTh;
        /// <summary>
        /// The instance made by Initialize; null before the first call.
        /// </summary>
        private QMAGaugeExp m_expGauge;

        private GaugeType m_gaugeType;

		/// <summary>
		/// 経験値設定
		/// </summary>
		public uint exp { set { this.SetExp(value); } }

		public uint addExp { set { this.AddExp(value); } }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            base.Reset();
        }

		/// <summary>
		/// 経験値を設定
		/// </summary>
		/// <param name="_exp">キャラ経験値</param>
		private void SetExp( uint _exp )
        {
            m_expGauge.SetExp(_exp);
        }

		/// <summary>
		/// 増加経験値を設定
		/// </summary>
		/// <param name="_exp">キャラ経験値</param>
		private void AddExp( uint _exp )
		{
			// Passes only the amount; the other three arguments are null.
			this.m_expGauge.PlaySetAddExp(_exp, null, null, null);
		}

		/// <summary>
		/// 統率Lvの上限を設定
		/// </summary>
        public void SetLvCap(uint _lv)
        {
            m_expGauge.SetLvCap(_lv);
        }

		public QMAGaugeExp GetGaugeExp()
		{
			return m_expGauge;
		}

        /// <summary>
        /// 初期化
        /// </summary>
		public void Initialize(GaugeType _gaugeType,QMAGaugeExp.ExpKind _expKind)
        {
            base.Initialize();

			if (m_expGauge != null)
			{
				// Unity defers Destroy to the end of the frame; the field is reassigned below, so
				// the old gauge is not used again.
				UnityEngine.Object.Destroy(m_expGauge.gameObject);
			}

            m_gaugeType = _gaugeType;
            GameObject asset = null;
            switch(m_gaugeType)
            {
                case GaugeType.Default:
                    asset = UnityEngine.Object.Instantiate(m_assetExpGauge.gameObject);
                    break;
                case GaugeType.Card:
                    asset = UnityEngine.Object.Instantiate(m_assetExpGaugeCard.gameObject);
                    break;
                case GaugeType.CardThumb:
                    asset = UnityEngine.Object.Instantiate(m_assetExpGaugeCardTh.gameObject);
                    break;
                case GaugeType.CharaTHumb:
                    asset = UnityEngine.Object.Instantiate(m_assetExpGaugeCharaTh.gameObject);
                    break;
            }
            // false keeps the prefab's local position, rotation and scale under this transform.
            asset.transform.SetParent(transform, false);

			m_expGauge = asset.GetComponent<QMAGaugeExp>();
			// The kind is set on each new instance, since nothing carries over from the destroyed
			// gauge.
			m_expGauge.SetExpKind(_expKind);
		}
    }
}
