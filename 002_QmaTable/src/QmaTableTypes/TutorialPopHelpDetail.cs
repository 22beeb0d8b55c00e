/*
 * Pairs a numeric help_id with a title and a URL, read from tutorial_pop_help_detail_data XML.
 */
using System.Xml.Serialization;

namespace QmaTableTypes
{

/// <summary>
/// TipsポップアップURL情報
/// </summary>
[XmlRoot("tutorial_pop_help_detail_data")]
[System.Serializable]
public struct TutorialPopHelpDetail
{
	[XmlElement("help_id")] public uint help_id;
	[XmlElement("title")  ] public string title  ;
	[XmlElement("url")    ] public string url    ;
}

}
