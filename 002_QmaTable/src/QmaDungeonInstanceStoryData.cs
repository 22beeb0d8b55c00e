/*
 * Parses one dungeon's story data: a list of floors, each parsed into QmaDungeonInstanceData with
 * the dungeon id, and one RewardData per difficulty present, which lists drop ids and a completion
 * state. Callers can find a floor by quest id, collect one QuestData per floor for a difficulty
 * sorted by quest id, or test whether every opened quest on every floor is cleared.
 * QmaDungeonCompleteInstanceData.Parse flattens the reward list into receipts.
 */
using System.Collections;
using System.Collections.Generic;
using QmaEnums;
using static Master;
using System;

public class QmaDungeonInstanceStoryData
{
    public class RewardData
    {
        private uint m_dungeonId = 0;

        private DungeonDifficulty m_difficulty = DungeonDifficulty.Normal;

        private List<uint> m_drop = new List<uint>();    // DropId.

        private DropCompleteState m_complete = DropCompleteState.Uncomplete;

        public uint DungeonId
        {
            get
            {
                return m_dungeonId;
            }
        }

        public DungeonDifficulty Difficulty
        {
            get
            {
                return m_difficulty;
            }
        }

        public List<uint> Drop
        {
            get
            {
                return m_drop;
            }
        }

        public DropCompleteState Complete
        {
            get
            {
                return m_complete;
            }
        }

        /// <summary>
        /// The drop key is required and read through the indexer. The complete key, by contrast, is
        /// optional and leaves the state at Uncomplete when absent.
        /// </summary>
        public void Parse( object _obj, uint _dungeonId, DungeonDifficulty _difficulty )
        {
            m_dungeonId = _dungeonId;
            m_difficulty = _difficulty;

            var tempObject = _obj as Dictionary<string, object>;
            var dropList = tempObject[ "drop" ] as IList;

            // Cleared before filling so a re-parse replaces the drop ids; each element must be a
            // map with a drop_id entry.
            m_drop.Clear();
            for ( int ii = 0; ii < dropList.Count; ++ii )
            {
                var drop = dropList[ ii ] as Dictionary<string, object>;
                m_drop.Add( uint.Parse( drop[ "drop_id" ] + string.Empty ) );
            }

            if( tempObject.ContainsKey( "complete" ) )
            {
                // The raw value goes to Enum.ToObject without the string round trip used
                // elsewhere, so it must be a boxed integer or enum value.
                m_complete = ( DropCompleteState )Enum.ToObject( typeof( DropCompleteState ), tempObject[ "complete" ] );
            }
        } // Parse()
    } // RewardData

    private uint m_dungeonId = 0;

    private List<QmaDungeonInstanceData> m_dungeonDataList = new List<QmaDungeonInstanceData>();

    private List<RewardData> m_rewardDataList = new List<RewardData>();

    public uint DungeonId
    {
        get
        {
            return m_dungeonId;
        }
    }

    public List<QmaDungeonInstanceData> DungeonDataList
    {
        get
        {
            return m_dungeonDataList;
        }
    }

    public List<RewardData> RewardDataList
    {
        get
        {
            return m_rewardDataList;
        }
    }

    public void Parse( object _obj )
    {
        var tempObject = _obj as Dictionary<string, object>;

        // dungeon_id is read first because every floor and reward entry below copies it.
        if ( tempObject.ContainsKey( "dungeon_id" ) )
        {
            m_dungeonId = uint.Parse( tempObject[ "dungeon_id" ] + string.Empty );
        }

        m_dungeonDataList.Clear();
        if ( tempObject.ContainsKey( "floor_list" ) )
        {
            var ll = tempObject[ "floor_list" ] as IList;
            for ( int ii = 0; ii < ll.Count; ++ii )
            {
                var tempData = new QmaDungeonInstanceData();
                tempData.Parse( ll[ ii ], m_dungeonId );
                m_dungeonDataList.Add( tempData );
            }      
        }

        m_rewardDataList.Clear();
        if ( tempObject.ContainsKey( "normal" ) )
        {
            var rewardData = new RewardData();
            rewardData.Parse( tempObject[ "normal" ], m_dungeonId, DungeonDifficulty.Normal );
            m_rewardDataList.Add( rewardData );
        }

        if ( tempObject.ContainsKey( "hard" ) )
        {
            var rewardData = new RewardData();
            rewardData.Parse( tempObject[ "hard" ], m_dungeonId, DungeonDifficulty.Hard );
            m_rewardDataList.Add( rewardData );
        }

        if ( tempObject.ContainsKey( "extreme" ) )
        {
            var rewardData = new RewardData();
            rewardData.Parse( tempObject[ "extreme" ], m_dungeonId, DungeonDifficulty.Extreme );
            m_rewardDataList.Add( rewardData );
        }

    } // Parse()

    /// <summary>
    /// Returns the first floor holding a QuestData with the given quest id. With no match it falls
    /// back to the first floor, and with no floors it returns a new, unparsed
    /// QmaDungeonInstanceData.
    /// </summary>
    public QmaDungeonInstanceData GetQuestData( uint _questId )
    {
        if ( m_dungeonDataList.Count == 0 )
        {
            return new QmaDungeonInstanceData();
        }

        for ( int ii = 0; ii < m_dungeonDataList.Count; ++ii )
        {
            for ( int jj = 0; jj < m_dungeonDataList[ ii ].QuestDataList.Count; ++jj )
            {
                if( _questId == m_dungeonDataList[ ii ].QuestDataList[ jj ].QuestId )
                {
                    return m_dungeonDataList[ ii ];
                }
            }
        }
        
        return m_dungeonDataList[ 0 ];
    } // GetQuestData

    /// <summary>
    /// Takes one QuestData per floor through the floor's GetQuestData fallback. A floor lacking the
    /// difficulty therefore contributes another difficulty's entry, or an empty QuestData with
    /// quest id 0 when the floor has no entries.
    /// </summary>
    public List<QmaDungeonInstanceData.QuestData> GetQuestDatasFilterdDifficulty( DungeonDifficulty difficulty )
    {
        var questDatas = DungeonDataList.ConvertAll( ( _data ) =>
        {
            return _data.GetQuestData( difficulty );
        } );

        questDatas.Sort( ( _dataA, _dataB ) =>
        {
            // The uint difference wraps before the cast; e.g. 3 - 5 gives 4294967294, which casts
            // to -2, so quest 3 sorts before quest 5.
            return (int)(_dataA.QuestId - _dataB.QuestId);
        } );

        return questDatas;
    } // GetQuestDatasFilterdDifficulty()

    /// <summary>
    /// 全てのオープンされたクエストのクリア状態の確認
    /// </summary>
    /// <returns>全てクリアならTRUE/一つでもクリアしていないクエストがあるならFALSE</returns>
    public bool IsAllClearOpendQuests()
    {
        // Returns false as soon as any floor has an opened, uncleared quest; with no floors the
        // result is true.
        for ( int ii = DungeonDataList.Count - 1; ii >= 0; --ii )
        {
            if ( !DungeonDataList[ ii ].IsAllClearOpendQuests() )
                return false; 
        }

        return true;
    } // IsAllClearOpendQuests()
}
