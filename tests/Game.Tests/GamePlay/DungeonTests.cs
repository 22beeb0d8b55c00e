using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class DungeonTests : GamePlayTest
	{
		[Fact]
		public void StagePlay_StartsAndCreatesTheDungeon_ThenOpensGamePlay()
		{
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => Find<GamePlayScene>() != null && Find<GamePlayScene>().isInitEnd, 60);
			Assert.Equal(new[] { "dungeon.Start", "dungeon.Create" }, Sent.Where(s => s.StartsWith("dungeon.")));
		}
	}
}
