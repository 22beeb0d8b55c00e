/*
 * Exercises the fragment enhance screen and its result scene against the simulated server. The
 * constructor lays out the result scene before any test opens it. Each test seeds fragments or
 * items, refreshes, opens the screen with OpenScreen, picks a base and then materials with Tap,
 * confirms through the dialog, and checks the server record, the client caches and the shown
 * texts. Where the server can return either of two experience values, both are allowed and later
 * text checks branch on the one returned.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Fragments
{
	public class EnhanceTests : EnhanceTest
	{
		/// <summary>The result scene's Animator on its root, which Awake has turned off, and its exit button off until the animation's OnAnimStart.</summary>
		public EnhanceTests() => SceneContent("FragmentsMargeResult", root =>
		{
			var result = root.GetComponent<FragmentsMargeResult>();
			SceneAnimator.OnRoot(result, "m_animator", "Assets/Animations/FragmentsMargeResult.controller", enabled: false);
			Get<Button>(result, "m_button").enabled = false;
		});

		[Fact]
		public void Enhance_BaseThenMaterial_CompositesOnTheServerShowsTheResultAndKeepsTheBase()
		{
			Fragment(1, 10101);
			Fragment(2, 10102);
			Fragment(3, 10201);
			Refresh();
			var scene = OpenScreen<FragmentsComposition>();
			// Before a base is chosen every owned fragment is listed and the decide button is off.
			Assert.Equal(new ulong[] { 1, 2, 3 }, Thumbs(scene).Select(t => t.serialId).OrderBy(s => s));
			Assert.False(Decide(scene).Button.interactable);

			Tap(Thumb(scene, 1));
			// Choosing a base takes it out of the list; what remains are candidate materials.
			Assert.Equal(new ulong[] { 2, 3 }, Thumbs(scene).Select(t => t.serialId).OrderBy(s => s));
			Tap(Thumb(scene, 3));
			Assert.True(Decide(scene).Button.interactable);
			// The expected preview lists each stat with its gain: one material adds 3 power, 2
			// attack and 1 defence here.
			Assert.Contains("Power|70|▲3|ATK|40|▲2|DEF|30|▲1", Texts(Get<Transform>(scene, "m_afterStatusRoot")));

			Assert.StartsWith("Confirm|Use the chosen materials?|No|Yes", Texts(Confirm(scene)));
			// With no risky material the check box row stays hidden and Yes is usable at once.
			Assert.False(Get<GameObject>(TopDialog(), "m_objRootCheck").activeSelf);
			Click(DialogButton("Yes"));
			var result = Find<FragmentsMargeResult>();
			Assert.Equal("fragments.Composite", Sent.Last());
			// Serial 3 was consumed as material; the base and the unpicked serial 2 remain.
			Assert.Equal(new long[] { 1, 2 }, Player.Fragments.Select(f => (long)f["serial_id"]));
			long exp = (long)Player.Fragments[0]["exp"];
			// The composite returns 240 or 360 exp; the result texts below are chosen to match
			// whichever came back.
			Assert.Contains(exp, new long[] { 240, 360 });
			Assert.Equal((uint)exp, ResponseCacheBase<FragmentsCache>.Instance.Find(1).Exp);
			Assert.Null(ResponseCacheBase<FragmentsCache>.Instance.Find(3));
			Frames(10);
			Assert.Contains(exp == 240 ? "Power|70|▲3|ATK|40|▲2|DEF|30|▲1" : "Power|70|▲7|ATK|40|▲4|DEF|30|▲3", Texts(result));
			Until(() => Get<Button>(result, "m_button").enabled);
			// The message uses full-width spaces and ends with a newline; at 360 exp only the
			// level is fixed and the stat gains are matched as digits.
			Assert.Matches(exp == 240 ? "^LV　2\nATK　＋2　DEF　＋1\n$" : "^LV　3\nATK　＋[0-9]+　DEF　＋[0-9]+\n$", Get<Text>(result, "m_textMessage").text);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Enhance_RiskyMaterialsAndTheLevelCap_WarnLockTheRestAndYesWaitsForTheCheckBox()
		{
			// Level 19 with 18000 exp is one level under the cap of 20, so the materials overflow
			// it and the cap warning appears.
			Fragment(1, 10101, level: 19, exp: 18000);
			Fragment(2, 10101, level: 3, rank: 1, exp: 300);
			Fragment(3, 10501);
			Fragment(4, 10102);
			Fragment(5, 10102, locked: true);
			Refresh();
			var scene = OpenScreen<FragmentsComposition>();
			Tap(Thumb(scene, 1));
			// The locked fragment is never offered as a material.
			Assert.False(Interactable(Thumb(scene, 5)));
			Tap(Thumb(scene, 2));
			Assert.True(Interactable(Thumb(scene, 4)));
			Tap(Thumb(scene, 3));
			// Once the third material is picked, fragment 4 can no longer be added.
			Assert.False(Interactable(Thumb(scene, 4)));

			var dialog = Confirm(scene);
			Assert.StartsWith("Confirm|An enhanced fragment is included.\nA limit-broken fragment is included.\nA rare fragment is included.\nA copy of the base is included; it could break the base's limit instead.\nThe base reaches its level cap; experience past it is lost.\nUse the chosen materials?|No|Yes", Texts(dialog));
			// With warnings present the check box row shows and Yes stays off until the box is
			// ticked.
			Assert.True(Get<GameObject>(dialog, "m_objRootCheck").activeSelf);
			Assert.False(DialogButton("Yes").interactable);
			Click(DialogButton("No"));
			Frames(5);
			// Pressing No sends no composite request.
			Assert.DoesNotContain("fragments.Composite", Sent);

			dialog = Confirm(scene);
			// On the reopened dialog, ticking the box is what enables Yes.
			Click(Get<Button>(dialog, "m_toggleCheck"));
			Assert.True(DialogButton("Yes").interactable);
			Click(DialogButton("Yes"));
			Find<FragmentsMargeResult>();
			Assert.Equal(new long[] { 1, 4, 5 }, Player.Fragments.Select(f => (long)f["serial_id"]));
			// The base stops at level 20 with 19000 exp; the experience past the cap is not kept.
			Assert.Equal(new long[] { 20, 19000 }, new[] { (long)Player.Fragments[0]["level"], (long)Player.Fragments[0]["exp"] });
			Assert.Empty(Errors);
		}

		[Fact]
		public void Enhance_MaterialLockedMeanwhile_ServerRefusesAndTheScreenLeavesAfterTheError()
		{
			Fragment(1, 10101);
			var material = Fragment(2, 10102);
			Refresh();
			var scene = OpenScreen<FragmentsComposition>();
			Tap(Thumb(scene, 1));
			Tap(Thumb(scene, 2));
			// Locking the material on the server after it was picked makes the composite request
			// come back with status 400.
			material["lock"] = 1L;
			Confirm(scene);
			Click(DialogButton("Yes"));
			Press("Connection failed", "OK");
			// A destroyed Unity object compares false, so this waits for the screen to be
			// destroyed.
			Until(() => !scene);
			Assert.Equal(("fragments.Composite", "400"), UnityPlayer.Host.Requests.Last());
			Assert.Equal(2, Player.Fragments.Count);
			Assert.Null(Object.FindObjectOfType<FragmentsMargeResult>());
		}

		[Fact]
		public void Enhance_WithExpCrystals_TheNumberDialogSetsHowManyAndTheServerSpendsThem()
		{
			Fragment(1, 10101);
			Item(300001, 3);
			Refresh();
			var scene = OpenScreen<FragmentsComposition>();
			Tap(Thumb(scene, 1));
			var crystal = Get<FragmentsCompositionItemList>(scene, "m_itemList").GetComponentsInChildren<Thumbnail.ItemThumbnail>(true).Single();
			Assert.Equal(300001u, crystal.itemId);
			Tap(crystal);
			var number = Find<DialogNumberPrefab>();
			// One press of plus then OK leaves two crystals chosen, as the combine UI's "2 / 20"
			// shows.
			Click(Get<Button>(number, "plusButton"));
			Click(Get<Button>(number, "okButton"));
			Frames(5);
			Assert.Contains("2 / 20", Texts(Get<ItemCombineUI>(scene, "m_combineUI")));
			Assert.Contains("Power|70|▲31|ATK|40|▲18|DEF|30|▲13|Lv1|あと 100|▲9", Texts(scene));

			Confirm(scene);
			Click(DialogButton("Yes"));
			Find<FragmentsMargeResult>();
			// Two of the three crystals are spent, leaving 1 in both the server record and the
			// item cache.
			Assert.Equal(1L, Player.Items.Single()["num"]);
			Assert.Contains((long)Player.Fragments[0]["exp"], new long[] { 4800, 7200 });
			Assert.Equal(1u, ResponseCacheBase<ItemCache>.Instance.Find(300001).Num);
			Assert.Empty(Errors);
		}

		[Fact]
		public void Enhance_OpenedFromAFragmentsDetail_StartsAtTheMaterialsOfThatBase()
		{
			Fragment(1, 10101, level: 4, exp: 700);
			Fragment(2, 10102);
			Refresh();
			// Passing fragmentsData as the detail scene does skips base selection: only serial 2
			// is listed and the gauge starts at the base's level 4.
			var scene = OpenScreen<FragmentsComposition>(new System.Collections.Hashtable { ["fragmentsData"] = ResponseCacheBase<FragmentsCache>.Instance.Find(1) });
			Assert.Equal(new ulong[] { 2 }, Thumbs(scene).Select(t => t.serialId));
			Assert.StartsWith("Lv4|", Texts(Get<Transform>(scene, "m_gaugeRoot")));
			// Nothing is picked yet, so the charm reads zero of twenty.
			Assert.Contains("Wooden Charm|0 / 20", Texts(Get<ItemCombineUI>(scene, "m_combineUI")));
			Tap(Thumb(scene, 2));
			Assert.True(Decide(scene).Button.interactable);
		}
	}
}
