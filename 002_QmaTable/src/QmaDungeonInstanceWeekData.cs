/*
 * Parses one weekly dungeon record: dungeon id, quest id, a need amount, a today flag, a play
 * count and one QuestData per difficulty present. Each QuestData copies the ids and need amount
 * from the parent record it is given, reads its own clear flag and looks up a floor detail by
 * dungeon id, quest id and difficulty. Fields whose keys are absent keep their previous values.
 */
using System.Collections.Generic;
using QmaEnums;
using static Master;

public class QmaDungeonInstanceWeekData
{   
    public class QuestData
    {
        private uint m_dungeonId = 0;

        private uint m_questId = 0;

        private int m_needAmount = 0;

        private DungeonDifficulty m_difficulty = DungeonDifficulty.Normal;

        private bool m_clear = false;

        /// <summary>
        /// Stays null until Parse assigns the looked-up detail, unlike the floor detail in
        /// QmaDungeonInstanceData, which starts as a new instance.
        /// </summary>
        private QmaTableTypes.DungeonFloorDetail m_floorDetail;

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

        public int NeedAmount
        {
            get
            {
                return m_needAmount;
            }
        }

        public DungeonDifficulty Difficulty
        {
            get
            {
                return m_difficulty;
            }
        }

        public bool Clear
        {
            get
            {
                return m_clear;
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
        /// Reads the parent's private fields, which a nested class may access, so the parent must
        /// parse its ids and need amount before this runs; the outer Parse reads those keys first.
        /// </summary>
        public void Parse( object _obj, DungeonDifficulty _difficulty, QmaDungeonInstanceWeekData _parent )
        {
            m_dungeonId = _parent.m_dungeonId;
            m_questId = _parent.m_questId;
            m_needAmount = _parent.m_needAmount;
            m_difficulty = _difficulty;

            var tempObject = _obj as Dictionary<string, object>;

            if ( tempObject.ContainsKey( "clear" ) )
            {
                // Any nonzero value reads as cleared; e.g. 2 gives true.
                m_clear = (0 == uint.Parse( tempObject[ "clear" ] + string.Empty )) ? (false) : (true);
            }

            m_floorDetail = DungeonFloorAccessor.Find( m_dungeonId, m_questId, m_difficulty );
        } // Parse()
    } // QuestData

    private uint m_dungeonId = 0;

    private uint m_questId = 0;

    private int m_needAmount = 0;

    private bool m_today = false;

    private uint m_play_count = 0;

    private List<QuestData> m_questDataList = new List<QuestData>();

    private List<QmaTableTypes.DungeonFloorDetail> m_floorDetail = new List<QmaTableTypes.DungeonFloorDetail>();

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

    public int NeedAmount
    {
        get
        {
            return m_needAmount;
        }
    }

    public bool Today
    {
        get
        {
            return m_today;
        }
    }

    public uint PlayCount
    {
        get
        {
            return m_play_count;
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
    /// Expects _obj to be a Dictionary&lt;string, object&gt;. Numeric values are turned into
    /// strings and then parsed, so a number and a numeric string both work.
    /// </summary>
    public void Parse( object _obj )
    {
        var tempObject = _obj as Dictionary<string, object>;

        if ( tempObject.ContainsKey( "dungeon_id" ) )
        {
            m_dungeonId = uint.Parse( tempObject[ "dungeon_id" ] + string.Empty );
        }

        if ( tempObject.ContainsKey( "quest_id" ) )
        {
            m_questId = uint.Parse( tempObject[ "quest_id" ] + string.Empty );
        }

        if ( tempObject.ContainsKey( "need_amount" ) )
        {
            m_needAmount = int.Parse( tempObject[ "need_amount" ] + string.Empty );
        }

        if ( tempObject.ContainsKey( "today" ) )
        {
            // Only exactly 1 marks the record as today, whereas clear flags treat any nonzero
            // value as true; e.g. 2 gives false here.
            m_today = ( 1 == int.Parse( tempObject[ "today" ] + string.Empty ) ) ? ( true ) : ( false );
        }

        if ( tempObject.ContainsKey( "play_count" ) )
        {
            m_play_count = uint.Parse( tempObject[ "play_count" ] + string.Empty );
        }

        // Cleared so a re-parse replaces the entries. Entries are added in Normal, Hard, Extreme
        // order, absent keys are skipped, and each entry receives this instance as its parent.
        m_questDataList.Clear();

        if ( tempObject.ContainsKey( "normal" ) )
        {
            var questData = new QuestData();
            questData.Parse( tempObject[ "normal" ], DungeonDifficulty.Normal, this );
            m_questDataList.Add( questData );
        }

        if ( tempObject.ContainsKey( "hard" ) )
        {
            var questData = new QuestData();
            questData.Parse( tempObject[ "hard" ], DungeonDifficulty.Hard, this );
            m_questDataList.Add( questData );
        }

        if ( tempObject.ContainsKey( "extreme" ) )
        {
            var questData = new QuestData();
            questData.Parse( tempObject[ "extreme" ], DungeonDifficulty.Extreme, this );
            m_questDataList.Add( questData );
        }
    } // Parse()
}
