/*
 * Tests the fuse screen (WeaponMarge). A base and its materials are picked through thumbnail lists
 * built at run time. The tests check the preview text, price and confirmation dialogs, then the
 * server state, caches and result screen. WeaponPickTest holds the list helpers, and Pick fixes
 * the order: tap the base slot, pick, wait for Closed; tap the material slot, pick each material,
 * Exit, wait for Closed. The choice only reaches the screen after the list has slid out.
 */
using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Weapons
{
	/// <summary>Screens that pick from the thumbnail lists their code makes from the list prefabs.</summary>
	public abstract class WeaponPickTest : WeaponsTest
	{
		protected static void Tap(ThumbnailBase t) => Click(Get<LongTapButton>(t, "m_button"));
		protected static bool Enabled(ThumbnailBase t) => Get<LongTapButton>(t, "m_button").interactable;
		/// <summary>
		/// First throws when no button in the top dialog has a text equal to the label.
		/// </summary>
		protected static Button DialogButton(string label) => TopDialog().GetComponentsInChildren<Button>().First(b => b.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == label));

		/// <summary>The thumbnails of the list once it is filled and has slid in.</summary>
		protected static List<ThumbnailBase> Shown()
		{
			ThumbnailListBase list = null;
			// Only loaded lists are found, and the first one with at least one thumbnail is taken.
			Until(() => (list = Object.FindObjectsOfType<ThumbnailListBase>().FirstOrDefault(l => Get<List<ThumbnailBase>>(l, "m_thumbnailList").Count > 0)) != null);
			// A fixed frame count lets the slide-in finish before thumbnails are tapped.
			Frames(70);
			return Get<List<ThumbnailBase>>(list, "m_thumbnailList");
		}
		/// <summary>
		/// Single throws when the weapon's serial is missing from the list or appears twice.
		/// </summary>
		protected static ThumbnailBase Shown(Dictionary<string, object> owned) => Shown().Single(t => t.serialId == Serial(owned));
		protected static void Exit() => Click(Get<Button>(Object.FindObjectOfType<ThumbnailListBase>(), "m_buttonExit"));
		/// <summary>Waits for the list to slide out and hand on the choice.</summary>
		protected static void Closed() => Until(() => Object.FindObjectOfType<ThumbnailListBase>() == null);

		protected static string Popup() => Get<Text>(Find<PopupMessage>(), "m_textMessage").text;
	}

	/// <summary>The fuse screen; its scene file shows the fuse button and the material slots.</summary>
	public class WeaponFuseTests : WeaponPickTest
	{
		public WeaponFuseTests()
		{
			SceneContent("WeaponMarge", root =>
			{
				var fuse = root.GetComponent<WeaponMarge>();
				// Both objects are switched on, since the tests read and click them.
				foreach (var f in new[] { "m_buttonLevelUp", "m_materialRoot" }) Get<Component>(fuse, f).gameObject.SetActive(true);
			});
			SceneContent("WeaponMargeResult", root => SceneAnimator.OnRoot(root.GetComponent<WeaponMargeResult>(), "m_animator", "Assets/Animations/FragmentsCombine.controller"));
		}

		WeaponMarge OpenFuse()
		{
			// Refresh makes the game read the weapons seeded with Weapon before the screen opens.
			Refresh();
			var fuse = Open<WeaponMarge>("WeaponMarge");
			Frames(3);
			return fuse;
		}

		static WeaponThumbnail BaseSlot(WeaponMarge fuse) => Get<WeaponThumbnail>(fuse, "m_baseWeaponThumb");
		/// <summary>
		/// Only the first material slot is tapped. Its list accepts several picks before Exit.
		/// </summary>
		static WeaponThumbnail MaterialSlot(WeaponMarge fuse) => Get<List<WeaponThumbnail>>(fuse, "m_materialWeaponThumbList")[0];
		static ExecutionButton FuseButton(WeaponMarge fuse) => Get<ExecutionButton>(fuse, "m_buttonLevelUp");
		static string Preview(WeaponMarge fuse) => Get<Text>(fuse, "m_resultText").text;

		/// <summary>Base tapped in the list, then the materials tapped and the list left by its exit button.</summary>
		static void Pick(WeaponMarge fuse, Dictionary<string, object> b, params Dictionary<string, object>[] materials)
		{
			Tap(BaseSlot(fuse));
			Tap(Shown(b));
			Closed();
			Tap(MaterialSlot(fuse));
			foreach (var m in materials) Tap(Shown(m));
			Exit();
			Closed();
		}

		[Fact]
		public void Fuse_BaseThenSameKindMaterials_RaisesTheBaseOnTheServerAndOpensTheResult()
		{
			// 3000 magica minus the 2002 price leaves the 998 checked below.
			Player.Magica = 3000;
			var b = Weapon(1001);
			var m1 = Weapon(1001);
			var m2 = Weapon(1001);
			var staff = Weapon(1002);
			var fuse = OpenFuse();
			Tap(BaseSlot(fuse));
			// The staff is listed but disabled in the base list.
			Assert.False(Enabled(Shown(staff)));
			Tap(Shown(b));
			Closed();
			Assert.Equal("Practice Sword", Get<Text>(fuse, "m_weaponNameText").text);
			Tap(MaterialSlot(fuse));
			// The material list holds only m1 and m2, not the base and not the staff. The serials
			// are sorted before comparing.
			Assert.Equal(new[] { Serial(m1), Serial(m2) }, Shown().Select(t => t.serialId).OrderBy(x => x));
			Tap(Shown(m1));
			Tap(Shown(m2));
			Exit();
			Closed();
			// Two level-0 materials take the base from +0 to +2.
			Assert.StartsWith("<color=#ffffff>強化値：＋ 0 → </color>＋ 2\n", Preview(fuse));
			Assert.Equal(2002u, FuseButton(fuse).Price);
			Assert.True(FuseButton(fuse).Button.interactable);

			Click(FuseButton(fuse).Button);
			Frames(3);
			Assert.Contains("合成します。よろしいですか？", Press("合成します", "Yes"));
			var result = Find<WeaponMargeResult>();
			Assert.Equal(1, Count("weapon.Composite"));
			// Both materials are gone from the server state, and the base keeps its place ahead of
			// the staff.
			Assert.Equal(new[] { b, staff }, Player.Weapons);
			Assert.Equal(2L, b["level"]);
			Assert.Equal(998, Player.Magica);
			Assert.Equal(new[] { Serial(b), Serial(staff) }, WeaponCache.Instance.List.Select(w => w.SerialId));
			Assert.Equal(2u, WeaponCache.Instance.Find(Serial(b)).level);
			Assert.Equal(998u, ResponseCacheBase<UserDataCache>.Instance.Get().Magica);
			Assert.Equal(2u, Get<QmaWeaponInstanceData>(result, "m_weaponDataMargeAfter").level);
			Assert.Equal(2, Get<List<QmaTableTypes.WeaponDetail>>(result, "m_sozaiWeapons").Count);
			// The plus message fills in later than the main text, so the test waits before
			// comparing.
			Until(() => Get<Text>(result, "m_textPlusMessage").text != "");
			// The two texts are joined with "|" so one assertion checks both.
			Assert.Equal("Practice Sword　ATK：120　DEF：0　TEC：0　|＋2", Get<Text>(result, "m_textMessage").text + "|" + Get<Text>(result, "m_textPlusMessage").text);
			Assert.Equal(2, Get<Transform>(result, "m_transformSozaiRoot").GetComponentsInChildren<WeaponListMixAnimSozai>(true).Length);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Fuse_EnhancedOrSkilledMaterials_WarnAndYesWaitsForTheCheckBox_NoSendsNothing()
		{
			Player.Magica = 3000;
			var b = Weapon(1001);
			var levelled = Weapon(1001, level: 1);
			var skilled = Weapon(1001, skills: 1, maxSkill: 1);
			var fuse = OpenFuse();
			Pick(fuse, b, levelled, skilled);
			// One level-1 and one level-0 material give +3 here, against +2 for two level-0 ones.
			// The price stays 2002 for two materials.
			Assert.StartsWith("<color=#ffffff>強化値：＋ 0 → </color>＋ 3\n", Preview(fuse));
			Assert.Equal(2002u, FuseButton(fuse).Price);
			Click(FuseButton(fuse).Button);
			Frames(3);
			var dialog = TopDialog();
			Assert.Contains("An enhanced weapon is included.\nA weapon with skills is included.\n合成します。よろしいですか？", Texts(dialog));
			// Yes stays disabled until the check box is pressed, and No sends no request.
			Assert.False(DialogButton("Yes").interactable);
			Click(DialogButton("No"));
			Frames(5);
			Assert.Equal(0, Count("weapon.Composite"));

			Click(FuseButton(fuse).Button);
			Frames(3);
			// The check box is a Button, so it is clicked rather than toggled.
			Click(Get<Button>(TopDialog(), "m_toggleCheck"));
			Assert.True(DialogButton("Yes").interactable);
			Click(DialogButton("Yes"));
			Find<WeaponMargeResult>();
			Assert.Equal(new[] { b }, Player.Weapons);
			Assert.Equal(3L, b["level"]);
			Assert.Equal(998, Player.Magica);
		}

		[Fact]
		public void Fuse_EquippedOrLockedMaterialsCannotBePicked_AndOneLockedMeanwhileIsRefusedByTheServer()
		{
			Player.Magica = 3000;
			Deck();
			var b = Weapon(1001);
			var worn = Weapon(1001);
			var m = Weapon(1001);
			var locked = Weapon(1001, locked: true);
			// Equipping worn on the first deck character is what makes it unpickable as a
			// material.
			Player.Characters[0]["weapon"] = new Dictionary<string, object> { ["serial_id"] = worn["serial_id"], ["weapon_id"] = 1001L };
			var fuse = OpenFuse();
			Tap(BaseSlot(fuse));
			Tap(Shown(b));
			Closed();
			Tap(MaterialSlot(fuse));
			Assert.False(Enabled(Shown(worn)));
			Assert.False(Enabled(Shown(locked)));
			Assert.True(Enabled(Shown(m)));
			Tap(Shown(m));
			Exit();
			Closed();
			// m is locked only after it was picked, so the client still sends it and the server
			// answers 400.
			m["lock"] = 1L;
			Click(FuseButton(fuse).Button);
			Frames(3);
			Press("合成します", "Yes");
			Press("Connection failed", "OK");
			Until(() => !fuse);
			// Each request is recorded as a name and status pair.
			Assert.Equal(("weapon.Composite", "400"), UnityPlayer.Host.Requests.Last());
			// All four weapons remain and no magica is spent.
			Assert.Equal(4, Player.Weapons.Count);
			Assert.Equal(3000, Player.Magica);
		}

		[Fact]
		public void Fuse_WithoutEnoughMagica_WarnsTheServerRefusesAndTheScreenLeaves()
		{
			// 400 magica is short of the 500 price for one material.
			Player.Magica = 400;
			var b = Weapon(1001);
			var m = Weapon(1001);
			var fuse = OpenFuse();
			Pick(fuse, b, m);
			Assert.Equal(500u, FuseButton(fuse).Price);
			Click(FuseButton(fuse).Button);
			// The popup appears on the click itself, yet the dialog still follows and the request
			// is still sent.
			Assert.Equal("Not enough magica.", Popup());
			Frames(3);
			Press("合成します", "Yes");
			Until(() => Count("weapon.Composite") == 1);
			Press("Connection failed", "OK");
			Until(() => !fuse);
			Assert.Equal(2, Player.Weapons.Count);
			Assert.Equal(400, Player.Magica);
			Assert.Equal(0L, b["level"]);
			Assert.Null(Object.FindObjectOfType<WeaponMargeResult>());
		}

		[Fact]
		public void Fuse_ToLevel99_TheBaseLeavesItsSlot_AndRemoveAllShowsNoStatsOfIt()
		{
			Player.Magica = 3000;
			// Level 98 plus one level-0 material reaches 99.
			var b = Weapon(1001, level: 98);
			var m = Weapon(1001);
			var fuse = OpenFuse();
			Pick(fuse, b, m);
			Click(FuseButton(fuse).Button);
			Frames(3);
			Press("合成します", "Yes");
			var result = Find<WeaponMargeResult>();
			Assert.Equal(99L, b["level"]);
			Click(Get<Button>(result, "m_button"));
			Until(() => !result);
			Frames(3);
			// After the result closes, the base slot is empty and the name text is cleared.
			Assert.Equal(WeaponThumbnail.ButtonState.EmptyButton, BaseSlot(fuse).buttonState);
			Assert.Equal("", Get<Text>(fuse, "m_weaponNameText").text);
			Click(Get<Button>(fuse, "m_allRemoveButton"));
			// With no base left, removing all leaves the preview fully empty.
			Assert.Equal("", Preview(fuse));
			Assert.False(FuseButton(fuse).Button.interactable);
		}

		[Fact]
		public void Fuse_RemoveAll_EmptiesTheMaterialSlotsAndDisablesFusing()
		{
			var b = Weapon(1001);
			var m = Weapon(1001);
			var fuse = OpenFuse();
			Pick(fuse, b, m);
			Assert.True(FuseButton(fuse).Button.interactable);
			Click(Get<Button>(fuse, "m_allRemoveButton"));
			Assert.Empty(Get<List<ulong>>(fuse, "m_materialIDList"));
			Assert.False(FuseButton(fuse).Button.interactable);
			// With no materials, the preview shows +0 and no arrow.
			Assert.StartsWith("<color=#ffffff>強化値：＋ 0</color>", Preview(fuse));
			Tap(MaterialSlot(fuse));
			// Reopening the list shows the removed material as unselected.
			Assert.False(Shown(m).selected);
		}
	}
}
