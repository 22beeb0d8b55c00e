/*
 * Base for multiplayer tests: the constructor clears the circle info cache, Player signs in and
 * loads user data, and Channel opens the websocket before making a channel on it.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Server;

namespace Game.Tests.Multi
{
	public abstract class MultiTest : ServerTest
	{
		protected MultiTest() { ResponseCacheBase<CircleInfoCache>.Clean(); }

		protected new void Player(string name)
		{
			SignIn(name);
			Send(f => GameRequest.User.GetUserData(f, null, null));
		}

		protected QmaWsChannelObject Channel(string name = "channel")
		{
			Run(QmaWebsocketObject.CoCreateWebsocket());
			return QmaWsChannelObject.Create(QmaWebsocketObject.GetWebsocketObject(), name);
		}

		protected GameServer.PlayerState Me => Server.State.Players.Values.Last();
	}
}
