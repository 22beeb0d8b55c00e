using Xunit;

namespace Game.Tests.Data
{
	public class EventRoomTests : Game.Tests.GamePlay.GamePlayTest
	{
		/// <summary>
		/// A weekday quest's rooms come from the server with the events their event groups draw; the event each room
		/// holds has the type the dungeon play switches on to pick its battle scene (GamePlayScene.cs:1469), and the
		/// script event names its script.
		/// </summary>
		[Fact]
		public void WeekdayQuest_RoomsHoldTheirEvents_OfTheTypesThePlaySwitchesOn()
		{
			WorldMapScene.Result.questId = 1010;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => UnityPlayer.Host.Scenes.Contains("load GamePlayStage"));
			var rooms = Get<QmaDungeonRoomInstanceData>(Find<GamePlayScene>(), "m_RoomInfo");
			var tarai = Master.DungeonEventAccessor.Find(rooms.GetRoom(1).ChallengeEvent.EventId);
			var script = Master.DungeonEventAccessor.Find(rooms.GetRoom(2).ChallengeEvent.EventId);
			Assert.Equal(QmaEnums.DungeonEventType.Tarai, tarai.event_type);
			Assert.Equal(QmaEnums.DungeonEventType.Script, script.event_type);
			Assert.Equal("EventScript_0001.txt", script.extra);
			Assert.Null(rooms.GetRoom(3).ChallengeEvent);
		}
	}
}
