/// <summary>
/// バトル復帰情報.
/// </summary>
public class BattleResumeInfo
{
  public bool isResumption;
  public string key;
  public uint idQuest;
  public QmaEnums.DungeonDifficulty difficulty;
  public QmaEnums.DungeonResumeStatus resumeStep;
  /// <summary>
  /// Null unless the player chose to resume and the local save loaded.
  /// </summary>
  public BattleResumeData resumeData;
}
