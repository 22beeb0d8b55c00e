/*
 * Tracks drop-completion state per dungeon and difficulty. Parse flattens the reward entries of a
 * list of story records into Receipt objects. Get, ExistsComplete and Update then search that flat
 * list by dungeon id, and also by difficulty where one is given. A dungeon and difficulty pair
 * with no receipt reads as Uncomplete.
 */
using System.Collections.Generic;
using QmaEnums;

public class QmaDungeonCompleteInstanceData
{
    /// <summary>
    /// One completion record keyed by dungeon id and difficulty; only State can be written after
    /// Parse, which Update relies on.
    /// </summary>
    public class Receipt
    {
        private uint m_dungeonId = 0;

        private DungeonDifficulty m_difficulty = DungeonDifficulty.Normal;

        private DropCompleteState m_state = DropCompleteState.Uncomplete;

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

        public DropCompleteState State
        {
            get
            {
                return m_state;
            }

            set
            {
                m_state = value;
            }
        }

        public void Parse( uint _dungeonId, DungeonDifficulty _difficulty, DropCompleteState _complete )
        {
            m_dungeonId = _dungeonId;
            m_difficulty = _difficulty;
            m_state = _complete;
        }
    } // Receipt

    private List<Receipt> m_dropComplete = new List<Receipt>();

    public List<Receipt> DropComplete
    {
        get
        {
            return m_dropComplete;
        }
    }

    /// <summary>
    /// Receipts are appended without clearing the list first, so calling Parse twice keeps the
    /// earlier receipts, and the lookups below find those first.
    /// </summary>
    public void Parse( List<QmaDungeonInstanceStoryData> _list )
    {
        for ( int ii = 0; ii < _list.Count; ++ii )
        {
            for ( int nn = 0; nn < _list[ ii ].RewardDataList.Count; ++nn )
            {
                var temp = new Receipt();
                temp.Parse( _list[ ii ].RewardDataList[ nn ].DungeonId, _list[ ii ].RewardDataList[ nn ].Difficulty, _list[ ii ].RewardDataList[ nn ].Complete );
                m_dropComplete.Add( temp );
            }
        }
    } // Parse()

    public DropCompleteState Get( uint _dungeonId, DungeonDifficulty _difficulty )
    {
        var tempData = m_dropComplete.Find( data => { return _dungeonId == data.DungeonId && _difficulty == data.Difficulty; } );
        
        if ( null == tempData )
        {
            return DropCompleteState.Uncomplete;
        }

        return tempData.State;
    } // Get()

    /// <summary>
    /// True when any difficulty of the dungeon is Complete; e.g. Normal Uncomplete plus Hard
    /// Complete gives true.
    /// </summary>
    public bool ExistsComplete( uint _dungeonId )
    {
        var temp = m_dropComplete.FindAll( data => { return _dungeonId == data.DungeonId; } );
        var complete = temp.Exists( data => { return DropCompleteState.Complete == data.State; } );
        return complete;
    } // ExistsComplete()

    /// <summary>
    /// Changes only the first receipt that matches both keys; if none matches, nothing is added and
    /// the call has no effect.
    /// </summary>
    public void Update( uint _dungeonId, DungeonDifficulty _difficulty, DropCompleteState _state )
    {
        for ( int ii = 0; ii < m_dropComplete.Count; ++ii )
        {
            if ( _dungeonId == m_dropComplete[ ii ].DungeonId && _difficulty == m_dropComplete[ ii ].Difficulty )
            {
                m_dropComplete[ ii ].State = _state;
                break;
            }
        }
    }
}
