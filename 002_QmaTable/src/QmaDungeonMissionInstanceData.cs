/*
 * Parses one dungeon mission's number, title and clear flag. It then finds the mission detail by
 * quest id, difficulty and mission number, and the reward list by that detail's reward id.
 */
using System.Collections.Generic;
using QmaEnums;
using static Master;

public class QmaDungeonMissionInstanceData
{
    private uint m_no = 0;

    private string m_title = string.Empty;

    private bool m_clear = false;

    private QmaTableTypes.DungeonMissionDetail m_missionDetail = new QmaTableTypes.DungeonMissionDetail();

    private List<QmaTableTypes.DungeonRewardDetail> m_rewardDetailList = new List<QmaTableTypes.DungeonRewardDetail>();

    public uint No
    {
        get
        {
            return m_no;
        }
    }

    public string Title
    {
        get
        {
            return m_title;
        }
    }

    public bool Clear
    {
        get
        {
            return m_clear;
        }
    }

    public QmaTableTypes.DungeonMissionDetail Detail
    {
        get
        {
            return m_missionDetail;
        }
    }

    public List<QmaTableTypes.DungeonRewardDetail> RewardDetailList
    {
        get
        {
            return m_rewardDetailList;
        }
    }


    public void Parse( object _obj, uint _questId, DungeonDifficulty _difficulty )
    {
        var tempObject = _obj as Dictionary<string, object>;

        if( tempObject.ContainsKey("no") )
        {
            m_no = uint.Parse( tempObject[ "no" ] + string.Empty );
        }

        if ( tempObject.ContainsKey( "title" ) )
        {
            // Joining with an empty string turns a null value into an empty string rather than
            // null.
            m_title = tempObject[ "title" ] + string.Empty;
        }

        if ( tempObject.ContainsKey( "clear" ) )
        {
            m_clear = ( 0 == uint.Parse( tempObject[ "clear" ] + string.Empty ) ) ? ( false ) : ( true );
        }

        // Runs after no is parsed because the lookup is keyed on it; a missing no key leaves the
        // previous number, which is zero on a new instance. The reward list depends on this
        // detail, so the two lookups must stay in this order.
        m_missionDetail = DungeonMissionAccessor.Find( _questId, _difficulty, m_no );
        m_rewardDetailList = DungeonRewardAccessor.FindRewardList( m_missionDetail.reward_id );
    } // Parse()
}
