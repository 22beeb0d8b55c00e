/*
 * Opens the game's websocket to the test server. It checks that publishes come back with their
 * variable operations applied, and that a hello from a session the server does not know leaves the
 * socket closed.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests.Server
{
	public class WebsocketTests : ServerTest
	{
		[Fact]
		public void PublishComesBackAsAnEventWithTheRoomVariables()
		{
			SignIn("Alice");
			Run(QmaWebsocketObject.CoCreateWebsocket());
			var ws = QmaWebsocketObject.GetWebsocketObject();
			Assert.True(ws.isOpen);

			var router = new QmaWsEventRouter(ws.connection, 7);
			var vars = new QmaWsVariableManager(router);
			Dictionary<string, object> got = null;
			router.AddTagEventCallback("sync", (tag, detail, data) => got = data);
			Run(router.Subscribe("room.test"));
			Assert.Equal(QmaWsSubscribeControl.State.Subscribed, router.subscribeControl.state);

			// The set operation stores hp as 10, while the event carries the published payload
			// back.
			router.Publish("sync", new Dictionary<string, object> { ["name"] = "Alice" }, new Dictionary<string, object> { ["set"] = new Dictionary<string, object> { ["hp"] = 10L } });
			Assert.True(Until(() => got != null));
			Assert.Equal("Alice", got["name"]);
			Assert.Equal(10L, vars.GetValue<long>("hp"));

			got = null;
			// The sub runs only if hp >= 10 holds; with hp at 10 it subtracts 3, leaving 7.
			router.Publish("sync", new Dictionary<string, object> { ["name"] = "Bob" }, new Dictionary<string, object> { ["if"] = new Dictionary<string, object> { ["hp"] = new Dictionary<string, object> { [">="] = 10L } }, ["sub"] = new Dictionary<string, object> { ["hp"] = 3L } });
			Assert.True(Until(() => got != null));
			Assert.Equal(7L, vars.GetValue<long>("hp"));
		}

		[Fact]
		public void HelloWithAnotherSessionIsAborted()
		{
			SignIn();
			// Emptying the session table makes the signed-in session unknown, so the connection
			// does not stay open.
			Server.State.BySsid.Clear();
			Run(QmaWebsocketObject.CoCreateWebsocket());
			Assert.False(QmaWebsocketObject.GetWebsocketObject().isOpen);
		}
	}
}
