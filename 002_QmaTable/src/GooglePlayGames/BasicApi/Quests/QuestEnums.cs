/*
 * Numbers quest milestone states, quest states and the outcomes of accepting a quest or claiming a
 * milestone. Both status enums use 0 for success and share values 1 to 4 for the same failures;
 * only 5 and 6 differ between them.
 */
namespace GooglePlayGames.BasicApi.Quests
{
    public enum MilestoneState
    {
        NotStarted = 1,
        NotCompleted = 2,
        CompletedNotClaimed = 3,
        Claimed = 4
    }

    public enum QuestAcceptStatus
    {
        Success = 0,
        BadInput = 1,
        InternalError = 2,
        NotAuthorized = 3,
        Timeout = 4,
        QuestNoLongerAvailable = 5,
        QuestNotStarted = 6
    }

    public enum QuestClaimMilestoneStatus
    {
        Success = 0,
        BadInput = 1,
        InternalError = 2,
        NotAuthorized = 3,
        Timeout = 4,
        MilestoneAlreadyClaimed = 5,
        MilestoneClaimFailed = 6
    }

    public enum QuestState
    {
        Accepted = 3,
        Completed = 4,
        Expired = 5,
        Failed = 6,
        Open = 2,
        Upcoming = 1
    }
}
