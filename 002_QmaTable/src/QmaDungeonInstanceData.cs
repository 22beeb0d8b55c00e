/*
 * Models one dungeon floor entry: its quest id plus one QuestData per difficulty present in the
 * map. Each QuestData holds open and clear flags, parsed missions and a floor detail looked up by
 * dungeon id, quest id and difficulty. Parse reads the floor's quest id first and passes it down,
 * so every QuestData of a floor shares that id. GetQuestData and Detail read from the parsed list
 * and fall back when a difficulty is missing.
 */
using System.Collections;
using System.Collections.Generic;
using QmaEnums;
using static Master;

public class QmaDungeonInstanceData
{
    public class QuestData
    {
        private uint m_dungeonId = 0;

        private uint m_questId = 0;

        private DungeonDifficulty m_difficulty = DungeonDifficulty.Normal;

        private bool m_open;

        private bool m_clear;

        private List<QmaDungeonMissionInstanceData> m_missionList = new List<QmaDungeonMissionInstanceData>();

        private QmaTableTypes.DungeonFloorDetail m_floorDetail = new QmaTableTypes.DungeonFloorDetail();

        public uint DungeonId
        {
            get
            {
                return m_dungeonId;
            }
        }

        public uint QuestId
        {
            get
            {
                return m_questId;
            }
        }

        public DungeonDifficulty Difficulty
        {
            get
            {
                return m_difficulty;
            }
        }

        public bool Open
        {
            get
            {
                return m_open;
            }
        }

        public bool Clear
        {
            get
            {
                return m_clear;
            }
        }

        public List<QmaDungeonMissionInstanceData> MissionList
        {
            get
            {
                return m_missionList;
            }
        }

        public QmaTableTypes.DungeonFloorDetail FloorDetail
        {
            get
            {
                return m_floorDetail;
            }
        }


        /// <summary>
        /// Expects _obj to be a Dictionary&lt;string, object&gt;. Open and clear keep their
        /// previous values when their keys are absent, and any nonzero value, e.g. 2, reads as
        /// true.
        /// </summary>
        public void Parse( object _obj, DungeonDifficulty _difficulty, uint _dungeonId, uint _questId )
        {
            m_dungeonId = _dungeonId;
            m_questId = _questId;
            m_difficulty = _difficulty;

            var tempObject = _obj as Dictionary<string, object>;

            if ( tempObject.ContainsKey( "open" ) )
            {
                m_open = (0 == uint.Parse( tempObject[ "open" ] + string.Empty )) ? (false) : (true);
            }

            if ( tempObject.ContainsKey( "clear" ) )
            {
                m_clear = (0 == uint.Parse( tempObject[ "clear" ] + string.Empty )) ? (false) : (true);
            }

            // Cleared before reading so a re-parse replaces the missions instead of adding to
            // them; with no mission key the list stays empty.
            m_missionList.Clear();
            if ( tempObject.ContainsKey( "mission" ) )
            {
                var missionList = tempObject[ "mission" ] as IList;
                for ( int ii = 0; ii < missionList.Count; ++ii )
                {
                    var missionData = missionList[ ii ] as Dictionary<string, object>;
                    var mission = new QmaDungeonMissionInstanceData();
                    mission.Parse( missionData, m_questId, _difficulty );
                    m_missionList.Add( mission );
                }
            }
            // Looked up after the ids and difficulty are set above, since the lookup is keyed by
            // all three.
            m_floorDetail = DungeonFloorAccessor.Find( _dungeonId, m_questId, m_difficulty );
        } // Parse()

        /// <summary>
        /// Counts missions whose Clear flag is set; e.g. three missions with two cleared gives 2.
        /// </summary>
        public int ClearedMissionNum
        {
            get
            {
                int num = m_missionList.FindAll(mission => mission.Clear).Count;
                return num;
            }
        }
    } // QuestData

    private uint m_dungeonId = 0;

    private uint m_questId = 0;

    private List<QuestData> m_questDataList = new List<QuestData>();

    public uint DungeonId
    {
        get
        {
            return m_dungeonId;
        }
    }

    public uint QuestId
    {
        get
        {
            return m_questId;
        }
    }

    public List<QuestData> QuestDataList
    {
        get
        {
            return m_questDataList;
        }
    }

    /// <summary>
    /// Uses the Normal entry, or the first entry when Normal is absent, or a fresh QuestData's
    /// default detail when nothing was parsed.
    /// </summary>
    public QmaTableTypes.DungeonFloorDetail Detail
    {
        get
        {
            return GetQuestData( DungeonDifficulty.Normal ).FloorDetail;
        }
    }

    public void Parse( object _obj, uint _dungeonId )
    {
        m_dungeonId = _dungeonId;

        var tempObject = _obj as Dictionary<string, object>;

        // The quest id is read before the difficulty entries because each QuestData.Parse copies
        // it. Entries are added in Normal, Hard, Extreme order, and absent keys are skipped.
        m_questDataList.Clear();

        if ( tempObject.ContainsKey( "quest_id" ) )
        {
            m_questId = uint.Parse( tempObject[ "quest_id" ] + string.Empty );
        }

        if ( tempObject.ContainsKey( "normal" ) )
        {
            var questData = new QuestData();
            questData.Parse( tempObject[ "normal" ], DungeonDifficulty.Normal, m_dungeonId, m_questId );
            m_questDataList.Add( questData );
        }

        if ( tempObject.ContainsKey( "hard" ) )
        {
            var questData = new QuestData();
            questData.Parse( tempObject[ "hard" ], DungeonDifficulty.Hard, m_dungeonId, m_questId );
            m_questDataList.Add( questData );
        }

        if ( tempObject.ContainsKey( "extreme" ) )
        {
            var questData = new QuestData();
            questData.Parse( tempObject[ "extreme" ], DungeonDifficulty.Extreme, m_dungeonId, m_questId );
            m_questDataList.Add( questData );
        }
    } // Parse()

    /// <summary>
    /// Returns the first entry with the requested difficulty. If none matches, it falls back to the
    /// first entry, so asking for Extreme on a floor with only Normal returns the Normal entry.
    /// With no entries it returns a new QuestData with default fields.
    /// </summary>
    public QuestData GetQuestData( DungeonDifficulty _difficulty )
    {
        if ( m_questDataList.Count == 0 )
        {
            return new QuestData();
        }

        for ( int ii = 0; ii < m_questDataList.Count; ++ii )
        {
            if ( _difficulty == m_questDataList[ ii ].Difficulty )
            {
                return m_questDataList[ ii ];
            }
        }

        return m_questDataList[ 0 ];
    } // GetQuestData()

    /// <summary>
    /// Walks the entries from last to first and skips unopened ones. Returns false at the first
    /// opened but uncleared entry, and true when every opened entry is cleared or the list is
    /// empty.
    /// </summary>
    public bool IsAllClearOpendQuests()
    {
        for( int ii = m_questDataList.Count-1; ii >= 0; --ii )
        {
            if ( !m_questDataList[ii].Open )
            {
                continue;
            }

            if( !m_questDataList[ ii ].Clear )
            {
                return false;
            }
        }
        
        return true;
    }
}
