/*
 * Tests the circle chat board against the in-process server. Each test signs a player in, makes a
 * circle with that player as leader, opens a websocket channel and connects the board, then drives
 * it through server state, events published on the circle's topic, and board calls. Board() has to
 * run first, because it sets the circle and channel fields the tests read. Other() registers extra
 * players only in server state, without a connection, so they can be members or commenters but
 * never join the channel.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Xunit;

namespace Game.Tests.Multi
{
	public class CircleChatTests : MultiTest
	{
		/// <summary>
		/// Set by Board(); its Topic is where tests publish server events and its Members and
		/// Comments are edited directly.
		/// </summary>
		CircleState circle;

		/// <summary>
		/// Also set by Board(); tests hook its event router to see which tags actually reach the
		/// client.
		/// </summary>
		QmaWsChannelObject channel;

		/// <summary>
		/// The order matters: the player must exist before NewCircle reads Me, and the connection
		/// coroutine runs to its end so circle info and the member list are loaded when the board
		/// is returned.
		/// </summary>
		QmaWsCircleChat Board()
		{
			Player("Alice");
			circle = Server.State.NewCircle(Me, "Quiz club");
			channel = Channel("circle");
			var chat = QmaWsCircleChat.Create(channel.gameObject, channel);
			Run(chat.CoConnection());
			return chat;
		}

		PlayerState Other(string name)
		{
			// Ssid equals the name, so a command can act as this player by passing the name as its
			// "ssid", as the Bob comment below does.
			var p = new PlayerState { PlayerId = Server.State.NewId(), Name = name, Ssid = name };
			Server.State.Players[p.PlayerId] = p;
			Server.State.BySsid[p.Ssid] = p;
			return p;
		}

		[Fact]
		public void BoardConnectsPublishesItsMemberAndPostsComments()
		{
			var chat = Board();
			Assert.False(chat.isError);
			Assert.Equal("Quiz club", chat.circleInfo.circle_name);
			Assert.Equal(QmaEnums.CirclePost.Leader, chat.memberList.member_info.Single().post);
			// The active member list fills from channel events after connecting, so it is polled
			// rather than asserted at once.
			Assert.True(Until(() => chat.activeMemberList.Count == 1));
			Assert.Equal("Alice", chat.activeMemberList.Values.Single().name);

			Run(chat.PostComment("hello"));
			Assert.False(chat.isError);
			Assert.True(Until(() => chat.chatCommentList.Count == 1));
			// user_id carries the poster's player id, narrowed to int for the comparison.
			Assert.Equal(("hello", (int)Me.PlayerId), (chat.chatCommentList[0].body, chat.chatCommentList[0].user_id));

			chat.SetUserData("busy");
			// The new user data only shows once it comes back as the member's active entry, hence
			// the poll.
			Assert.True(Until(() => chat.activeMemberList.Values.Single().user_data == "busy"));
		}

		[Fact]
		public void ChatMemberOfAPlayerNotOnTheChannelIsDropped()
		{
			var chat = Board();
			Assert.True(Until(() => chat.activeMemberList.Count == 1));
			var bob = Other("Bob");
			var heard = new List<object>();
			// This listener proves the CHAT_MEMBER event did reach the channel, so Bob missing
			// from the active list is the board's doing.
			channel.eventRouter.AddTagEventCallback("CHAT_MEMBER", (t, d, data) => heard.Add(data["name"]));
			// Bob exists on the server but never joined this channel, which is the case the board
			// must ignore.
			Server.Wamp.Publish(circle.Topic, null, new Dictionary<string, object> { ["uid"] = 1L, ["iid"] = 1L, ["seq"] = 1L, ["tag"] = "CHAT_MEMBER",
				["data"] = new Dictionary<string, object> { ["player_id"] = bob.PlayerId.ToString(), ["user_id"] = bob.PlayerId, ["name"] = "Bob", ["user_data"] = "" } });
			Assert.True(Until(() => heard.Contains("Bob")));
			// One more engine frame lets the board handle the event before the list is checked.
			UnityEngine.EngineLoop.Frame();
			Assert.Equal("Alice", chat.activeMemberList.Values.Single().name);
		}

		[Fact]
		public void LeaderChangesPostsRepliesAndRemovesMembers()
		{
			var chat = Board();
			var bob = Other("Bob");
			var carol = Other("Carol");
			// Bob becomes a Normal member straight in server state so the leader can change his
			// post; Carol stays outside the circle.
			circle.Members[bob] = (long)QmaEnums.CirclePost.Normal;

			Run(chat.ChangePost((int)bob.PlayerId, QmaEnums.CirclePost.SubLeader));
			// A counter of 1 means exactly one member list refresh followed the post change.
			Assert.True(Until(() => chat.memberListUpdateCounter == 1));
			Assert.Equal(QmaEnums.CirclePost.SubLeader, chat.memberList.member_info.Single(m => m.name == "Bob").post);

			// Bob's comment goes through the server command path, identified by his ssid, not
			// through the board.
			Commands.Run(Server, new Dictionary<string, object> { ["command_name"] = "circle.PostComment", ["ssid"] = "Bob", ["params"] = new Dictionary<string, object> { ["body"] = "hi" } });
			Assert.True(Until(() => chat.chatCommentList.Count == 1));
			// A type 1 comment that Carol requested, stored in the circle and then published as a
			// post_comment event, with is_delete still 0.
			var request = new Dictionary<string, object> { ["comment_id"] = 9L, ["circle_id"] = circle.CircleId, ["user_id"] = carol.PlayerId, ["name"] = "Carol", ["type"] = 1L,
				["request_user_id"] = carol.PlayerId, ["body"] = "", ["is_delete"] = 0L };
			circle.Comments.Add(request);
			Server.Wamp.Publish(circle.Topic, null, new Dictionary<string, object> { ["post_comment"] = request });
			Assert.True(Until(() => chat.chatCommentList.Count == 2));
			// Replying to Carol's request marks that request comment deleted and makes Carol a
			// member.
			Run(chat.Reply((int)circle.CircleId, (int)carol.PlayerId, 1));
			Assert.True(Until(() => chat.isSystemMessageUpdate));
			Assert.Equal(1, chat.chatCommentList.Single(x => x.comment_id == 9).is_delete);
			Assert.Contains(carol, circle.Members.Keys);

			Run(chat.Leave((int)bob.PlayerId));
			Assert.False(chat.isError);
			// Alice, Bob and Carol were members; leaving with Bob's id leaves two.
			Assert.True(Until(() => chat.memberList.member_info.Count == 2));

			Run(chat.Leave(0));
			// No member has id 0, so the board reports an error.
			Assert.True(chat.isError);
		}

		[Fact]
		public void DispersionEmptiesTheCircleCacheAndTheBoardThenAnswersNoCircle()
		{
			var chat = Board();
			// Puts this circle's id in the info cache so the test can see dispersion reset it to
			// 0.
			ResponseCacheBase<CircleInfoCache>.Instance.Parse(new Dictionary<string, object> { ["circle_id"] = circle.CircleId });
			Run(chat.Dispersion());
			Assert.False(chat.isError);
			Assert.Equal(0u, ResponseCacheBase<CircleInfoCache>.Instance.info.CircleId);
			Assert.Empty(Server.State.Circles);

			var again = Channel("again");
			// A fresh board on a new channel, for a player now in no circle, fails to connect and
			// keeps no circle info.
			var lone = QmaWsCircleChat.Create(again.gameObject, again);
			Run(lone.CoConnection());
			Assert.True(lone.isError);
			Assert.Null(lone.circleInfo);
		}
	}
}
