/*
 * Declares the callback that receives a turn-based match and an auto-launch flag.
 */
namespace GooglePlayGames.BasicApi.Multiplayer
{

    public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}
