/*
 * Holds one tips popup entry from the tips_detail_data XML root: an id, a type, a title, a
 * description and an image path.
 */
using System.Xml.Serialization;

namespace QmaTableTypes
{

/// <summary>
/// チュートリアルポップアップ情報
/// </summary>
[XmlRoot("tips_detail_data")]
[System.Serializable]
public struct TipsDetail
{
	[XmlElement("tips_id")      ] public uint                tips_id    ;
	/// <summary>
	/// The element text must map to a QmaEnums.TipsType member, or XML deserialization fails.
	/// </summary>
	[XmlElement("type")         ] public QmaEnums.TipsType   type       ;
	[XmlElement("title")        ] public string              title      ;
	[XmlElement("description")  ] public string              description;
	[XmlElement("image_path"   )] public string              image_path ;
}

}
