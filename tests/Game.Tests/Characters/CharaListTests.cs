/*
 * Exercises the character list scene. Open loads CharaList with the given arguments and waits
 * until its list root has thumbnails, keeping the scene in a field that Listed reads. In plain
 * pick mode, a tap on an owned character returns it through the scene's userData and closes the
 * list. When a moveScene is given, a tap opens that screen for the character on top of the list
 * instead.
 */
using System.Collections;
using System.Linq;
using Thumbnail;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Characters
{
	public class CharaListTests : CharactersTest
	{
		CharaList scene;

		CharacterThumbnail[] Open(Hashtable args)
		{
			scene = Open<CharaList>("CharaList", args);
			Until(() => Listed().Length > 0);
			return Listed();
		}

		CharacterThumbnail[] Listed() => Get<RectTransform>(scene, "m_listRoot").GetComponentsInChildren<CharacterThumbnail>();

		[Fact]
		public void Tap_ReturnsTheOwnedCharacter_AndClosesTheList()
		{
			var thumbs = Open(new Hashtable { ["chara"] = QmaEnums.CharaId.Kaile });
			Assert.Equal(new[] { QmaEnums.CharaId.Leon, QmaEnums.CharaId.Serious, QmaEnums.CharaId.Kaile, QmaEnums.CharaId.Lask, QmaEnums.CharaId.Thanders, QmaEnums.CharaId.Taiga }, thumbs.Select(t => t.charaId));
			// Passing Kaile as "chara" marks only its thumbnail as selected.
			Assert.Equal(new[] { false, false, true, false, false, false }, thumbs.Select(t => t.selected));
			// userData is held before the taps, so the returned value can still be read after the
			// scene unloads.
			var data = scene.userData;
			// Thanders is not owned here, so tapping it leaves the list open.
			Tap(thumbs[4]);
			Frames(5);
			Assert.True(SceneManager.GetSceneByName("CharaList").isLoaded);
			Tap(thumbs[1]);
			Until(() => !SceneManager.GetSceneByName("CharaList").isLoaded);
			Assert.Equal(QmaEnums.CharaId.Serious, data.sceneReturn);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Tap_WithAMoveScene_OpensThatScreenForTheCharacter_WithTheDeckBarOnlyForAMember()
		{
			// Thanders is owned but outside the deck, so its equip screen hides the deck bar;
			// Kaile, a deck member, shows it.
			Own(QmaEnums.CharaId.Thanders);
			Refresh();
			var thumbs = Open(new Hashtable { ["moveScene"] = CharaList.MoveScene.CharaEquip });
			Tap(thumbs[4]);
			var equip = Find<CharaEquip>();
			Until(() => Get<TMPro.TextMeshProUGUI>(equip, "charaName").text == "Thanders");
			Assert.False(Get<GameObject>(equip, "deckRoot").activeSelf);
			Assert.True(SceneManager.GetSceneByName("CharaList").isLoaded);
			Click(equip.m_backButton);
			Until(() => !SceneManager.GetSceneByName("CharaEquip").isLoaded && !Get<bool>(scene, "m_tapGuard"));
			Tap(thumbs[2]);
			// The first CharaEquip was unloaded by the back button, so the new instance has to be
			// found again.
			Until(() => (equip = UnityEngine.Object.FindObjectOfType<CharaEquip>()) != null && Get<TMPro.TextMeshProUGUI>(equip, "charaName").text == "Kaile");
			Assert.True(Get<GameObject>(equip, "deckRoot").activeSelf);
		}
	}
}
