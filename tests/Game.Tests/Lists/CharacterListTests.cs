/*
 * Reshuffles the deck places on the server, adds a fifth character outside the deck, and checks
 * the party edit list's order and places.
 */
using System.Collections.Generic;
using System.Linq;
using QmaEnums;
using Thumbnail;
using Xunit;

namespace Game.Tests.Lists
{
	public class CharacterListTests : ListsTest
	{
		[Fact]
		public void PartyEditList_PutsTheDeckFirstByPlace_ThenOwnedThenUnownedBySortId()
		{
			// Characters 0-3 get places 2, 0, 1 and 3, so character 1 leaves the deck.
			var deck = new[] { 2L, 0L, 1L, 3L };
			for (int i = 0; i < 4; i++) Player.Characters[i]["deck_pos"] = deck[i];
			// A copy of character 2's row as id 4 with place 0: owned, but not in the deck.
			Player.Characters.Add(new Dictionary<string, object>(Player.Characters[2]) { ["chara_id"] = 4L, ["deck_pos"] = 0L });
			Refresh();
			var scene = Scene();
			scene.CreateCharaPartyEditTest();
			var list = List(scene);
			var thumbs = Shown<CharacterThumbnail>(list);
			Assert.Equal(new[] { CharaId.Kaile, CharaId.Leon, CharaId.Lask, CharaId.Serious, CharaId.Thanders, CharaId.Taiga }, thumbs.Select(t => t.charaId));
			// Places 1-3 come first, then three with place 0; with five owned and six shown, the
			// last entry is unowned.
			Assert.Equal(new[] { 1, 2, 3, 0, 0, 0 }, thumbs.Select(t => (int)t.instanceData.DeckPosition));
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}
	}
}
