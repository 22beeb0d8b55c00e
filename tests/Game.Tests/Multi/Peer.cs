/*
 * Another player's client for multi-player tests. The constructor adds a PlayerState to the
 * server's shared state and opens a websocket to its socket URL. It then sends a first frame that
 * carries the name as ssid. Every frame goes out as a JSON list encrypted by Crypt; every frame
 * that comes in is decrypted, parsed, appended to Got and handed to Echo. Call and Publish share
 * one counter, so frame ids rise across both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;

namespace Game.Tests.Multi
{
	/// <summary>Another player's client on the stand-in's websocket, speaking the game's framing.</summary>
	public sealed class Peer : IDisposable
	{
		readonly WebSocketSharp.WebSocket ws;
		public readonly List<List<object>> Got = new List<List<object>>();
		public readonly PlayerState Player;
		/// <summary>
		/// Counts the sync frames heard for each (name, sender id) pair, while said holds, for each
		/// name, the highest count already answered.
		/// </summary>
		readonly Dictionary<(string name, string id), int> heard = new Dictionary<(string, string), int>();
		readonly Dictionary<string, int> said = new Dictionary<string, int>();
		long id;
		/// <summary>When set, the peer answers each sync another member sends with its own, as a client following the same steps does.</summary>
		public bool EchoSyncs;

		public Peer(StandInServer server, string name)
		{
			Player = new PlayerState { PlayerId = server.State.NewId(), Name = name, Ssid = name };
			lock (server.State) { server.State.Players[Player.PlayerId] = Player; server.State.BySsid[name] = Player; }
			ws = new WebSocketSharp.WebSocket(server.SocketUrl);
			// This runs on the socket's receive callback, so Got is locked both here and in
			// Result, which the test thread calls.
			ws.OnMessage += (s, e) => { var d = e.RawData; var m = MiniJSON.Json.Deserialize(new Crypt().Decrypt(ref d)) as List<object>; lock (Got) Got.Add(m); Echo(m); };
			ws.Connect();
			Send(1L, "", new Dictionary<string, object> { ["ssid"] = name });
		}

		public void Send(params object[] m) => ws.Send(new Crypt().Encrypt(MiniJSON.Json.Serialize(m.ToList())));

		public void Call(string proc, Dictionary<string, object> kw = null) => Send(48L, ++id, new Dictionary<string, object>(), proc, new List<object>(), kw ?? new Dictionary<string, object>());

		public void Publish(string topic, string tag, object data, object var = null) =>
			Send(16L, ++id, var == null ? new Dictionary<string, object>() : new Dictionary<string, object> { ["var"] = var }, topic, new List<object>(), new Dictionary<string, object> { ["uid"] = Player.PlayerId, ["iid"] = 1L, ["seq"] = id, ["tag"] = tag, ["data"] = data });

		void Echo(List<object> m)
		{
			if (!EchoSyncs || Convert.ToInt64(m[0]) != 36 || !(m[5] is Dictionary<string, object> kw) || !Equals(kw.GetValueOrDefault("tag"), "sync")) return;
			var data = (Dictionary<string, object>)kw["data"];
			var name = (string)data["name"];
			var key = (name, data["id"].ToString());
			// The peer's own syncs are skipped. A name is answered once per round however many
			// members send it: if members 2 and 3 both send "Load", (Load,2) reaches 1, which is
			// more than said's 0, so it is answered and said becomes 1; (Load,3) then reaches only
			// 1 and is skipped; the next "Load" from 2 reaches 2 and is answered again.
			if (key.Item2 == Player.PlayerId.ToString()) return;
			heard[key] = heard.GetValueOrDefault(key) + 1;
			if (heard[key] <= said.GetValueOrDefault(name)) return;
			said[name] = heard[key];
			// The reply goes to the topic named in the map at element 3 of the incoming frame.
			Publish((string)((Dictionary<string, object>)m[3])["topic"], "sync", new Dictionary<string, object> { ["id"] = Player.PlayerId.ToString(), ["name"] = name });
		}

		public Dictionary<string, object> Result(string key)
		{
			// Scans the frames of type 50 and returns the result map of the latest one that holds
			// key, or null when none does.
			lock (Got) return Got.Where(m => Convert.ToInt64(m[0]) == 50).Select(m => (m[4] as Dictionary<string, object>)["result"] as Dictionary<string, object>).LastOrDefault(r => r != null && r.ContainsKey(key));
		}

		public void Dispose() => ws.Close();
	}
}
