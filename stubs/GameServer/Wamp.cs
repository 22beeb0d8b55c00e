// Stand-in for the game's WAMP websocket server: sessions, calls, topics and the room variables of each topic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MiniJSON;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServer
{
	public sealed class Room
	{
		public readonly string Topic;
		public readonly QmaWsVariableManager Vars = new QmaWsVariableManager(new QmaWsEventRouter(null, 0));
		public readonly Dictionary<long, WampSession> Subscribers = new Dictionary<long, WampSession>();
		public Dictionary<string, object> Variables => Vars.values;
		public IEnumerable<PlayerState> Members => Subscribers.Values.Select(s => s.Player).Distinct();
		internal string SentMembers = "";
		public Room(string topic) { Topic = topic; }
	}

	public sealed class Wamp : IDisposable
	{
		const int HELLO = 1, WELCOME = 2, ABORT = 3, GOODBYE = 6, ERROR = 8, PUBLISH = 16, SUBSCRIBE = 32, SUBSCRIBED = 33,
			UNSUBSCRIBE = 34, UNSUBSCRIBED = 35, EVENT = 36, CALL = 48, RESULT = 50;
		readonly WebSocketServer ws;
		readonly StandInServer server;
		readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		readonly List<Action> afterResult = new List<Action>();
		long lastId;
		public readonly string Url;
		public event Action<WampSession> SessionClosed;

		public Wamp(StandInServer server, int port)
		{
			this.server = server;
			Url = "ws://127.0.0.1:" + port + "/";
			ws = new WebSocketServer(IPAddress.Loopback, port, false);
			ws.Log.Output = (d, f) => { };
			ws.AddWebSocketService<WampSession>("/", () => new WampSession(this));
			ws.Start();
		}

		internal long NewId() => ++lastId;
		object Sync => server.State;

		public Room Room(string topic)
		{
			if (!rooms.TryGetValue(topic, out var r)) rooms[topic] = r = new Room(topic);
			return r;
		}

		public IEnumerable<Room> Rooms => rooms.Values;

		public void AfterResult(Action a) => afterResult.Add(a);

		public void Publish(string topic, IList args, Dictionary<string, object> kw, object var = null)
		{
			var room = Room(topic);
			if (var != null) room.Vars.OfflineControl(var);
			long pubId = NewId();
			var members = room.Members.Where(p => p != null).Select(p => p.PlayerId).ToList();
			var details = new Dictionary<string, object> { ["topic"] = topic, ["var"] = room.Variables };
			if (string.Join(",", members) != room.SentMembers)
			{
				details["members"] = members.Select(id => (object)new Dictionary<string, object> { ["player_id"] = id }).ToList();
				room.SentMembers = string.Join(",", members);
			}
			foreach (var s in room.Subscribers.ToList())
				s.Value.SendMessage(new List<object> { EVENT, s.Key, pubId, details, args ?? new List<object>(), kw ?? new Dictionary<string, object>() });
		}

		internal void Receive(WampSession s, List<object> m)
		{
			lock (Sync)
			{
				server.Write("ws <- " + Json.Serialize(m));
				int type = Convert.ToInt32(m[0]);
				object id = m.Count > 1 ? m[1] : 0L;
				switch (type)
				{
					case HELLO:
						var d = m.Count > 2 ? m[2] as Dictionary<string, object> : null;
						string ssid = d != null && d.TryGetValue("ssid", out var v) ? v as string : null;
						if (string.IsNullOrEmpty(ssid) || !server.State.BySsid.TryGetValue(ssid, out var player))
						{
							s.SendMessage(new List<object> { ABORT, new Dictionary<string, object>(), "wamp.error.not_authorized" });
							return;
						}
						s.Ssid = ssid; s.Player = player; s.SessionId = NewId();
						s.SendMessage(new List<object> { WELCOME, s.SessionId, new Dictionary<string, object> { ["ssid"] = ssid } });
						return;
					case GOODBYE:
						s.SendMessage(new List<object> { GOODBYE, new Dictionary<string, object>(), "wamp.close.goodbye_and_out" });
						Leave(s);
						return;
				}
				if (s.Player == null)
				{
					s.SendMessage(new List<object> { ABORT, new Dictionary<string, object>(), "wamp.error.no_session" });
					return;
				}
				switch (type)
				{
					case CALL:
						string proc = m[3] as string;
						if (Commands.Find(proc) == null)
						{
							s.SendMessage(new List<object> { ERROR, CALL, id, new Dictionary<string, object>(), "wamp.error.no_such_procedure" });
							return;
						}
						var request = new Dictionary<string, object> { ["command_name"] = proc, ["params"] = m.Count > 5 ? m[5] : null };
						s.SendMessage(new List<object> { RESULT, id, new Dictionary<string, object>(), new List<object>(), Commands.Run(server, request, s) });
						foreach (var a in afterResult.ToList()) a();
						afterResult.Clear();
						return;
					case SUBSCRIBE:
						s.SendMessage(new List<object> { SUBSCRIBED, id, s.Subscribe(m[3] as string) });
						return;
					case UNSUBSCRIBE:
						long sub = Convert.ToInt64(m[2]);
						if (!s.Subscriptions.Remove(sub, out var topic))
						{
							s.SendMessage(new List<object> { ERROR, UNSUBSCRIBE, id, new Dictionary<string, object>(), "wamp.error.no_such_subscription" });
							return;
						}
						Room(topic).Subscribers.Remove(sub);
						s.SendMessage(new List<object> { UNSUBSCRIBED, id });
						return;
					case PUBLISH:
						var options = m[2] as Dictionary<string, object>;
						try
						{
							Publish(m[3] as string, m.Count > 4 ? m[4] as IList : null, m.Count > 5 ? m[5] as Dictionary<string, object> : null,
								options != null && options.TryGetValue("var", out var ops) ? ops : null);
						}
						catch (Exception e)
						{
							s.SendMessage(new List<object> { ERROR, PUBLISH, id, new Dictionary<string, object>(), "wamp.error.invalid_argument", new List<object> { e.Message } });
						}
						return;
				}
			}
		}

		internal long Subscribe(WampSession s, string topic)
		{
			long sub = NewId();
			s.Subscriptions[sub] = topic;
			Room(topic).Subscribers[sub] = s;
			return sub;
		}

		internal void Leave(WampSession s)
		{
			lock (Sync)
			{
				foreach (var sub in s.Subscriptions) Room(sub.Value).Subscribers.Remove(sub.Key);
				s.Subscriptions.Clear();
				if (s.Player != null) SessionClosed?.Invoke(s);
			}
		}

		public void Dispose()
		{
			try { ws.Stop(); } catch (Exception) { }
		}
	}

	public sealed class WampSession : WebSocketBehavior
	{
		readonly Wamp wamp;
		public string Ssid;
		public PlayerState Player;
		public long SessionId;
		public readonly Dictionary<long, string> Subscriptions = new Dictionary<long, string>();

		public WampSession(Wamp wamp) { this.wamp = wamp; }

		public long Subscribe(string topic) => wamp.Subscribe(this, topic);

		public void SendMessage(IList message)
		{
			if (State == WebSocketState.Open) Send(new Crypt().Encrypt(Json.Serialize(message)));
		}

		protected override void OnMessage(MessageEventArgs e)
		{
			byte[] data = e.RawData;
			if (Json.Deserialize(new Crypt().Decrypt(ref data)) is List<object> m && m.Count > 0) wamp.Receive(this, m);
		}

		protected override void OnClose(CloseEventArgs e) => wamp.Leave(this);
	}
}
