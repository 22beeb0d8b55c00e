/*
 * Checks DeckPreload and CharaVoiceController together. Setting a mode puts the deck's characters
 * in DeckPreload's cache and adds one voice reference per character and load type, and both are
 * read here by reflection. A deck change on the server reaches the cache only when a scene
 * unloads. Menu and Battle swap the voices' load type, and None empties both.
 */
using System.Collections.Generic;
using System.Linq;
using QmaEnums;
using Xunit;

namespace Game.Tests.Lists
{
	public class DeckPreloadTests : ListsTest
	{
		/// <summary>
		/// Cache keys sorted, so the asserts do not depend on dictionary order.
		/// </summary>
		static IEnumerable<CharaId> Cached() => Get<System.Collections.IDictionary>(DeckPreload.instance, "m_Cache").Keys.Cast<CharaId>().OrderBy(c => c);
		/// <summary>
		/// Each voice reference as "character number:load type", sorted as text.
		/// </summary>
		static IEnumerable<string> Voices() => Get<System.Collections.IDictionary>(CharaVoiceController.GetInstance(), "m_refCount").Keys.Cast<KeyValuePair<SoundPlayer.CharaId, CharaVoiceController.LoadType>>()
			.Select(k => (int)k.Key + ":" + k.Value).OrderBy(k => k);

		/// <summary>Until the voices asked for have loaded, as a player's next screen comes after them.</summary>
		static void Loaded() => Until(() => Enumerable.Range(0, 5).All(i => !SoundPlayer.IsVoiceLoading((SoundPlayer.CharaId)i)));

		[Fact]
		public void Menu_LoadsTheDecksVoices_FollowsTheDeckOnSceneUnload_AndNoneReleasesThem()
		{
			DeckPreload.instance.SetMode(DeckPreload.Mode.Menu);
			Assert.Equal(new[] { CharaId.Leon, CharaId.Serious, CharaId.Kaile, CharaId.Lask }, Cached());
			Assert.Equal(new[] { "0:Menu", "1:Menu", "2:Menu", "3:Menu" }, Voices());
			Loaded();
			// Character 1 leaves the deck and a copy of character 2, with id 4, takes place 2.
			Player.Characters[1]["deck_pos"] = 0L;
			Player.Characters.Add(new Dictionary<string, object>(Player.Characters[2]) { ["chara_id"] = 4L, ["deck_pos"] = 2L });
			Refresh();
			// Still the old four after a Refresh alone; the cache follows the deck only on the
			// scene unload below.
			Assert.Equal(4, Cached().Count());
			Load("ThumbnailListTest");
			var op = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("ThumbnailListTest");
			Until(() => op.isDone);
			Assert.Equal(new[] { CharaId.Leon, CharaId.Kaile, CharaId.Lask, CharaId.Thanders }, Cached());
			Assert.Equal(new[] { "0:Menu", "2:Menu", "3:Menu", "4:Menu" }, Voices());
			Loaded();
			DeckPreload.instance.SetMode(DeckPreload.Mode.Battle);
			// Switching to Battle replaces every Menu reference rather than adding to it.
			Assert.Equal(new[] { "0:Battle", "2:Battle", "3:Battle", "4:Battle" }, Voices());
			Loaded();
			DeckPreload.instance.SetMode(DeckPreload.Mode.Menu);
			Loaded();
			DeckPreload.instance.SetMode(DeckPreload.Mode.None);
			Assert.Empty(Cached());
			Assert.Empty(Voices());
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}

		[Fact]
		public void AMemberTakenOutOfTheParty_LeavesItsSlotEmpty_AndIsReleasedOnSceneUnload()
		{
			DeckPreload.instance.SetMode(DeckPreload.Mode.Menu);
			Loaded();
			Player.Characters[1]["deck_pos"] = 0L;
			Refresh();
			// The deck keeps four slots, and the emptied place 2 reads as Invalid.
			Assert.Equal(new[] { CharaId.Leon, CharaId.Invalid, CharaId.Kaile, CharaId.Lask }, ResponseCacheBase<CharacterCache>.Instance.Deck.Select(c => c.CharaId));
			Load("ThumbnailListTest");
			var op = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("ThumbnailListTest");
			Until(() => op.isDone);
			// The emptied slot adds nothing, so three remain.
			Assert.Equal(new[] { CharaId.Leon, CharaId.Kaile, CharaId.Lask }, Cached());
			Assert.Equal(new[] { "0:Menu", "2:Menu", "3:Menu" }, Voices());
		}
	}
}
