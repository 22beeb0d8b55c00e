/*
 * Holds one label and text pair read from a string_detail_data XML element.
 */
using System.Xml.Serialization;

namespace QmaTableTypes
{

/// <summary>
/// 文字列情報
/// </summary>
[XmlRoot("string_detail_data")]
[System.Serializable]
public struct StringDetail
{
	[XmlElement("label")] public string label;
	[XmlElement("str")] public string str;
}

}
