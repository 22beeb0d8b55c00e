/*
 * Reads one circle's identifier and its latest and latest-read comment ids from a decoded
 * key/value map. Fields whose key is absent keep their previous values, which start at zero.
 */
using System.Collections.Generic;
using QmaEnums;
using static Master;

public class QmaCircleInfoInstanceData
{
    private uint m_CircleId = 0; 

    private int m_latestCommentId = 0; 

    private int m_latestReadCommentId = 0; 

    public uint CircleId
    {
        get
        {
            return m_CircleId;
        }
    }

    public int LatestCommentId
    {
        get
        {
            return m_latestCommentId;
        }
    }

    public int LatestReadCommentId
    {
        get
        {
            return m_latestReadCommentId;
        }
    }

    public void Parse( object _obj )
    {
        var tempObject = _obj as Dictionary<string, object>;

        if (tempObject.ContainsKey("circle_id"))
        {
            // Each value is joined with an empty string before parsing, so a boxed number and a
            // numeric string both work; e.g. 42 becomes "42", then 42u.
            m_CircleId = uint.Parse(tempObject["circle_id"] + string.Empty);
        }

        if (tempObject.ContainsKey("latest_comment_id"))
        {
            m_latestCommentId = int.Parse(tempObject["latest_comment_id"] + string.Empty);
        }

        if (tempObject.ContainsKey("latest_read_comment_id"))
        {
            m_latestReadCommentId = int.Parse(tempObject["latest_read_comment_id"] + string.Empty);
        }
    } // Parse()
}
