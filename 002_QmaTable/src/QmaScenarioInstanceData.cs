/*
 * Holds one scenario entry's id, character, fragments id, type and read status, filled by Parse.
 * The type and read status are stored as raw numbers and cast to their enums on each read.
 */
using System.Collections.Generic;

public class QmaScenarioInstanceData
{
	private uint scenarioId;
	public uint ScenarioId { get { return scenarioId; } }

    private QmaEnums.CharaId characterId;
	public QmaEnums.CharaId CharacterId { get { return characterId; } }

    private uint fragmentsId;
	public uint FragmentsId { get { return fragmentsId; } }

	private uint type;
	/// <summary>
	/// Any stored number casts, even one with no named member.
	/// </summary>
	public QmaEnums.ScenarioType Type { get { return (QmaEnums.ScenarioType)type; } }

	private uint read;
	public QmaEnums.ScenarioStatus Read { get { return (QmaEnums.ScenarioStatus)read; } }
	
	public void Parse(object _obj)
	{
		Dictionary<string, object> obj = _obj as Dictionary<string, object>;
		
		if (obj.ContainsKey("scenario_id"))
		{
			scenarioId = uint.Parse(obj["scenario_id"] + string.Empty);
		}

		if (obj.ContainsKey("character_id"))
		{
			// Enum.Parse accepts either a member name or its numeric text; text that matches
			// neither throws ArgumentException.
			characterId = (QmaEnums.CharaId)System.Enum.Parse(typeof(QmaEnums.CharaId), obj["character_id"] + string.Empty);
		}

		if (obj.ContainsKey("fragments_id"))
		{
			fragmentsId = uint.Parse(obj["fragments_id"] + string.Empty);
		}

		if (obj.ContainsKey("type"))
		{
			type = uint.Parse(obj["type"] + string.Empty);
		}
		
		if (obj.ContainsKey("read"))
		{
			read = uint.Parse(obj["read"] + string.Empty);
		}
	}
}
