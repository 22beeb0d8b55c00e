/*
 * Checks the TotalPower singleton's count-up. A refresh that raises the deck power clones a popup
 * that shows ▲ with the gain and counts its number up to the new total, then goes away. A refresh
 * with no change makes no clone.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.Lists
{
	public class TotalPowerTests : ListsTest
	{
		[Fact]
		public void ARaisedDeckPower_PlaysTheCountUpFromTheLastValue_AndTheSameValuePlaysNothing()
		{
			var power = SingletonBehaviour<TotalPower>.Instance;
			Refresh();
			var before = ResponseCacheUtil.GetTotalPower();
			Frames(2);
			// The first refresh leaves the power as it was, so no popup is made.
			Assert.Null(Get<GameObject>(power, "clone"));
			// Raising one character's attack raises the total.
			Player.Characters[0]["atk"] = 300L;
			Refresh();
			var after = ResponseCacheUtil.GetTotalPower();
			Assert.True(after > before);
			GameObject clone = null;
			Until(() => (clone = Get<GameObject>(power, "clone")) != null);
			var shown = clone.GetComponent<TotalPowerPrefab>();
			// The gain is shown as ▲ followed by after minus before; a rise from 1000 to 1200
			// would read "▲200".
			Assert.Equal("▲" + (after - before), Get<GameObject>(shown, "upObject").GetComponent<TextMeshProUGUI>().text);
			Assert.False(Get<GameObject>(shown, "downObject").activeSelf);
			Until(() => Get<TextMeshProUGUI>(shown, "num").text == after.ToString());
			// The clone is destroyed once the count-up ends, and a destroyed object compares equal
			// to null.
			Until(() => clone == null);
			Refresh();
			Frames(2);
			// Refreshing with the same value makes no new clone.
			Assert.Null(Get<GameObject>(power, "clone"));
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}
	}
}
