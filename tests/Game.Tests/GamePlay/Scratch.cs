using Xunit;
namespace Game.Tests.GamePlay
{
	public class ScratchTests : GamePlayTest
	{
		[Fact]
		public void Scratch()
		{
			var r = Send(f => GameRequest.Dungeon.Start(1, QmaEnums.DungeonDifficulty.Normal, f, null, f));
			Assert.Fail(MiniJSON.Json.Serialize(r.Response));
		}
	}
}
