/*
 * Tests the limit break screen against the simulated server. Each test seeds fragments or charms,
 * refreshes, opens the screen through OpenScreen, picks a base and then a copy or charms,
 * confirms, and checks the server record, the caches, the result scene and the screen once the
 * result closes. After reads the FragmentsLimitBreakAfter panel, which shows the level cap with
 * its rise before the break and the new cap alone afterwards.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Fragments
{
	public class LimitBreakTests : EnhanceTest
	{
		static string After(Component scene) => Texts(Get<FragmentsLimitBreakAfter>(scene, "m_limitBreakAfter"));

		[Fact]
		public void LimitBreak_WithACopy_RaisesTheRankOnTheServerShowsTheResultAndKeepsTheBase()
		{
			Fragment(1, 10101);
			Fragment(2, 10101, level: 5, exp: 1000);
			Fragment(3, 10201);
			Refresh();
			var scene = OpenScreen<FragmentsLimitBreak>();
			// Only fragments with a usable material are tappable; 10201 has no copy, so it is off
			// and labelled as lacking materials.
			Assert.Equal(new[] { true, true, false }, new ulong[] { 1, 2, 3 }.Select(s => Interactable(Thumb(scene, s))));
			Assert.Contains("Not enough materials", Texts(Thumb(scene, 3)));

			Tap(Thumb(scene, 1));
			// After base 1 is picked, only its copy, serial 2, is offered.
			Assert.Equal(new ulong[] { 2 }, Thumbs(scene).Select(t => t.serialId));
			Tap(Thumb(scene, 2));
			// Cap 20 rising by 5, matching LevelMax 25 in the cache afterwards.
			Assert.Equal("20|▲5", After(scene));
			Assert.True(Decide(scene).Button.interactable);

			var dialog = Confirm(scene);
			Assert.StartsWith("Confirm|An enhanced fragment is included.\nUse the chosen materials?|No|Yes", Texts(dialog));
			// The copy is at level 5, so the enhanced warning needs the check box before Yes.
			Assert.False(DialogButton("Yes").interactable);
			Click(Get<Button>(dialog, "m_toggleCheck"));
			Click(DialogButton("Yes"));
			var result = Find<FragmentsLimitBreakResult>();
			Assert.Equal("fragments.LimitBreak", Sent.Last());
			Assert.Equal(new long[] { 1, 3 }, Player.Fragments.Select(f => (long)f["serial_id"]));
			// Serial 1 ends with rank 1 and the copy's level 5 and exp 1000, while serial 2 is
			// gone.
			Assert.Equal(new long[] { 1, 5, 1000 }, new[] { "rank", "level", "exp" }.Select(k => (long)Player.Fragments[0][k]));
			var cached = ResponseCacheBase<FragmentsCache>.Instance.Find(1);
			Assert.Equal((1, 25), (cached.Rank, cached.LevelMax));
			Frames(10);
			Assert.Equal("20|▲5", After(result));

			Click(Get<Button>(result, "_exitButton"));
			Until(() => !result);
			Frames(40);
			// After the result closes nothing is left to break with, so the empty marker shows and
			// the panel reads just the new cap.
			Assert.Empty(Thumbs(scene));
			Assert.True(Get<GameObject>(scene, "m_noneObj").activeSelf);
			Assert.Equal("25", After(scene));
			Assert.Empty(Errors);
		}

		[Fact]
		public void LimitBreak_WithTwentyFiveCharmsOfTheEmblem_SpendsThemWhileTooFewLeaveTheBaseLocked()
		{
			Fragment(1, 10203);
			Fragment(2, 10101);
			// Thirty charms; the break spends 25, leaving 5.
			Item(200001, 30);
			Refresh();
			var scene = OpenScreen<FragmentsLimitBreak>();
			Assert.True(Interactable(Thumb(scene, 1)));
			// Serial 2 has no copy and the charms do not count for it, so it is off.
			Assert.False(Interactable(Thumb(scene, 2)));

			Tap(Thumb(scene, 1));
			Assert.Equal(new uint[] { 200001 }, Thumbs(scene).Select(t => t.itemId));
			Tap(ItemThumb(scene, 200001));
			Assert.Contains("25 / 25", Texts(Get<ItemCombineUI>(scene, "m_combineUI")));
			Assert.StartsWith("Confirm|Use the chosen materials?|No|Yes", Texts(Confirm(scene)));
			Click(DialogButton("Yes"));
			var result = Find<FragmentsLimitBreakResult>();
			Assert.Equal(5L, Player.Items.Single()["num"]);
			Assert.Equal(1L, Player.Fragments[0]["rank"]);
			Assert.Equal(5u, ResponseCacheBase<ItemCache>.Instance.Find(200001).Num);
			Frames(10);
			// The result shows one thumbnail per spent charm, 25 in all.
			Assert.Equal(25, Get<Transform>(result, "_materialFragmentsRoot").GetComponentsInChildren<Thumbnail.ItemThumbnail>(true).Length);
			Assert.Empty(Errors);
		}

		[Fact]
		public void LimitBreak_PastRankFour_WarnsCapsTheRankAndTheBaseLeavesTheList()
		{
			// A rank 3 base with a rank 1 copy would pass rank 4, so the server stops at 4 and the
			// dialog warns.
			Fragment(1, 10101, rank: 3);
			Fragment(2, 10101, rank: 1);
			Fragment(3, 10102);
			Fragment(4, 10102);
			Refresh();
			var scene = OpenScreen<FragmentsLimitBreak>();
			Tap(Thumb(scene, 1));
			Tap(Thumb(scene, 2));
			// Cap 35 rising by 5.
			Assert.Equal("35|▲5", After(scene));
			var dialog = Confirm(scene);
			Assert.StartsWith("Confirm|A limit-broken fragment is included.\nThe rank reaches its cap; ranks past it are lost.\nUse the chosen materials?|No|Yes", Texts(dialog));
			Click(Get<Button>(dialog, "m_toggleCheck"));
			Click(DialogButton("Yes"));
			var result = Find<FragmentsLimitBreakResult>();
			Assert.Equal(4L, Player.Fragments[0]["rank"]);
			Frames(10);

			Click(Get<Button>(result, "_exitButton"));
			Until(() => !result);
			Frames(40);
			// After reaching rank 4 the base leaves the list and the chosen base is cleared,
			// leaving serials 3 and 4.
			Assert.Equal(new ulong[] { 3, 4 }, Thumbs(scene).Select(t => t.serialId).OrderBy(s => s));
			Assert.Null(Get<QmaFragmentsData>(scene, "m_baseFragmentsData"));
			Assert.Empty(Errors);
		}
	}
}
