/*
 * Holds the icon name and two uint avatar hand values for each weapon_base_id, read from
 * weapon_status_detail_data XML.
 */
using System;
using System.Xml.Serialization;

namespace QmaTableTypes {
	/// <summary>
	/// 武器レベル用パーツ情報
	/// </summary>
	[XmlRoot("weapon_status_detail_data")]
	[Serializable]
	public struct WeaponStatusDetail {
		[XmlElement("weapon_base_id")] public uint weapon_base_id;
		[XmlElement("icon_name")]      public string icon_name;
		[XmlElement("avatar_lhand")]   public uint avatar_lhand;
		[XmlElement("avatar_rhand")]   public uint avatar_rhand;
	}
}
