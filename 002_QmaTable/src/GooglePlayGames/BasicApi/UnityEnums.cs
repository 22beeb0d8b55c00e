/*
 * Declares the data-source, popup gravity and video capture enums. ReadCacheOrNetwork is zero, so
 * it is the default value of any DataSource field; every video enum uses -1 for Unknown.
 */
namespace GooglePlayGames.BasicApi
{
    using System.Runtime.CompilerServices;

    public enum DataSource
    {
        ReadCacheOrNetwork = 0,
        ReadNetworkOnly = 1
    }

    public enum Gravity
    {
        BOTTOM = 80,
        CENTER_HORIZONTAL = 1,
        LEFT = 3,
        RIGHT = 5,
        TOP = 0x30
    }

    public enum VideoCaptureMode
    {
        File = 0,
        Stream = 1,
        Unknown = -1
    }

    public enum VideoCaptureOverlayState
    {
        Dismissed = 4,
        Shown = 1,
        Started = 2,
        Stopped = 3,
        Unknown = -1
    }

    public enum VideoQualityLevel
    {
        FullHD = 3,
        HD = 1,
        SD = 0,
        Unknown = -1,
        XHD = 2
    }
}
