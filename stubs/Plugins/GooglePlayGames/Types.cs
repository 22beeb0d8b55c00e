// Stand-in for the Google Play Games plugin types that the tree's own GooglePlayGames and Com.Google interfaces name but do not declare.
namespace GooglePlayGames
{
	public class TokenClient { }
}

namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration { }
}

namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// The Google Play Games plugin's ResponseStatus has more values than the two declared here.
	/// </summary>
	public enum ResponseStatus { Success = 1, InternalError = -2 }
	public enum CommonStatusCodes { Success = 0, InternalError = 8 }
	public class PlayGamesClientConfiguration { }
	public class PlayerStats { }
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation { }
	public class TurnBasedMatch { }
}

namespace GooglePlayGames.BasicApi.Nearby
{
	public class EndpointDetails { }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public struct SavedGameMetadataUpdate { }
}

namespace GooglePlayGames.BasicApi.Video
{
	public class VideoCapabilities { }
	public class VideoCaptureState { }
}

namespace Com.Google.Android.Gms.Common.Api
{
	public class Status { }
	public class GoogleApiClient { }
	public class PendingResult<R> { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public class Stats_LoadPlayerStatsResultObject { }
}
