using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Characters
{
	public class CharaEquipTests : CharactersTest
	{
		/// <summary>
		/// Waits until the slot row has thumbnails and the "none" notice's visibility is the
		/// opposite of whether the pick list has entries. Either the list shows items or the notice
		/// shows, so the list has finished building.
		/// </summary>
		CharaEquip Open(QmaEnums.CharaId chara)
		{
			var scene = Open<CharaEquip>("CharaEquip", new Hashtable { ["chara"] = chara });
			Until(() => Listed(scene, "cardRoot").Any() && Get<GameObject>(scene, "textNone").activeSelf != Listed(scene, "content").Any());
			return scene;
		}

		/// <summary>
		/// Gathers the FragmentsThumbnail components under a named RectTransform field: "cardRoot"
		/// is the equipped slots row, "content" the pickable list.
		/// </summary>
		static FragmentsThumbnail[] Listed(CharaEquip scene, string root) => Get<RectTransform>(scene, root).GetComponentsInChildren<FragmentsThumbnail>();
		/// <summary>
		/// serial_id is stored as a boxed long, so it is unboxed to long before the cast; a direct
		/// (ulong) unbox would throw InvalidCastException.
		/// </summary>
		static ulong Serial(Dictionary<string, object> f) => (ulong)(long)f["serial_id"];

		/// <summary>
		/// Yields null until a model has loaded, which is why later waits use ?. on it.
		/// </summary>
		static QmaAvatarGameUnit Model(CharaEquip scene) => Get<GameObject>(scene, "avatarRoot").GetComponentInChildren<QmaAvatarGameUnit>();

		/// <summary>The member's avatar model loads (skeleton_*.prefab): the opening wipe clears and the deck arrows open; the right arrow brings the next member's model.</summary>
		[Fact]
		public void Model_LoadsAndClearsTheWipe_ThenTheDeckArrowTurnsToTheNextMember()
		{
			var scene = Open(QmaEnums.CharaId.Leon);
			var right = Get<Button>(scene, "deckChangeButtonR");
			// The right deck arrow turning interactable is the sign this test waits on before
			// checking the loaded model.
			Until(() => right.interactable);
			Assert.Equal(QmaEnums.CharaId.Leon, Model(scene).idChara);
			Assert.NotNull(Model(scene).GetMainAnimator().GetComponent<QmaAvatarFaceAnimReceiver>());
			Until(() => !Get<Image>(Find<ScreenInfo>(), "m_ImgWipe").gameObject.activeSelf);
			Click(right);
			// Serious follows Leon in the deck, so one right arrow brings Serious's model. The
			// model may be null for some frames while it loads.
			Until(() => right.interactable && Model(scene)?.idChara == QmaEnums.CharaId.Serious);
			Assert.NotNull(Model(scene).GetMainAnimator());
			Assert.Empty(Errors);
		}

		[Fact]
		public void Equip_PutsTheChosenFragmentInTheSlot()
		{
			var frag = Fragment();
			Refresh();
			var scene = Open(QmaEnums.CharaId.Serious);
			Tap(Listed(scene, "content").Single(t => t.serialId == Serial(frag)));
			// One frame lets the selection reach the equip button before its state is read.
			Frames(1);
			Assert.True(Get<Button>(scene, "equipButton").interactable);
			Click(Get<Button>(scene, "equipButton"));
			Until(() => Listed(scene, "cardRoot").FirstOrDefault()?.serialId == Serial(frag));
			// Count reports how many calls to the named server API were made.
			Assert.Equal(1L, Count("character.Equip"));
			// The server records the holder as 1, the same value the remove test seeds for a
			// fragment Serious holds.
			Assert.Equal(1L, frag["equip_chara_id"]);
			Assert.Equal(Serial(frag), ResponseCacheBase<CharacterCache>.Instance.Find(QmaEnums.CharaId.Serious).GetFragmentsSet().Fragments1Serial);
			Assert.Equal(QmaEnums.CharaId.Serious, ResponseCacheBase<FragmentsCache>.Instance.Find(Serial(frag)).EquipCharaId);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Equip_OfAFragmentAnotherCharacterHolds_MovesItOnlyAfterYes()
		{
			var frag = Fragment();
			// The fragment is marked on the server as Leon's (0) and put in Leon's first slot, so
			// both sides agree Leon holds it.
			frag["equip_chara_id"] = 0L;
			Player.Characters[0]["fragments"] = new List<object> { new Dictionary<string, object> { ["slot"] = 1L, ["serial_id"] = frag["serial_id"] } };
			Refresh();
			var scene = Open(QmaEnums.CharaId.Serious);
			Tap(Listed(scene, "content").Single(t => t.serialId == Serial(frag)));
			Click(Get<Button>(scene, "equipButton"));
			Assert.Contains("Leon has this fragment equipped. Move it?", Press("Leon has this fragment", "No"));
			// After "No", five frames pass with no Equip call sent.
			Frames(5);
			Assert.Equal(0, Count("character.Equip"));
			Click(Get<Button>(scene, "equipButton"));
			Press("Leon has this fragment", "Yes");
			Until(() => Listed(scene, "cardRoot").FirstOrDefault()?.serialId == Serial(frag));
			Assert.Equal(1L, frag["equip_chara_id"]);
			// Moving the fragment also clears Leon's first slot in the client cache.
			Assert.Equal(0UL, ResponseCacheBase<CharacterCache>.Instance.Find(QmaEnums.CharaId.Leon).GetFragmentsSet().Fragments1Serial);
		}

		[Fact]
		public void Remove_EmptiesTheSlotAndFreesTheFragment()
		{
			var frag = Fragment();
			frag["equip_chara_id"] = 1L;
			Player.Characters[1]["fragments"] = new List<object> { new Dictionary<string, object> { ["slot"] = 1L, ["serial_id"] = frag["serial_id"] } };
			Refresh();
			var scene = Open(QmaEnums.CharaId.Serious);
			Assert.Equal(Serial(frag), Listed(scene, "cardRoot")[0].serialId);
			// The pick list holds an entry with serial 0. Choosing it turns the equip button into
			// "Remove".
			Tap(Listed(scene, "content").First(t => t.serialId == 0));
			Assert.Equal("Remove", Texts(Get<Button>(scene, "equipButton")));
			Click(Get<Button>(scene, "equipButton"));
			Until(() => Count("character.Equip") == 1 && Listed(scene, "cardRoot")[0].serialId == 0);
			// The server marks a freed fragment with -1; the client cache shows this as
			// CharaId.Invalid.
			Assert.Equal(-1L, frag["equip_chara_id"]);
			Assert.Equal(QmaEnums.CharaId.Invalid, ResponseCacheBase<FragmentsCache>.Instance.Find(Serial(frag)).EquipCharaId);
		}

		[Fact]
		public void SlotsPastTheOpenCount_AreLockedWithTheirOpeningLevel()
		{
			Fragment();
			Refresh();
			var scene = Open(QmaEnums.CharaId.Serious);
			// Of the five tabs, the first three are usable and the last two are not.
			Assert.Equal(new[] { true, true, true, false, false }, Enumerable.Range(1, 5).Select(i => Get<Button>(scene, "tabButton" + i).interactable));
			var slots = Listed(scene, "cardRoot");
			// The slots array is taken first. The two frames let the thumbnails settle their
			// states before they are read.
			Frames(2);
			// With fragments_slot at 2 from the base class, slots 1 and 2 are Empty and slots 3
			// and 4 are locked, opening at Lv 10 and Lv 20.
			Assert.Equal(new[] { FragmentsThumbnail.ButtonState.Empty, FragmentsThumbnail.ButtonState.Empty, FragmentsThumbnail.ButtonState.LockedSlot, FragmentsThumbnail.ButtonState.LockedSlot }, slots.Select(t => t.buttonState));
			Assert.Contains("Opens at Lv 10", Texts(slots[2]));
			Assert.Contains("Opens at Lv 20", Texts(slots[3]));
		}

		[Fact]
		public void Avatar_WearsThePickedPart()
		{
			// Three parts are seeded: 101 and 102 of kind 1, and 201 of kind 4.
			Player.Extra["avatar"] = new[] { 101L, 102L, 201L }.Select(id => (object)new Dictionary<string, object> { ["avatar_id"] = id, ["kind"] = id == 201 ? 4L : 1L, ["get_date"] = "2026-01-01 00:00:00" }).ToList();
			Send(f => GameRequest.User.GetUserData(f, null, null));
			var scene = Open(QmaEnums.CharaId.Leon);
			// The mode button switches the list from equipment to avatar parts.
			Click(Get<Button>(scene, "modeChangeButton"));
			var content = Get<RectTransform>(scene, "content");
			Until(() => content.GetComponentsInChildren<CustomizeItemThumbnail>().Any());
			Frames(5);
			var parts = content.GetComponentsInChildren<CustomizeItemThumbnail>();
			// The list holds an entry with id 0 first, then part 101.
			Assert.Equal(new uint[] { 0, 101 }, parts.Select(t => t.avatarId));
			Tap(parts[1]);
			Frames(1);
			Click(Get<Button>(scene, "equipButton"));
			// Waits for both the server call and the cache's HeadId of 101, so neither check races
			// the reply.
			Until(() => Count("character.SetAvatar") == 1 && ResponseCacheBase<CharacterCache>.Instance.Find(QmaEnums.CharaId.Leon).EquipSet.HeadId == 101);
			Assert.Equal(101L, ((Dictionary<string, object>)((List<object>)Player.Characters[0]["avatar"]).Single())["avatar_id"]);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Weapon_EquipsThePickedWeaponAndNamesIt()
		{
			var w = new Dictionary<string, object> { ["serial_id"] = Server.State.NewId(), ["weapon_id"] = 1001L, ["weapon_base_id"] = 1001L, ["level"] = 1L, ["atk"] = 120L, ["lock"] = 0L, ["skill"] = new List<object>(), ["get_date"] = "2026-01-01 00:00:00" };
			Player.Weapons.Add(w);
			Refresh();
			var scene = Open(QmaEnums.CharaId.Serious);
			Click(Get<Button>(scene, "tabButton1"));
			var content = Get<RectTransform>(scene, "content");
			// Waits until the list holds two weapon thumbnails, the seeded one among them.
			Until(() => content.GetComponentsInChildren<WeaponThumbnail>().Length == 2);
			Tap(content.GetComponentsInChildren<WeaponThumbnail>().Single(t => t.serialId == Serial(w)));
			Frames(1);
			Click(Get<Button>(scene, "equipButton"));
			// The weapon name updating to this weapon's name is the signal that the equip round
			// trip finished.
			Until(() => Get<TMPro.TextMeshProUGUI>(scene, "weaponName").text == "Practice Sword");
			Assert.Equal(1, Count("character.Equip"));
			Assert.Equal(1L, w["equip_chara_id"]);
			Assert.Equal(Serial(w), ResponseCacheBase<CharacterCache>.Instance.Find(QmaEnums.CharaId.Serious).EquipSet.EquipWeaponSerial);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AtTheTotalPowerStep_TheTutorialMovesOnToWeapons()
		{
			// Sets the step on the server through the client request. The count taken next is the
			// baseline for the step the screen sends.
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.TotalPower, f));
			int sent = Count("tutorial.SetStep");
			Open(QmaEnums.CharaId.Leon);
			Until(() => ResponseCacheBase<TutorialCache>.Instance.Step == QmaEnums.TutorialStep.SetWeapon);
			// Opening the screen at TotalPower sends exactly one SetStep, moving on to SetWeapon.
			Assert.Equal(sent + 1, Count("tutorial.SetStep"));
		}

		[Fact]
		public void Recommend_EquipsTheStrongestFreeFragmentsAndAFittingWeapon()
		{
			Fragment();
			// Four fragments in all by atk/def: the default (40/30), second (80/60), worn
			// (400/350) and best (260/220).
			var second = Fragment(10201, 80, 60);
			var worn = Fragment(10501, 400, 350);
			var best = Fragment(10401, 260, 220);
			worn["equip_chara_id"] = 0L;
			// Leon holds worn, the strongest, so the recommendation must skip it.
			Player.Characters[0]["fragments"] = new List<object> { new Dictionary<string, object> { ["slot"] = 1L, ["serial_id"] = worn["serial_id"] } };
			var w = new Dictionary<string, object> { ["serial_id"] = Server.State.NewId(), ["weapon_id"] = 1001L, ["weapon_base_id"] = 1001L, ["level"] = 1L, ["atk"] = 120L, ["get_date"] = "2026-01-01 00:00:00" };
			Player.Weapons.Add(w);
			Refresh();
			var scene = Open(QmaEnums.CharaId.Serious);
			Click(Get<Button>(scene, "recommendButton"));
			var window = Get<RecommendWindow>(scene, "recommendWindow");
			Assert.True(window.gameObject.activeInHierarchy);
			// Only two slots are open, so the recommendation fills them with best then second. The
			// default fragment is left out, and locked slots 3 and 4 stay 0.
			Assert.Equal(new[] { Serial(best), Serial(second), 0UL, 0UL }, Get<GameObject>(window, "afterRoot").GetComponentsInChildren<FragmentsThumbnail>().Select(t => t.serialId));
			Click(Get<Button>(window, "decideButton"));
			Until(() => Count("character.Equip") == 1 && !window.gameObject.activeInHierarchy);
			var set = ResponseCacheBase<CharacterCache>.Instance.Find(QmaEnums.CharaId.Serious);
			Assert.Equal(new[] { Serial(best), Serial(second), 0UL, 0UL }, new[] { set.GetFragmentsSet().Fragments1Serial, set.GetFragmentsSet().Fragments2Serial, set.GetFragmentsSet().Fragments3Serial, set.GetFragmentsSet().Fragments4Serial });
			Assert.Equal(Serial(w), set.EquipSet.EquipWeaponSerial);
			// Leon still holds worn after the recommendation is applied.
			Assert.Equal(0L, worn["equip_chara_id"]);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Strength_TogglesTheStatusTableInPlaceOfTheModel()
		{
			var scene = Open(QmaEnums.CharaId.Serious);
			// The strength button toggles between the status table and the avatar model; a second
			// click restores the model.
			Click(Get<Button>(scene, "strengthButton"));
			Assert.True(Get<GameObject>(scene, "statusRoot").activeSelf);
			Assert.False(Get<GameObject>(scene, "avatarRoot").activeSelf);
			Assert.Contains("Serious", Texts(Get<StatusTable>(scene, "statusTable")));
			Click(Get<Button>(scene, "strengthButton"));
			Assert.False(Get<GameObject>(scene, "statusRoot").activeSelf);
			Assert.True(Get<GameObject>(scene, "avatarRoot").activeSelf);
			Assert.Empty(Errors);
		}
	}
}
