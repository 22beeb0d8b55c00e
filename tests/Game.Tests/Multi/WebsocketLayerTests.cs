/*
 * Drives the client's websocket channel against the server. Entered signs a player in, builds a
 * channel with a game control module and runs the entry call. After that, syncs that carry
 * variable operations change both the local variable manager and the server room's variables. The
 * other tests dispose the server and check that the channel drops into local mode. There,
 * publishes reach their own tag callbacks and their operations apply to local variables.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Multi
{
	public class WebsocketLayerTests : MultiTest
	{
		/// <summary>
		/// Builds one variable operation: for example, Var("sub", "hp", 10) gives { sub: { hp: 10 }
		/// }.
		/// </summary>
		static Dictionary<string, object> Var(string op, string name, long v) => new Dictionary<string, object> { [op] = new Dictionary<string, object> { [name] = v } };

		(QmaWsChannelObject, QmaWsGameControl) Entered()
		{
			Player("Alice");
			var channel = Channel();
			var gc = QmaWsGameControl.AddModule(channel);
			var entry = new CoroutineOutParameter<QmaWsCallControl.CallResult>();
			Run(channel.eventRouter.CallEntry((QmaEnums.CharaId)1, 0, entry));
			Assert.False(entry.output.isError);
			return (channel, gc);
		}

		[Fact]
		public void EntryCallSubscribesAndSyncWithVarChangesTheRoomVariables()
		{
			var (channel, gc) = Entered();
			Assert.Equal(QmaWsSubscribeControl.State.Subscribed, channel.eventRouter.subscribeControl.state);
			Assert.Equal(Server.Wamp.Rooms.Single(r => r.Subscribers.Count > 0).Topic, channel.eventRouter.subscribeControl.topic);

			Run(gc.CoSendSyncAndWait("Load", Var("set", QmaWsVarName.GamePlay.PartyHp, 100), false));
			Assert.Equal(100L, gc.variableManager.GetValue<long>(QmaWsVarName.GamePlay.PartyHp));
			Assert.Equal(new[] { channel.memberList.myId }, channel.memberList.memberList.Select(m => m.id));

			Run(gc.CoSendSyncAndWait("Load", Var("sub", QmaWsVarName.GamePlay.PartyHp, 30), false));
			// Setting 100 and then subtracting 30 leaves 70, both locally and in the server's
			// room.
			Assert.Equal(70L, gc.variableManager.GetValue<long>(QmaWsVarName.GamePlay.PartyHp));
			Assert.Equal(70L, Server.Wamp.Room(channel.eventRouter.subscribeControl.topic).Variables[QmaWsVarName.GamePlay.PartyHp]);
		}

		[Fact]
		public void DroppedConnectionGoesOfflineAndPublishesLoopBackThroughTheLocalVariables()
		{
			var (channel, gc) = Entered();
			Run(gc.CoSendSyncAndWait("Load", Var("set", "hp", 100), false));
			var got = new List<object>();
			channel.eventRouter.AddTagEventCallback("battle_multi_action", (tag, detail, data) => got.Add(data["id"]));

			Server.Wamp.Dispose();
			Assert.True(Until(() => !channel.socket.isOpen));
			Assert.False(channel.socket.isLocalMode);
			channel.eventRouter.Publish("battle_multi_action", new QmaHashtable { ["id"] = "lost" }, Var("sub", "hp", 10));
			// A publish made after the socket has closed but before local mode starts is not
			// delivered at once.
			Assert.Empty(got);

			Assert.True(Until(() => got.Count == 1));
			Assert.True(channel.socket.isLocalMode);
			// Once local mode is on, the held publish arrives and its operation applies: 100 - 10
			// = 90.
			Assert.Equal(90L, gc.variableManager.GetValue<long>("hp"));

			channel.eventRouter.Publish("battle_multi_action", new QmaHashtable { ["id"] = "local" }, Var("sub", "hp", 25));
			// In local mode, delivery happens at once: 90 - 25 = 65.
			Assert.Equal(new object[] { "lost", "local" }, got);
			Assert.Equal(65L, gc.variableManager.GetValue<long>("hp"));
			// In local mode, a sync counts as finished even for a name that was never sent.
			Assert.True(gc.IsSyncFinish("never sent"));
		}

		[Fact]
		public void APublishTheServerRefuses_LeavesNoEchoedPublishToReplayWhenTheConnectionDrops()
		{
			var (channel, gc) = Entered();
			Run(gc.CoSendSyncAndWait("Load", Var("set", "hp", 100), false));
			var got = new List<object>();
			channel.eventRouter.AddTagEventCallback("battle_multi_action", (tag, detail, data) => got.Add(data["id"]));
			channel.eventRouter.Publish("battle_multi_action", new QmaHashtable { ["id"] = "refused" }, Var("sub", "mp", 10));
			channel.eventRouter.Publish("battle_multi_action", new QmaHashtable { ["id"] = "hit" }, Var("sub", "hp", 10));
			// Only "hit" comes back before the drop; the publish on mp never reaches its callback.
			Assert.True(Until(() => got.Count == 1));

			Server.Wamp.Dispose();
			Assert.True(Until(() => Get<bool>(gc, "m_bLocal")));
			// The private m_bLocal field is read by reflection. After it turns on, the refused
			// publish is still not replayed and hp stays at 90.
			Assert.Equal(new object[] { "hit" }, got);
			Assert.Equal(90L, gc.variableManager.GetValue<long>("hp"));
		}
	}
}
