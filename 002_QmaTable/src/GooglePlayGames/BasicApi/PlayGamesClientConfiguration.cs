/*
 * Declares the invitation callback and the leaderboard option enums. Their explicit values do not
 * follow declaration order: TopScores is 1 and PlayerCentered 2, while Daily is 1, Weekly 2 and
 * AllTime 3.
 */
namespace GooglePlayGames.BasicApi
{
    using GooglePlayGames.BasicApi.Multiplayer;
    using GooglePlayGames.BasicApi.Quests;
    using GooglePlayGames.BasicApi.SavedGame;
    using GooglePlayGames.BasicApi.Video;
    using UnityEngine;

    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    public enum LeaderboardCollection
    {
        Public = 1,
        Social = 2
    }

    public enum LeaderboardStart
    {
        PlayerCentered = 2,
        TopScores = 1
    }

    public enum LeaderboardTimeSpan
    {
        AllTime = 3,
        Daily = 1,
        Weekly = 2
    }
}
