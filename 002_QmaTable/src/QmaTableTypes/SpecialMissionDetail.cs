/*
 * Holds one special mission row read from the special_mission_detail_data XML root, with each
 * field filled from the element of the same name. The mission's clear data is a condition code
 * plus five numeric parameters.
 */
using System.Xml.Serialization;

namespace QmaTableTypes
{

/// <summary>
/// スペシャルミッションデータ
/// </summary>
[XmlRoot("special_mission_detail_data")]
[System.Serializable]
public struct SpecialMissionDetail
{
	[XmlElement("mission_id")] public uint mission_id;
	[XmlElement("name")] public string name;
	[XmlElement("transition_target")] public QmaEnums.TransitionTarget transition_target;
	/// <summary>
	/// clear_condition and the five clear_param fields are plain uints, so an element missing from
	/// the XML leaves its field at zero.
	/// </summary>
	[XmlElement("clear_condition")] public uint clear_condition;
	[XmlElement("clear_param1")] public uint clear_param1;
	[XmlElement("clear_param2")] public uint clear_param2;
	[XmlElement("clear_param3")] public uint clear_param3;
	[XmlElement("clear_param4")] public uint clear_param4;
	[XmlElement("clear_param5")] public uint clear_param5;
}

}
