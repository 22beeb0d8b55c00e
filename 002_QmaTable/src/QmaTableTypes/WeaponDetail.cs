/*
 * Holds one weapon definition read from weapon_detail_data XML. Its category, rarity and
 * sub-parameter type are QmaEnums values, and it shares the weapon_base_id field with
 * WeaponStatusDetail.
 */
using System;
using System.Xml.Serialization;

namespace QmaTableTypes {
	/// <summary>
	/// 武器情報
	/// </summary>
	[XmlRoot("weapon_detail_data")]
	[Serializable]
	public struct WeaponDetail {
		[XmlElement("weapon_id")]         public uint weapon_id;
		[XmlElement("name")]              public string name;
		[XmlElement("weapon_base_id")]    public uint weapon_base_id;
		[XmlElement("equip_category")]    public QmaEnums.EquipType equip_category;
		[XmlElement("category")]          public QmaEnums.WeaponType category;
		[XmlElement("rarity")]            public QmaEnums.Rarity rarity;
		[XmlElement("atk")]               public uint atk;
		[XmlElement("sub_type")]          public QmaEnums.WeaponSubParamType sub_type;
		/// <summary>
		/// sub_min and sub_max are read independently, and this struct enforces no order between
		/// them.
		/// </summary>
		[XmlElement("sub_min")]           public uint sub_min;
		[XmlElement("sub_max")]           public uint sub_max;
		[XmlElement("sell")]              public uint sell;
	}
}
