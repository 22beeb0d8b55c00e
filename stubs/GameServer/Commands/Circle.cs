// Stand-in for the game server's circle.* procedures over the websocket: the circle board, its comments and its members.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public sealed class CircleState
	{
		public long CircleId, Type = (long)QmaEnums.CircleType.Free, NeedLevel = 1, Status = 1;
		public string Name = "", Description = "";
		public readonly Dictionary<PlayerState, long> Members = new Dictionary<PlayerState, long>();
		public readonly List<Dictionary<string, object>> Comments = new List<Dictionary<string, object>>();
		public string Topic => "circle." + CircleId;
	}

	public partial class ServerState
	{
		public readonly List<CircleState> Circles = new List<CircleState>();

		public CircleState NewCircle(PlayerState leader, string name)
		{
			var circle = new CircleState { CircleId = NewId(), Name = name };
			circle.Members[leader] = (long)QmaEnums.CirclePost.Leader;
			Circles.Add(circle);
			return circle;
		}
	}

	static class CircleCommands
	{
		const long UserComment = 0, RequestComment = 1, NoticeComment = 2;

		static CircleState Mine(Call c) => c.State.Circles.FirstOrDefault(x => x.Members.ContainsKey(c.NeedPlayer()))
			?? throw new CommandError("700", "CIR-700", "not in a circle", new Dictionary<string, object>());

		static long Post(CircleState circle, PlayerState p) => circle.Members.TryGetValue(p, out var post) ? post : (long)QmaEnums.CirclePost.Invalid;

		static CircleState Leader(Call c)
		{
			var circle = Mine(c);
			if (Post(circle, c.Player) == (long)QmaEnums.CirclePost.Normal) throw new CommandError("400", "CIR-003", "not a leader");
			return circle;
		}

		static Dictionary<string, object> Info(CircleState circle, bool leave = false) => new Dictionary<string, object>
		{
			["circle_id"] = leave ? 0L : circle.CircleId, ["latest_comment_id"] = leave ? 0L : circle.Comments.Select(x => MasterRows.N(x, "comment_id")).DefaultIfEmpty(0).Max(),
			["latest_read_comment_id"] = 0L,
		};

		static List<object> MemberList(CircleState circle) => circle.Members.Select(m => (object)new Dictionary<string, object>
		{
			["user_id"] = m.Key.PlayerId, ["name"] = m.Key.Name, ["post"] = m.Value,
			["leader"] = Leader(m.Key),
		}).ToList();

		static Dictionary<string, object> Leader(PlayerState p)
		{
			var ch = p.Characters.OrderBy(x => MasterRows.N(x, "deck_pos") == 1 ? 0 : 1).FirstOrDefault() ?? new Dictionary<string, object>();
			var leader = new Dictionary<string, object> { ["avatar"] = ch.TryGetValue("avatar", out var av) ? av : new List<object>() };
			foreach (var k in new[] { "chara_id", "hp", "atk", "def", "tec", "level" }) leader[k] = MasterRows.N(ch, k);
			leader["weapon"] = ch.TryGetValue("weapon", out var w) && w is Dictionary<string, object> ? w : new Dictionary<string, object>();
			return leader;
		}

		static Dictionary<string, object> Comment(Call c, CircleState circle, PlayerState from, long type, string body, long requestUser = 0)
		{
			var comment = new Dictionary<string, object>
			{
				["comment_id"] = c.State.NewId(), ["circle_id"] = circle.CircleId, ["user_id"] = from.PlayerId, ["name"] = from.Name, ["type"] = type,
				["request_user_id"] = requestUser, ["body"] = body, ["is_delete"] = 0L, ["timestamp"] = PlayerState.Date(System.DateTime.Now),
			};
			circle.Comments.Add(comment);
			return comment;
		}

		static void Send(Call c, CircleState circle, Dictionary<string, object> kw) => c.Server.Wamp.Publish(circle.Topic, null, kw);

		static void Members(Call c, CircleState circle, Dictionary<string, object> comment)
		{
			var kw = new Dictionary<string, object> { ["member"] = MemberList(circle) };
			if (comment != null) kw["post_comment"] = comment;
			Send(c, circle, kw);
		}

		[Command("circle.GetCircle")]
		static object GetCircle(Call c)
		{
			var circle = Mine(c);
			if (c.Session == null) throw new CommandError("400", "CIR-001", "the board needs the websocket");
			long sub = c.Session.Subscribe(circle.Topic);
			return new Dictionary<string, object>
			{
				["topic"] = circle.Topic, ["subscribed"] = new Dictionary<string, object> { [circle.Topic] = sub },
				["circle"] = new Dictionary<string, object>
				{
					["circle_id"] = circle.CircleId, ["circle_name"] = circle.Name, ["description"] = circle.Description, ["circle_type"] = circle.Type,
					["need_level"] = circle.NeedLevel, ["status"] = circle.Status, ["member_cnt"] = (long)circle.Members.Count,
				},
				["member"] = MemberList(circle),
				["chat"] = circle.Comments.Skip(System.Math.Max(0, circle.Comments.Count - 100)).ToList<object>(),
			};
		}

		[Command("circle.PostComment")]
		static object PostComment(Call c)
		{
			var circle = Mine(c);
			string body = c.Str("body");
			if (body.Length == 0) throw new CommandError("400", "CIR-002", "empty comment");
			var comment = Comment(c, circle, c.Player, UserComment, body);
			Send(c, circle, new Dictionary<string, object> { ["post_comment"] = comment });
			return Info(circle);
		}

		[Command("circle.Leave")]
		static object Leave(Call c)
		{
			var circle = Mine(c);
			long id = c.Long("leave_user_id");
			var who = id == 0 ? c.Player : circle.Members.Keys.FirstOrDefault(x => x.PlayerId == id) ?? throw new CommandError("400", "CIR-004", "no such member");
			if (id != 0 && Post(circle, c.Player) != (long)QmaEnums.CirclePost.Leader) throw new CommandError("400", "CIR-003", "not a leader");
			if (Post(circle, who) == (long)QmaEnums.CirclePost.Leader && circle.Members.Count > 1) throw new CommandError("400", "CIR-005", "the leader cannot leave");
			circle.Members.Remove(who);
			if (circle.Members.Count == 0) c.State.Circles.Remove(circle);
			else Members(c, circle, Comment(c, circle, who, NoticeComment, who.Name));
			return Info(circle, who == c.Player);
		}

		[Command("circle.Dispersion")]
		static object Dispersion(Call c)
		{
			var circle = Mine(c);
			if (Post(circle, c.Player) != (long)QmaEnums.CirclePost.Leader) throw new CommandError("400", "CIR-003", "not a leader");
			circle.Members.Clear();
			c.State.Circles.Remove(circle);
			Members(c, circle, null);
			return Info(circle, true);
		}

		[Command("circle.ChangePost")]
		static object ChangePost(Call c)
		{
			var circle = Mine(c);
			if (Post(circle, c.Player) != (long)QmaEnums.CirclePost.Leader) throw new CommandError("400", "CIR-003", "not a leader");
			var who = circle.Members.Keys.FirstOrDefault(x => x.PlayerId == c.Long("user_id")) ?? throw new CommandError("400", "CIR-004", "no such member");
			long post = c.Long("post");
			if (post == (long)QmaEnums.CirclePost.Leader) circle.Members[c.Player] = (long)QmaEnums.CirclePost.Normal;
			circle.Members[who] = post;
			Members(c, circle, null);
			return Info(circle);
		}

		[Command("circle.Reply")]
		static object Reply(Call c)
		{
			var circle = Leader(c);
			if (circle.CircleId != c.Long("circle_id")) throw new CommandError("400", "CIR-006", "another circle");
			var request = circle.Comments.LastOrDefault(x => MasterRows.N(x, "type") == RequestComment && MasterRows.N(x, "request_user_id") == c.Long("user_id") && MasterRows.N(x, "is_delete") == 0)
				?? throw new CommandError("400", "CIR-007", "no such request");
			request["is_delete"] = 1L;
			var who = c.State.Find(c.Long("user_id"));
			if (c.Long("reply") == 1 && who != null && !c.State.Circles.Any(x => x.Members.ContainsKey(who))) circle.Members[who] = (long)QmaEnums.CirclePost.Normal;
			Send(c, circle, new Dictionary<string, object> { ["update_comment"] = request, ["member"] = MemberList(circle) });
			return Info(circle);
		}
	}
}
