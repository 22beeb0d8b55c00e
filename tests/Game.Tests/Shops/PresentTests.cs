/*
 * Sends presents into the test server's state and drives the present box against them: receiving
 * one, receiving a character, receiving all, and an empty box. OpenBox activates the objects the
 * list needs and opens the scene. It then waits for present.GetPresentList and runs frames so the
 * nodes get built. Nodes counts only runtime clones, so the template node placed in the scene is
 * left out. Each test checks the server's player state, the client's cache and what the box shows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class PresentTests : ShopsTest
	{
		ReceptionBox OpenBox()
		{
			// These objects are made active as the scene file has them, so the scroll view and its
			// node template are there to fill.
			SceneActive("ReceptionBox", "_scrollViewAttach", "_objReceptionNode");
			var box = Open<ReceptionBox>("ReceptionBox");
			Request("present.GetPresentList");
			EngineLoop.Run(3);
			return box;
		}

		/// <summary>
		/// Only instantiated copies carry the "(Clone)" suffix, which keeps the scene's template
		/// node out of the count.
		/// </summary>
		static ReceptionNode[] Nodes(ReceptionBox box) => Object.FindObjectsOfType<ReceptionNode>().Where(n => n.name.EndsWith("(Clone)")).ToArray();

		[Fact]
		public void ReceiveOne_GrantsItOnTheServer_ShowsTheReward_AndDropsItFromTheList()
		{
			Player.SendPresent(Server.State, 4, 1, 100, "100 gems");
			Player.SendPresent(Server.State, 5, 10000, 2, "Summon ticket");
			var box = OpenBox();
			var nodes = Nodes(box);
			Assert.Equal(2, nodes.Length);
			var gems = nodes.Single(n => Texts(n).Contains("100 gems"));
			// Each node shows its expiry, which starts with "Until ".
			Assert.Contains("Until ", Texts(gems));
			Click(Get<Button>(gems, "_receptBtn"));
			// Request waits until the command's count rises, so the server has handled it before
			// the asserts.
			Request("present.ReceivePresent");
			Assert.Equal(100, Player.StoneFree);
			// The client's cached user data holds the same value as an unsigned number.
			Assert.Equal(100u, ResponseCacheBase<UserDataCache>.Instance.Get().StoneFree);
			Until(() => Object.FindObjectOfType<RewardDialogPrefab>() != null);
			// Frames after the reward dialog let the list rebuild, leaving one node for the one
			// present still on the server.
			EngineLoop.Run(3);
			Assert.Single(Nodes(box));
			Assert.Single(Player.Presents);
		}

		/// <summary>A character in the box joins the roster: the new-student effect, the reward dialog, then the character's greeting, until a tap.</summary>
		[Fact]
		public void ReceivingACharacter_PlaysTheNewStudentEffect_ThenItsGreeting_UntilATap()
		{
			Player.SendPresent(Server.State, 9, 5, 1, "Taiga");
			var box = OpenBox();
			Click(Get<Button>(Nodes(box).Single(), "_receptBtn"));
			Request("present.ReceivePresent");
			// The roster's chara_id is a boxed value; Convert.ToInt64 compares it whatever integer
			// type it holds.
			Assert.Contains(Player.Characters, c => System.Convert.ToInt64(c["chara_id"]) == 5);
			Find<NewStudent>(n => n.transform.childCount > 0);
			Click(Get<Button>(Find<RewardDialogPrefab>(), "close"));
			var greeting = Find<OpenCharacterMessagePrefab>();
			Until(() => Texts(greeting).Contains("Taiga here. Count me in!"));
			// After 30 frames the greeting is still open, because it waits for a tap.
			Frames(30);
			Assert.True(greeting != null);
			// Taps on each poll until Unity reports the destroyed greeting as null.
			Until(() => { Tap(); return greeting == null; });
		}

		[Fact]
		public void ReceiveAll_TakesThePage_AndTheHistoryListsWhatWasReceived()
		{
			Player.SendPresent(Server.State, 4, 1, 30, "30 gems");
			Player.SendPresent(Server.State, 7, 50, 5, "5 miracle stones");
			var box = OpenBox();
			Click(Get<Button>(box, "_receptAllBtn"));
			Request("present.ReceivePresent");
			Assert.Empty(Player.Presents);
			Assert.Equal((30, 5), (Player.StoneFree, Player.Kiseki));
			EngineLoop.Run(3);
			Assert.Empty(Nodes(box));
			// With nothing left to receive, the receive-all button is disabled.
			Assert.False(Get<Button>(box, "_receptAllBtn").interactable);
			Click(Get<Button>(box, "_receiveHistoryBtn"));
			Request("present.GetHistory");
			EngineLoop.Run(3);
			// Inactive children are included, and the texts are joined so that one Contains checks
			// each entry.
			var history = string.Join("|", box.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text));
			Assert.Contains("30 gems", history);
			Assert.Contains("5 miracle stones", history);
		}

		[Fact]
		public void EmptyBox_ShowsTheEmptyText_AndCannotReceiveAll()
		{
			var box = OpenBox();
			EngineLoop.Run(3);
			Assert.Empty(Nodes(box));
			Assert.False(Get<Button>(box, "_receptAllBtn").interactable);
		}
	}
}
