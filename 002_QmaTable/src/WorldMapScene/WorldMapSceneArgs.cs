/*
 * Defines default-open settings for the world map scene and static result fields. Result.Init
 * resets the result to stage play, quest 0 and normal difficulty.
 */
namespace WorldMapScene
{
	public class SceneArgs
	{
		public bool bDefaultOpen = false;
		public uint defaultOpenQuestId = 0;
		public QmaEnums.DungeonDifficulty defaultOpenTab = QmaEnums.DungeonDifficulty.Normal;
	}

	public static class Result
	{
		public static MyPage.NextScene nextScene;
		public static uint questId;
		public static QmaEnums.DungeonDifficulty difficulty;

		public static void Init()
		{
			nextScene = MyPage.NextScene.StagePlay;
			questId = 0;
			difficulty = QmaEnums.DungeonDifficulty.Normal;
		}
	}
}
