/*
 * Drives the party-building screen and checks how choosing a character for a deck slot rewrites
 * deck positions. The player's deck starts as Leon, Serious, Kaile and Lask. Open can grant
 * Thanders, then refreshes, opens the scene and waits for the party list. The small helpers read
 * deck-row and party-list thumbnails by their root names, whether a thumbnail's button is enabled,
 * and whether the decide button is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Characters
{
	public class PartyCreateTests : CharactersTest
	{
		PartyCreate scene;

		void Open(bool ownThanders)
		{
			if (ownThanders) Own(QmaEnums.CharaId.Thanders);
			Refresh();
			scene = Open<PartyCreate>("PartyCreate");
			Until(() => Listed("partyRoot").Any());
		}

		CharacterThumbnail[] Listed(string root) => Get<RectTransform>(scene, root).GetComponentsInChildren<CharacterThumbnail>();
		CharacterThumbnail Party(QmaEnums.CharaId id) => Listed("partyRoot").Single(t => t.charaId == id);
		static bool Enabled(ThumbnailBase t) => Get<LongTapButton>(t, "m_button").interactable;
		/// <summary>
		/// Advances one frame before reading, so the result shows the button's state after the last
		/// tap.
		/// </summary>
		bool DecideEnabled() { Frames(1); return Get<Button>(scene, "decideButton").interactable; }

		[Fact]
		public void Decide_PutsThePickedCharacterInTheChosenSlot()
		{
			Open(true);
			Assert.Equal(new[] { QmaEnums.CharaId.Leon, QmaEnums.CharaId.Serious, QmaEnums.CharaId.Kaile, QmaEnums.CharaId.Lask }, Listed("deckRoot").Select(t => t.charaId));
			Assert.True(Listed("deckRoot")[0].selected);
			Tap(Party(QmaEnums.CharaId.Thanders));
			Assert.True(DecideEnabled());
			Click(Get<Button>(scene, "decideButton"));
			Until(() => Listed("deckRoot").FirstOrDefault()?.charaId == QmaEnums.CharaId.Thanders);
			Assert.Equal(1, Count("character.SetDeck"));
			// These are deck_pos values in the player's character order. The picked Thanders takes
			// position 1, Leon, whom it replaced, drops to 0 (outside the deck), and the others
			// keep 2 to 4.
			Assert.Equal(new[] { 0L, 2L, 3L, 4L, 1L }, Player.Characters.Select(c => (long)c["deck_pos"]));
			Assert.Equal(new[] { QmaEnums.CharaId.Thanders, QmaEnums.CharaId.Serious, QmaEnums.CharaId.Kaile, QmaEnums.CharaId.Lask }, ResponseCacheBase<CharacterCache>.Instance.Deck.Select(c => c.CharaId));
			Assert.True(Listed("deckRoot")[0].selected);
			Assert.Empty(Errors);
		}

		[Fact]
		public void PartyList_ShowsTheTabsFeature_AndOffersOnlyOwnedOthers()
		{
			Open(false);
			Assert.Equal(new[] { QmaEnums.CharaId.Leon, QmaEnums.CharaId.Thanders }, Listed("partyRoot").Select(t => t.charaId));
			Assert.False(Enabled(Party(QmaEnums.CharaId.Leon)));
			Assert.False(Enabled(Party(QmaEnums.CharaId.Thanders)));
			Assert.False(DecideEnabled());
			// Selecting the second slot narrows the party list to Serious alone.
			Tap(Listed("deckRoot")[1]);
			Assert.Equal(new[] { QmaEnums.CharaId.Serious }, Listed("partyRoot").Select(t => t.charaId));
			Assert.False(Enabled(Party(QmaEnums.CharaId.Serious)));
			Click(Get<Button>(scene, "atkButton"));
			Assert.True(Enabled(Party(QmaEnums.CharaId.Leon)));
			Tap(Party(QmaEnums.CharaId.Leon));
			Assert.True(DecideEnabled());
			Click(Get<Button>(scene, "decideButton"));
			Until(() => Listed("deckRoot")[0].charaId == QmaEnums.CharaId.Serious);
			// Picking Leon, already in the deck, for Serious's slot swaps the two: Serious moves
			// to position 1 and Leon to 2.
			Assert.Equal(new[] { 2L, 1L, 3L, 4L }, Player.Characters.Select(c => (long)c["deck_pos"]));
		}
	}
}
