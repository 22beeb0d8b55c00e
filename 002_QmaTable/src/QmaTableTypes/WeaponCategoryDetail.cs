/*
 * Holds display and combo data for one weapon category, read from weapon_category_detail_data XML
 * and keyed by a QmaEnums.WeaponType value.
 */
using System;
using System.Xml.Serialization;

namespace QmaTableTypes {
	/// <summary>
	/// 武器カテゴリー情報
	/// </summary>
	[XmlRoot("weapon_category_detail_data")]
	[Serializable]
	public struct WeaponCategoryDetail {
		[XmlElement("category")]      public QmaEnums.WeaponType category;
		[XmlElement("lrange")]        public uint lrange;
		[XmlElement("right")]         public string right;
		[XmlElement("left")]          public string left;
		/// <summary>
		/// The five hit_combo and coin_combo pairs are separate fields rather than an array, so
		/// each tier maps to its own XML element and a new tier needs two more fields.
		/// </summary>
		[XmlElement("hit_combo1")]    public uint hit_combo1;
		[XmlElement("coin_combo1")]   public uint coin_combo1;
		[XmlElement("hit_combo2")]    public uint hit_combo2;
		[XmlElement("coin_combo2")]   public uint coin_combo2;
		[XmlElement("hit_combo3")]    public uint hit_combo3;
		[XmlElement("coin_combo3")]   public uint coin_combo3;
		[XmlElement("hit_combo4")]    public uint hit_combo4;
		[XmlElement("coin_combo4")]   public uint coin_combo4;
		[XmlElement("hit_combo5")]    public uint hit_combo5;
		[XmlElement("coin_combo5")]   public uint coin_combo5;
		[XmlElement("anime_trigger")] public string anime_trigger;
	}
}
