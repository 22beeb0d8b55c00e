/*
 * Stores per-dungeon records of an id and a difficulty in a single, lazily created instance, using
 * the same XML-with-JSON format as the open-dialog store but in its own file under a
 * scenario_read_local_data root. Records are added or replaced by dungeon id, and lookups return
 * null for ids with no record. Nothing is written until Save is called, directly or through
 * Clear(true).
 */
using System.Collections.Generic;
using System.Xml;

public class ScenarioReadLocalData : QmaConfigFile {
	private static ScenarioReadLocalData ms_instance = null;

	[System.Serializable]
	public class DungeonOpenData {
		public uint dungeonId = 0;
		public QmaEnums.DungeonDifficulty openDifficulty = QmaEnums.DungeonDifficulty.Normal;
	}
	
	////////////////////////////////////////

	private const string FILE_NAME = "scenario_read_local_data.xml";
	private const string ROOT_NODE = "scenario_read_local_data";
	private const string DUNGEON_OPEN_NODE = "dungeon_open_data";
    
    private List<DungeonOpenData> m_dungeonOpenDatas = new List<DungeonOpenData>();

    private ScenarioReadLocalData() : base(Mode.Plane, UnityEngine.Application.persistentDataPath, FILE_NAME) { }

	public static ScenarioReadLocalData Instance {
		get {
			// Loads from disk on first access only.
			if(ms_instance == null) {
				ms_instance = new ScenarioReadLocalData();
				ms_instance.Load();
			}
			return ms_instance;
		}
	}

	public void Load() {
		base.Load(UnityEngine.Application.persistentDataPath, FILE_NAME);
	}

	public void Clear(bool bSave) {
		m_dungeonOpenDatas.Clear();
		if(bSave) {
			Save();
		}
	}

	/// <summary>
	/// Replaces the entry with the same dungeonId with the passed object, or appends it when there
	/// is none.
	/// </summary>
	public void SetOpenData(DungeonOpenData data) {
		int idx = m_dungeonOpenDatas.FindIndex((_data) => {
						return (_data.dungeonId == data.dungeonId);
					});
		if(0 <= idx) {
			m_dungeonOpenDatas[idx] = data;
		} else {
			m_dungeonOpenDatas.Add(data);
		}
	}

	public DungeonOpenData GetOpenData(uint dungeonId) {
		int idx = m_dungeonOpenDatas.FindIndex((_data) => {
						return (_data.dungeonId == dungeonId);
					});
		if(0 <= idx) {
			return m_dungeonOpenDatas[idx];
		}
		return null;
	}

    /// <summary>
    /// Always true, whatever has changed.
    /// </summary>
    protected override bool IsDirty() {
        return true;
    }

    protected override void PostSave() {
    }

    /// <summary>
    /// Clears the list first, then parses the text of each dungeon_open_data element as JSON; the
    /// root element must be present for SelectNodes to run.
    /// </summary>
    protected override bool Parse(XmlDocument xml) {
		m_dungeonOpenDatas.Clear();

		XmlNode parent = xml.SelectSingleNode(ROOT_NODE);
		XmlNodeList dungeonList = parent.SelectNodes(DUNGEON_OPEN_NODE);
		for (int i = 0; i < dungeonList.Count; i++) {
			var data = UnityEngine.JsonUtility.FromJson<DungeonOpenData>(dungeonList[i].InnerText);
			m_dungeonOpenDatas.Add(data);
		}
		return true;
	}

	/// <summary>
	/// The reverse of Parse: one element per record, with its text set to the record's JSON form.
	/// </summary>
	protected override XmlNode MakeXmlNode(XmlDocument xml) {
		XmlNode parent = xml.CreateElement(ROOT_NODE);

		for (int i = 0; i < m_dungeonOpenDatas.Count; i++) {
			XmlNode node = parent.AppendChild(xml.CreateElement(DUNGEON_OPEN_NODE));
			node.InnerText = UnityEngine.JsonUtility.ToJson(m_dungeonOpenDatas[i]);
		}
		return parent;
	}
}
