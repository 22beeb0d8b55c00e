using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.GamePlay
{
	public class ScratchTests : GamePlayTest
	{
		readonly ITestOutputHelper o;
		public ScratchTests(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void Scratch()
		{
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			try { Until(() => UnityPlayer.Host.Scenes.Contains("load BattleStd"), 20); }
			finally
			{
				o.WriteLine(string.Join(",", UnityPlayer.Host.Scenes));
				o.WriteLine(string.Join(",", UnityPlayer.Host.Requests));
				o.WriteLine(string.Join("\n", Logs.TakeLast(20)));
				o.WriteLine(string.Join("\n", UnityPlayer.Host.Waiting()));
			}
		}
	}
}
