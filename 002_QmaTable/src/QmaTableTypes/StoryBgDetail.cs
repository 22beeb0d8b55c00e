/*
 * Maps one story background row from the story_bg_detail_data XML root to a numeric id, a display
 * name and an asset name.
 */
using System.Xml.Serialization;

namespace QmaTableTypes
{

/// <summary>
/// オープニング背景情報
/// </summary>
[XmlRoot("story_bg_detail_data")]
[System.Serializable]
public struct StoryBgDetail
{
	[XmlElement("id"        )] public uint   id          ;
	[XmlElement("name"      )] public string name        ;
	[XmlElement("asset_name")] public string asset_name  ;
}

}
