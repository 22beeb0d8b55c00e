/*
 * Integer codes for WAMP message types used by this client. In WAMP, each message is a JSON array
 * whose first element is one of these codes. Requests and replies pair up by number, for example
 * CALL 48 with RESULT 50, and SUBSCRIBE 32 with SUBSCRIBED 33.
 */
using UnityEngine;

/// <summary>
/// WAMPプロトコル用定義
/// </summary>
public class QmaWampDef
{
    /// <summary>
    /// static readonly rather than const, so the values are read at run time and cannot be used as
    /// switch case labels.
    /// </summary>
    public static readonly int MSG_HELLO           = 1;
    public static readonly int MSG_WELCOME         = 2;
    public static readonly int MSG_ABORT           = 3;
    public static readonly int MSG_GOODBYE         = 6;
    public static readonly int MSG_ERROR           = 8;
    public static readonly int MSG_PUBLISH         = 16;
    public static readonly int MSG_PUBLISHED       = 17;
    public static readonly int MSG_SUBSCRIBE       = 32;
    public static readonly int MSG_SUBSCRIBED      = 33;
    public static readonly int MSG_UNSUBSCRIBE     = 34;
    public static readonly int MSG_UNSUBSCRIBED    = 35;
    public static readonly int MSG_EVENT           = 36;
    public static readonly int MSG_CALL            = 48;
    public static readonly int MSG_RESULT          = 50;
    public static readonly int MSG_REGISTER        = 64;
    public static readonly int MSG_REGISTERED      = 65;
    public static readonly int MSG_UNREGISTER      = 66;
    public static readonly int MSG_UNREGISTERED    = 67;
    public static readonly int MSG_INVOCATION      = 68;
    public static readonly int MSG_YIELD           = 70;
}
