/// <summary>
/// ローカルプッシュ通知で管理しているIDです
/// </summary>
public enum LocalNotificationID : int
{
    /// <summary>
    /// ハート回復待ち
    /// </summary>
    WaitingForRecoveryHeart = 1,
};
