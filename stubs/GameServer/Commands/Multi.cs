// Stand-in for the game server's multi.* procedures: matching rooms over the websocket, computer players for empty slots, the shared dungeon.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public sealed class MultiRoom
	{
		public string Topic;
		public long FragmentsId, Status = (long)QmaEnums.MultiRoomStatus.Created, HostId;
		public readonly List<(PlayerState Player, long CharaId)> Members = new List<(PlayerState, long)>();
		public Dictionary<string, object> Dungeon, Deck;
		public string Key;
	}

	public partial class ServerState
	{
		public readonly List<MultiRoom> MultiRooms = new List<MultiRoom>();
		public int ComFillSeconds = 20;
		internal bool MultiHooked;
	}

	static class MultiCommands
	{
		const int MaxMember = 4;
		static long N(Dictionary<string, object> d, string k) => MasterRows.N(d, k);

		static MultiRoom RoomOf(Call c, PlayerState p) => c.State.MultiRooms.FirstOrDefault(r => r.Members.Any(m => m.Player == p));

		static void Send(Call c, MultiRoom r, Dictionary<string, object> kw) => c.Server.Wamp.Publish(r.Topic, null, kw);

		static Dictionary<string, object> Players(MultiRoom r) => new Dictionary<string, object>
		{
			["connect_players"] = r.Members.Select(m => (object)m.Player.PlayerId.ToString()).ToList(), ["host_id"] = r.HostId.ToString(),
		};

		static void Hook(Call c)
		{
			if (c.State.MultiHooked) return;
			c.State.MultiHooked = true;
			var server = c.Server;
			server.Wamp.SessionClosed += s => Remove(new Call { Server = server, State = server.State, Player = s.Player }, s.Player);
		}

		static void Remove(Call c, PlayerState p)
		{
			var r = RoomOf(c, p);
			if (r == null) return;
			r.Members.RemoveAll(m => m.Player == p);
			var room = c.Server.Wamp.Room(r.Topic);
			foreach (var sub in room.Subscribers.Where(s => s.Value.Player == p).Select(s => s.Key).ToList())
			{
				room.Subscribers[sub].Subscriptions.Remove(sub);
				room.Subscribers.Remove(sub);
			}
			if (r.Members.Count == 0) { c.State.MultiRooms.Remove(r); return; }
			if (r.HostId == p.PlayerId) r.HostId = r.Members[0].Player.PlayerId;
			var kw = Players(r);
			kw["exit_player_id"] = p.PlayerId.ToString();
			Send(c, r, kw);
		}

		static MultiRoom Host(Call c)
		{
			var r = RoomOf(c, c.NeedPlayer()) ?? throw new CommandError("400", "MLT-002", "not in a room");
			if (r.HostId != c.Player.PlayerId) throw new CommandError("400", "MLT-003", "not the host");
			return r;
		}

		[Command("multi.Entry")]
		static object Entry(Call c)
		{
			var p = c.NeedPlayer();
			if (c.Session == null) throw new CommandError("400", "MLT-001", "entry needs the websocket");
			Hook(c);
			Remove(c, p);
			long frag = c.Long("fragments_id");
			var r = c.State.MultiRooms.FirstOrDefault(x => x.Status == (long)QmaEnums.MultiRoomStatus.Created && x.FragmentsId == frag && x.Members.Count < MaxMember);
			if (r == null)
				c.State.MultiRooms.Add(r = new MultiRoom { Topic = "multi.room." + ServerState.NewKey(), FragmentsId = frag, HostId = p.PlayerId });
			r.Members.Add((p, c.Long("chara_id")));
			long sub = c.Session.Subscribe(r.Topic);
			var kw = Players(r);
			if (r.Members.Count == MaxMember) { r.Status = (long)QmaEnums.MultiRoomStatus.MatchingEnd; kw["room_status"] = (long)QmaEnums.MultiRoomStatus.MatchingEnd; }
			c.Server.Wamp.AfterResult(() => Send(c, r, kw));
			return new Dictionary<string, object> { ["topic"] = r.Topic, ["subscribed"] = new Dictionary<string, object> { [r.Topic] = sub }, ["host_id"] = r.HostId.ToString() };
		}

		[Command("multi.ExitRoom")]
		static object ExitRoom(Call c)
		{
			Remove(c, c.NeedPlayer());
			return new Dictionary<string, object>();
		}

		[Command("multi.Disconnect")]
		static object Disconnect(Call c)
		{
			c.NeedPlayer();
			var p = c.State.Find(c.Long("player_id"));
			if (p != null) Remove(c, p);
			return new Dictionary<string, object>();
		}

		[Command("multi.EntryCheck")]
		static object EntryCheck(Call c)
		{
			var r = Host(c);
			if (r.Status == (long)QmaEnums.MultiRoomStatus.Created && c.Int("sec") >= c.State.ComFillSeconds)
			{
				r.Status = (long)QmaEnums.MultiRoomStatus.MatchingEnd;
				var kw = Players(r);
				kw["room_status"] = (long)QmaEnums.MultiRoomStatus.MatchingEnd;
				Send(c, r, kw);
			}
			return new Dictionary<string, object> { ["room_status"] = r.Status };
		}

		[Command("multi.StartGame")]
		static object StartGame(Call c)
		{
			var r = Host(c);
			if (r.Status > 2) throw new CommandError("400", "MLT-004", "game already started");
			r.Status = 3;
			Send(c, r, new Dictionary<string, object> { ["command"] = "start", ["start_result"] = 1L });
			return new Dictionary<string, object> { ["result"] = 1L };
		}

		static Dictionary<string, object> Member(Call c, PlayerState p, long charaId)
		{
			var ch = p.Characters.FirstOrDefault(x => N(x, "chara_id") == charaId) ?? new Dictionary<string, object>();
			var w = ch.TryGetValue("weapon", out var wo) ? wo as Dictionary<string, object> : null;
			return new Dictionary<string, object>
			{
				["player_id"] = p.PlayerId.ToString(), ["user_id"] = p.PlayerId, ["comment"] = p.Comment, ["user_name"] = p.Name,
				["chara_id"] = charaId, ["level"] = Math.Max(1, N(ch, "level")), ["hp"] = N(ch, "hp"), ["atk"] = N(ch, "atk"), ["def"] = N(ch, "def"),
				["tec"] = N(ch, "tec"), ["mnd"] = N(ch, "mnd"), ["sp_skill_id"] = N(ch, "sp_skill_id"),
				["weapon"] = new Dictionary<string, object>
				{
					["weapon_id"] = DungeonPlayCommands.WeaponId(c, ch, w), ["hp"] = N(w, "hp"), ["atk"] = N(w, "atk"), ["def"] = N(w, "def"),
					["tec"] = N(w, "tec"), ["mnd"] = N(w, "mnd"), ["skill"] = w != null && w.TryGetValue("skill", out var s) ? s : new List<object>(),
				},
				["fragments"] = new List<object>(),
				["avatar"] = ch.TryGetValue("avatar", out var av) ? av : new List<object>(),
			};
		}

		[Command("multi.CreateDungeon")]
		static object CreateDungeon(Call c)
		{
			var r = Host(c);
			if (r.Status < 3) throw new CommandError("400", "MLT-005", "game not started");
			if (r.Dungeon == null)
			{
				var host = c.Player;
				long seed = new Random().Next(1, int.MaxValue);
				var rnd = new Random((int)seed);
				var frags = MasterRows.Rows(c, "ms_fragments");
				Dictionary<string, object> Frag(long id) => frags.FirstOrDefault(f => N(f, "fragments_id") == id);
				long rarity = N(Frag(r.FragmentsId), "rarity");
				var picks = new[] { r.FragmentsId }.Concat(frags.Where(f => N(f, "rarity") == rarity && N(f, "fragments_id") != r.FragmentsId).Select(f => N(f, "fragments_id"))).ToList();
				var multi = Enumerable.Range(0, 4).Select(i => new Dictionary<string, object> { ["fragments_id"] = picks[i % picks.Count], ["level"] = 1L }).ToList();
				var groups = multi.Select(f => N(MasterRows.Rows(c, "ms_multi_room").FirstOrDefault(x => N(x, "rarity") == rarity && N(x, "level") == N(f, "level") && N(x, "emblem") == N(Frag(N(f, "fragments_id")), "emblem")), "monster_group_id")).ToList();
				groups.Add(groups[0]);
				r.Dungeon = new Dictionary<string, object>
				{
					["room_info"] = new Dictionary<string, object>
					{
						["quest_property"] = new Dictionary<string, object>
						{
							["play_type"] = (long)QmaEnums.DungeonPlayType.Multi, ["dungeon_id"] = 0L, ["quest_id"] = 0L, ["difficulty"] = 0L, ["rand_seed"] = seed, ["multi_fragments"] = multi.ToList<object>(),
						},
						["room"] = groups.Select(g => (object)new Dictionary<string, object> { ["battle"] = new Dictionary<string, object> { ["monster"] = DungeonPlayCommands.Monster(c, rnd, g), ["reward"] = new List<object>() } }).ToList(),
					},
				};
				host.Play = new Dictionary<string, object> { ["quest_id"] = 0L, ["difficulty"] = 0L, ["key"] = ServerState.NewKey(), ["seed"] = seed, ["data"] = r.Dungeon };
				r.Key = (string)host.Play["key"];
				foreach (var m in r.Members) if (m.Player != host) m.Player.Play = host.Play;
				r.Deck = new Dictionary<string, object> { ["deck_info"] = r.Members.Select(m => (object)Member(c, m.Player, m.CharaId)).ToList() };
				r.Status = 4;
			}
			Send(c, r, new Dictionary<string, object> { ["dungeon"] = r.Dungeon, ["deck"] = r.Deck, ["key"] = r.Key });
			return new Dictionary<string, object>();
		}
	}
}
