/*
 * Drives the weapon skill-slot screen end to end, with each test seeding weapons, fragments and
 * magica in the server state. The constructor shows the merge screen's button, fragment panel and
 * slot row, and gives the result screen its animator. A run then opens the screen and picks a
 * weapon, a fragment and a slot, in that order, before pressing the set button. Assertions check
 * the server state, the client caches and, where the merge goes through, the result screen.
 */
using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Weapons
{
	/// <summary>The skill slot screen; the scene file shows the button, the fragment panel and the slot row.</summary>
	public class SkillSlotTests : WeaponPickTest
	{
		public SkillSlotTests()
		{
			SceneContent("WeaponFragmentsMarge", root =>
			{
				var screen = root.GetComponent<WeaponFragmentsMarge>();
				foreach (var f in new[] { "m_buttonLevelUp", "m_marqueeList", "m_slotRoot" }) Get<Component>(screen, f).gameObject.SetActive(true);
			});
			SceneContent("WeaponFragmentsMargeResult", root => SceneAnimator.OnRoot(root.GetComponent<WeaponFragmentsMargeResult>(), "m_animator", "Assets/Animations/FragmentsCombine.controller"));
		}

		/// <summary>A weapon whose slots hold these skills (0 an empty slot).</summary>
		Dictionary<string, object> Slotted(long weaponId, params long[] skills)
		{
			// The slot count follows the arguments: Slotted(1002, 1001, 0, 0) gives three slots,
			// skill 1001 in the first and two empty ones.
			var w = Weapon(weaponId, maxSkill: skills.Length);
			// Replaces the empty list Weapon built (skills defaults to 0) with one entry per slot,
			// zeros included, so empty slots keep their positions.
			w["skill"] = skills.Select(s => (object)new Dictionary<string, object> { ["skill_id"] = s }).ToList();
			return w;
		}

		WeaponFragmentsMarge OpenSlots()
		{
			// Refreshing first lets the game read back the weapons and fragments just seeded in
			// the server state; without it the pickers would not list them.
			Refresh();
			var screen = Open<WeaponFragmentsMarge>("WeaponFragmentsMarge");
			Frames(3);
			return screen;
		}

		static WeaponFragmentsMargeMarqueeList Panel(WeaponFragmentsMarge s) => Get<WeaponFragmentsMargeMarqueeList>(s, "m_marqueeList");
		static List<WeaponSlotParts> Slots(WeaponFragmentsMarge s) => Get<List<WeaponSlotParts>>(s, "m_skillSlotList");
		static ExecutionButton SetButton(WeaponFragmentsMarge s) => Get<ExecutionButton>(s, "m_buttonLevelUp");

		static void PickWeapon(WeaponFragmentsMarge s, Dictionary<string, object> w)
		{
			// Opens the weapon picker from the base thumbnail and waits for it to close, so the
			// slot row then shows that weapon's skills.
			Tap(Get<WeaponThumbnail>(s, "m_baseWeaponThumb"));
			Tap(Shown(w));
			Closed();
		}

		/// <summary>The fragment panel tapped, the fragment selected in the list and the list left.</summary>
		static void PickFragment(WeaponFragmentsMarge s, Dictionary<string, object> f)
		{
			// Exit leaves the fragment list and Closed waits for it to go before the panel is
			// read.
			Tap(Get<FragmentsThumbnail>(Panel(s), "m_materialFragmentsThumb"));
			Tap(Shown(f));
			Exit();
			Closed();
			Frames(3);
		}

		static void TapSlot(WeaponFragmentsMarge s, int i)
		{
			Click(Get<Button>(Slots(s)[i], "m_buttonSlot"));
			// The frames let the selection icon and the set button's price follow the tapped slot.
			Frames(3);
		}

		[Fact]
		public void SkillSlot_WeaponThenFragmentThenSlot_SetsTheDrawnSkillOnTheServerAndOpensTheResult_ALockedFragmentCannotBePicked()
		{
			Player.Magica = 30000;
			var w = Slotted(1002, 1001, 0, 0);
			Weapon(1001);
			var f = Fragment(Server.State.NewId(), 10101);
			// The locked fragment must show disabled in the picker, and it stays in
			// Player.Fragments after the merge.
			var held = Fragment(Server.State.NewId(), 10101, locked: true);
			var screen = OpenSlots();
			Tap(Get<WeaponThumbnail>(screen, "m_baseWeaponThumb"));
			Assert.Equal(new[] { Serial(w) }, Shown().Select(t => t.serialId));
			Tap(Shown(w));
			Closed();
			Assert.Equal(new[] { "Quick Wit", "空スロット", "空スロット" }, Slots(screen).Select(p => Get<TextMeshProUGUI>(p, "m_textSkillName").text));
			Assert.False(SetButton(screen).Button.interactable);

			Tap(Get<FragmentsThumbnail>(Panel(screen), "m_materialFragmentsThumb"));
			Assert.False(Enabled(Shown(held)));
			Tap(Shown(f));
			Exit();
			Closed();
			Frames(3);
			Assert.Equal("Quick Wit", Texts(Get<Transform>(Panel(screen), "m_deathblowSlotRoot")));
			// With a weapon and a fragment but no slot chosen, the set button stays disabled.
			Assert.False(SetButton(screen).Button.interactable);
			TapSlot(screen, 1);
			Assert.True(Get<Image>(Slots(screen)[1], "m_imageSelectIcon").gameObject.activeSelf);
			// Slot index 1 with fragment 10101 costs 20000, against 3000 for index 0 in the next
			// test.
			Assert.Equal(20000u, SetButton(screen).Price);
			Assert.True(SetButton(screen).Button.interactable);

			Click(SetButton(screen).Button);
			Frames(3);
			Assert.Contains("合成します。よろしいですか？", Press("合成します", "Yes"));
			var result = Find<WeaponFragmentsMargeResult>();
			Assert.Equal(1, Count("weapon.AddSkill"));
			Assert.Equal(new long[] { 1001, 1001, 0 }, ((List<object>)w["skill"]).Select(x => (long)((Dictionary<string, object>)x)["skill_id"]));
			Assert.Equal(new[] { held }, Player.Fragments);
			// 30000 held minus the 20000 price leaves 10000, and the same figure must reach the
			// client's user data cache.
			Assert.Equal(10000, Player.Magica);
			Assert.Equal(new uint[] { 1001, 1001, 0 }, WeaponCache.Instance.Find(Serial(w)).Skill);
			Assert.Null(ResponseCacheBase<FragmentsCache>.Instance.Find(Serial(f)));
			Assert.Equal(10000u, ResponseCacheBase<UserDataCache>.Instance.Get().Magica);
			// The result counts slots from one, so index 1 tapped earlier shows as slot 2.
			Assert.Equal(2, Get<int>(result, "m_slotNumber"));
			Assert.Equal(new uint[] { 1001, 1001, 0 }, Get<QmaWeaponInstanceData>(result, "m_weaponDataMargeAfter").Skill);
			Until(() => Get<Text>(result, "m_textMessage").text != "");
			Assert.StartsWith("Oak Staff　ATK：120　DEF：0　TEC：0\nQuick Wit　\n", Get<Text>(result, "m_textMessage").text);
			Assert.Empty(Errors);
		}

		[Fact]
		public void SkillSlot_AWeaponWithNoSkillYet_IsOfferedWithItsEmptySlotsAndTakesItsFirstSkill()
		{
			Player.Magica = 3000;
			var w = Weapon(1002, maxSkill: 2);
			var f = Fragment(Server.State.NewId(), 10101);
			var screen = OpenSlots();
			PickWeapon(screen, w);
			Assert.Equal(new[] { "空スロット", "空スロット" }, Slots(screen).Select(p => Get<TextMeshProUGUI>(p, "m_textSkillName").text));
			PickFragment(screen, f);
			TapSlot(screen, 0);
			Assert.Equal(3000u, SetButton(screen).Price);
			Click(SetButton(screen).Button);
			Frames(3);
			Press("合成します", "Yes");
			var result = Find<WeaponFragmentsMargeResult>();
			Assert.Equal(new uint[] { 1001 }, WeaponCache.Instance.Find(Serial(w)).Skill);
			Until(() => Get<Text>(result, "m_textMessage").text != "");
			Assert.StartsWith("Oak Staff　ATK：120　DEF：0　TEC：0\nQuick Wit　\n", Get<Text>(result, "m_textMessage").text);
			Assert.Empty(Errors);
		}

		[Fact]
		public void SkillSlot_EnhancedLimitBrokenOrRareFragment_WarnsAndYesWaitsForTheCheckBox_NoSendsNothing()
		{
			Player.Magica = 30000;
			var w = Slotted(1002, 0, 0);
			// Level 2 and rank 1 on fragment 10301 raise the warnings checked below, one line
			// each.
			var f = Fragment(Server.State.NewId(), 10301, level: 2, rank: 1);
			var screen = OpenSlots();
			PickWeapon(screen, w);
			PickFragment(screen, f);
			TapSlot(screen, 0);
			Assert.Equal(10000u, SetButton(screen).Price);
			Click(SetButton(screen).Button);
			Frames(3);
			Assert.Contains("An enhanced fragment is included.\nA limit-broken fragment is included.\nA rare fragment is included.\n合成します。よろしいですか？", Texts(TopDialog()));
			// Yes stays disabled until the dialog's check box is toggled.
			Assert.False(DialogButton("Yes").interactable);
			Click(DialogButton("No"));
			Frames(5);
			// Answering No must leave the server untouched.
			Assert.Equal(0, Count("weapon.AddSkill"));

			Click(SetButton(screen).Button);
			Frames(3);
			Click(Get<Button>(TopDialog(), "m_toggleCheck"));
			Click(DialogButton("Yes"));
			Find<WeaponFragmentsMargeResult>();
			Assert.Equal(1, Count("weapon.AddSkill"));
			Assert.Empty(Player.Fragments);
			// 30000 minus the 10000 price leaves 20000.
			Assert.Equal(20000, Player.Magica);
		}

		[Fact]
		public void SkillSlot_WithoutEnoughMagica_WarnsTheServerRefusesAndTheScreenLeaves()
		{
			// 2999 is one short of the 3000 a 10101 fragment cost in the first slot in the second
			// test.
			Player.Magica = 2999;
			var w = Slotted(1002, 0);
			var f = Fragment(Server.State.NewId(), 10101);
			var screen = OpenSlots();
			PickWeapon(screen, w);
			PickFragment(screen, f);
			TapSlot(screen, 0);
			Click(SetButton(screen).Button);
			// The client warns but still lets the confirm dialog through, so the request reaches
			// the server.
			Assert.Equal("Not enough magica.", Popup());
			Frames(3);
			Press("合成します", "Yes");
			Press("Connection failed", "OK");
			Until(() => !screen);
			// The server refuses with 400, so the fragment, the magica and the empty slot all stay
			// as seeded.
			Assert.Equal(("weapon.AddSkill", "400"), UnityPlayer.Host.Requests.Last());
			Assert.Single(Player.Fragments);
			Assert.Equal(2999, Player.Magica);
			Assert.Equal(0L, ((Dictionary<string, object>)((List<object>)w["skill"])[0])["skill_id"]);
		}
	}
}
