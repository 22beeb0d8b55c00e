/*
 * Keeps three lists of locally saved records in a single, lazily created instance: which dungeons
 * are open and at what difficulty, which dungeons are marked coming soon, and which tutorial
 * functions are open. Parse refills the lists from an XML document and MakeXmlNode builds one from
 * them, both as overrides of the QmaConfigFile base; each record becomes one XML element whose
 * text is that record in JSON. Set methods add or replace records by dungeon id or by function,
 * and Get methods return the stored object or null. No setter here calls Save, so changes stay in
 * memory until Save or Clear(true) is called.
 */
using System.Collections.Generic;
using System.Xml;

public class OpenDialogData : QmaConfigFile {
	/// <summary>
	/// Null until the first read of Instance, which creates and loads it.
	/// </summary>
	private static OpenDialogData ms_instance = null;

	/// <summary>
	/// Serializable so JsonUtility can write and read the public fields; holds a dungeon id and its
	/// open difficulty, Normal by default.
	/// </summary>
	[System.Serializable]
	public class DungeonOpenData {
		public uint dungeonId = 0;
		public QmaEnums.DungeonDifficulty openDifficulty = QmaEnums.DungeonDifficulty.Normal;
	}

	[System.Serializable]
	public class CommingSoonData {
		public uint dungeonId = 0;
	}

	public class TutorialOpenFunctionData {
		public TutorialCache.OpenFunction openFunction;
	}
	
	////////////////////////////////////////

	private const string FILE_NAME = "open_dialog_data.xml";
	private const string ROOT_NODE = "open_data";
	private const string DUNGEON_OPEN_NODE = "dungeon_open_data";
	private const string COMMING_SOON_NODE = "comming_soon_data";
    private const string FUNCTION_OPEN_NODE = "function_open_data";

    private List<DungeonOpenData> m_dungeonOpenDatas = new List<DungeonOpenData>();

	private List<CommingSoonData> m_commingSoonDatas = new List<CommingSoonData>();

    private List<TutorialOpenFunctionData> m_tutorialOpenFunctionDatas = new List<TutorialOpenFunctionData>();

    /// <summary>
    /// Private so the only instance comes from Instance; passes Mode.Plane, the persistent data
    /// folder and the file name to the base.
    /// </summary>
    private OpenDialogData() : base(Mode.Plane, UnityEngine.Application.persistentDataPath, FILE_NAME) { }

	public static OpenDialogData Instance {
		get {
			// Only the first access creates and loads from disk; later accesses return the same
			// object without reloading.
			if(ms_instance == null) {
				ms_instance = new OpenDialogData();
				ms_instance.Load();
			}
			return ms_instance;
		}
	}

	/// <summary>
	/// Rereads the file through the base; Parse clears the lists first, so this replaces in-memory
	/// state rather than merging with it.
	/// </summary>
	public void Load() {
		base.Load(UnityEngine.Application.persistentDataPath, FILE_NAME);
	}

	/// <summary>
	/// Empties all three lists; with bSave true the empty state is also written out through Save.
	/// </summary>
	public void Clear(bool bSave) {
		m_dungeonOpenDatas.Clear();
		m_commingSoonDatas.Clear();
        m_tutorialOpenFunctionDatas.Clear();
		if(bSave) {
			Save();
		}
	}

	/// <summary>
	/// Add-or-replace keyed on dungeonId: an entry with the same id is replaced by the passed
	/// object itself, a reference and not a copy, otherwise the object is appended, so through this
	/// path each id appears at most once.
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

	/// <summary>
	/// Linear search by id; returns the stored object, so changing its fields changes the stored
	/// state, or null when the id has no entry.
	/// </summary>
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
	/// Same add-or-replace rule as SetOpenData, keyed on dungeonId in the coming-soon list.
	/// </summary>
	public void SetCommingSoonData(CommingSoonData data) {
		int idx = m_commingSoonDatas.FindIndex((_data) => {
						return (_data.dungeonId == data.dungeonId);
					});
		if(0 <= idx) {
			m_commingSoonDatas[idx] = data;
		} else {
			m_commingSoonDatas.Add(data);
		}
	}

	public CommingSoonData GetCommingSoonData(uint dungeonId) {
		int idx = m_commingSoonDatas.FindIndex((_data) => {
						return (_data.dungeonId == dungeonId);
					});
		if(0 <= idx) {
			return m_commingSoonDatas[idx];
		}
		return null;
	}

    /// <summary>
    /// Same add-or-replace rule, keyed on openFunction.
    /// </summary>
    public void SetOpenFunctionData(TutorialOpenFunctionData data) {
        int idx = m_tutorialOpenFunctionDatas.FindIndex((_data) => {
            return (_data.openFunction == data.openFunction);
        });
        if (0 <= idx) {
            m_tutorialOpenFunctionDatas[idx] = data;
        } else {
            m_tutorialOpenFunctionDatas.Add(data);
        }
    }

    public TutorialOpenFunctionData GetOpenFunctionData(TutorialCache.OpenFunction openFunction) {
        int idx = m_tutorialOpenFunctionDatas.FindIndex((_data) => {
            return (_data.openFunction == openFunction);
        });
        if (0 <= idx) {
            return m_tutorialOpenFunctionDatas[idx];
        }
        return null;
    }

	// dungeonが開放されているとき、それより前のdungeonは開放としてしまう関数(テスト用)
	public void SetAllPreviousDungeonOpen(uint dungeonId) {		
		// Walks the master dungeon list in ascending id order. With ids 10, 20, 30 and dungeonId
		// 20, idx is 1, so 10 and 20 each get a Normal open record if they have none, while
		// existing records keep their difficulty.
		var dungeonDetailList = Master.WorldDungeonAccessor.GetListSortedByDungeonId();
		int idx = dungeonDetailList.FindIndex((data) => {
						return (data.dungeon_id == dungeonId);
					});
		if (idx < 0)
		{
			return; // dungeonIDが見つからない
		}
		
		for (int i = 0; i <= idx; i++) {
			DungeonOpenData data = GetOpenData(dungeonDetailList[i].dungeon_id);
			if (data == null) {
				DungeonOpenData openData = new DungeonOpenData ();
				openData.dungeonId = dungeonDetailList [i].dungeon_id;
				openData.openDifficulty = QmaEnums.DungeonDifficulty.Normal;
				SetOpenData (openData);
			}
		}
	}

	// dungeonが準備中のとき、それより前のdungeonは準備中としてしまう関数(テスト用)
	public void SetAllPreviousDungeonCommingSoon(uint dungeonId) {		
		// For each dungeon up to and including dungeonId in id order, a coming-soon record is
		// added only if that dungeon already has an open record; dungeons that are not open stay
		// unmarked, and neither helper saves.
		var dungeonDetailList = Master.WorldDungeonAccessor.GetListSortedByDungeonId();
		int idx = dungeonDetailList.FindIndex((data) => {
						return (data.dungeon_id == dungeonId);
					});
		if (idx < 0)
		{
			return; // dungeonIDが見つからない
		}
		
		for (int i = 0; i <= idx; i++) {
			DungeonOpenData data = GetOpenData(dungeonDetailList[i].dungeon_id);
			if (data != null) {
				CommingSoonData openData = new CommingSoonData();
				openData.dungeonId = dungeonDetailList[i].dungeon_id;
				SetCommingSoonData(openData);
			}
		}
	}

	/// <summary>
	/// Always reports the data as changed, whatever has or has not been set.
	/// </summary>
	protected override bool IsDirty() {
		return true;
	}

	protected override void PostSave() {
	}

	/// <summary>
	/// Clears first so a reload replaces rather than appends. Expects the document's root element
	/// to be open_data; elements are read in document order, each element's text is parsed by
	/// JsonUtility into a new record, and duplicate ids are kept as they are.
	/// </summary>
	protected override bool Parse(XmlDocument xml) {
		m_dungeonOpenDatas.Clear();
		m_commingSoonDatas.Clear();
		m_tutorialOpenFunctionDatas.Clear();

		XmlNode parent = xml.SelectSingleNode(ROOT_NODE);
		XmlNodeList dungeonList = parent.SelectNodes(DUNGEON_OPEN_NODE);
		for (int i = 0; i < dungeonList.Count; i++) {
			var data = UnityEngine.JsonUtility.FromJson<DungeonOpenData>(dungeonList[i].InnerText);
			m_dungeonOpenDatas.Add(data);
		}

		XmlNodeList commingSoonList = parent.SelectNodes(COMMING_SOON_NODE);
		for (int i = 0; i < commingSoonList.Count; i++) {
			var data = UnityEngine.JsonUtility.FromJson<CommingSoonData>(commingSoonList[i].InnerText);
			m_commingSoonDatas.Add(data);
		}

        XmlNodeList functionList = parent.SelectNodes(FUNCTION_OPEN_NODE);
        for (int i = 0; i < functionList.Count; i++) {
            var data = UnityEngine.JsonUtility.FromJson<TutorialOpenFunctionData>(functionList[i].InnerText);
            m_tutorialOpenFunctionDatas.Add(data);
        }
		return true;
	}

	/// <summary>
	/// Writes the lists in a fixed order, open records, then coming-soon, then function records;
	/// Parse reads them back by element name into the same lists.
	/// </summary>
	protected override XmlNode MakeXmlNode(XmlDocument xml) {
		XmlNode parent = xml.CreateElement(ROOT_NODE);

		for (int i = 0; i < m_dungeonOpenDatas.Count; i++) {
			XmlNode node = parent.AppendChild(xml.CreateElement(DUNGEON_OPEN_NODE));
			node.InnerText = UnityEngine.JsonUtility.ToJson(m_dungeonOpenDatas[i]);
		}
		for (int i = 0; i < m_commingSoonDatas.Count; i++) {
			XmlNode node = parent.AppendChild(xml.CreateElement(COMMING_SOON_NODE));
			node.InnerText = UnityEngine.JsonUtility.ToJson(m_commingSoonDatas[i]);
		}
        for (int i = 0; i < m_tutorialOpenFunctionDatas.Count; i++) {
            XmlNode node = parent.AppendChild(xml.CreateElement(FUNCTION_OPEN_NODE));
            node.InnerText = UnityEngine.JsonUtility.ToJson(m_tutorialOpenFunctionDatas[i]);
        }
		return parent;
	}
}
