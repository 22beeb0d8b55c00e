/*
 * Tests the party choice helpers with two members in one room: this client as Alice, with a game
 * control module on her channel, and Bob as a websocket peer. TwoInARoom enters both with fragment
 * 0, waits until the channel lists two members, and keeps the room's topic and Alice's member id
 * for Bob's publishes and for lookups. Dispose closes Bob's connection before the base clean-up.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests.Multi
{
	public class PartyChoicesTests : MultiTest
	{
		QmaWsGameControl gc;
		Peer bob;
		/// <summary>
		/// alice holds this client's member id, not a name.
		/// </summary>
		string topic, alice;

		void TwoInARoom()
		{
			Player("Alice");
			var channel = Channel();
			gc = QmaWsGameControl.AddModule(channel);
			// Enters as chara 1 with fragment 0; the call result is discarded.
			Run(channel.eventRouter.CallEntry((QmaEnums.CharaId)1, 0, new CoroutineOutParameter<QmaWsCallControl.CallResult>()));
			bob = new Peer(Server, "Bob");
			bob.Call("multi.Entry", new Dictionary<string, object> { ["chara_id"] = 2L, ["fragments_id"] = 0L });
			Assert.True(Until(() => channel.memberList.memberCount == 2));
			topic = channel.eventRouter.subscribeControl.topic;
			alice = channel.memberList.myId;
		}

		public override void Dispose() { bob?.Dispose(); base.Dispose(); }

		[Fact]
		public void SyncedChoiceWaitsForEveryMemberThenReadsEachOnesPickFromTheRoomVariables()
		{
			TwoInARoom();
			var door = new PartyMemberChoices();
			door.Setup(gc, "door");
			door.SetChoices(2L);
			Assert.True(Until(() => door.GetChoices(alice) != null));
			// Alice's pick alone does not finish the sync.
			Assert.False(door.IsSyncFinish());

			string b = bob.Player.PlayerId.ToString();
			// Bob's pick goes as a sync named for the "door" choice, setting a string variable
			// under his full name; the "1" is read back as 1L.
			bob.Publish(topic, "sync", new Dictionary<string, object> { ["id"] = b, ["name"] = QmaWsSyncName.RoomEvent.PartyMemberChoices + "@door" },
				new Dictionary<string, object> { ["strset"] = new Dictionary<string, object> { [QmaWsPartyMemberVariable.MakeFullName("door", b)] = "1" } });
			Assert.True(Until(() => door.IsSyncFinish()));
			Assert.Equal(new object[] { 2L, 1L }, new[] { door.GetChoices(alice), door.GetChoices(b) });
		}

		[Fact]
		public void PartyDataChoicesAlignWhenEveryLiveMemberHasPicked_MultiTimeKeepsTheHistory()
		{
			TwoInARoom();
			var once = new PartyMemberChoicesOneTime();
			once.Setup(gc, "box");
			var many = new PartyMemberChoicesMultiTime();
			many.Setup(gc, "lance");
			once.SetChoices("left");
			many.SetChoices(1L);
			Assert.True(Until(() => once.GetChoices(alice) != null && many.GetChoices(alice) != null));
			Assert.False(once.IsChoiceAligned());

			string b = bob.Player.PlayerId.ToString();
			// One one-time pick, then two multi-time picks for the same choice.
			foreach (var (tag, pick) in new[] { ("choices_one_time@box", (object)"right"), ("choices_multi_time@lance", 2L), ("choices_multi_time@lance", 3L) })
				bob.Publish(topic, "party_data", new Dictionary<string, object> { ["id"] = b, ["tag"] = tag, ["data"] = pick });
			// Both multi-time picks are kept in history, and last_choice is the later one.
			Assert.True(Until(() => many.GetChoices(b)?.history.Count == 2));
			Assert.True(once.IsChoiceAligned() && many.IsChoiceAligned());
			Assert.Equal("right", once.GetChoices(b).choice);
			Assert.Equal(new object[] { 2L, 3L }, many.GetChoices(b).history);
			Assert.Equal(3L, many.GetChoices(b).last_choice);
		}

		[Fact]
		public void AMemberWhoLeavesAndComesBackOnceTheListIsFixed_IsAliveAndWaitedForAgain()
		{
			TwoInARoom();
			var members = gc.channel.memberList;
			// In Fix mode a leaving member stays in the list, marked not alive.
			members.mode = QmaWampMemberList.Mode.Fix;
			string b = bob.Player.PlayerId.ToString();
			bob.Call("multi.ExitRoom");
			Assert.True(Until(() => !members.GetMember(b).bAlive));
			bob.Call("multi.Entry", new Dictionary<string, object> { ["chara_id"] = 2L, ["fragments_id"] = 0L });
			// Rejoining marks Bob alive again, within 5.
			Assert.True(Until(() => members.GetMember(b).bAlive, 5));
			var door = new PartyMemberChoices();
			door.Setup(gc, "door");
			door.SetChoices(2L);
			Assert.True(Until(() => door.GetChoices(alice) != null));
			// Bob is waited for again, so Alice's pick alone does not finish.
			Assert.False(door.IsSyncFinish());
		}
	}
}
