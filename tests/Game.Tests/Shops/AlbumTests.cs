/*
 * Checks the album list against the player's fragment records: one row per entry, each row's level
 * and gauge, and growth raising the level.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class AlbumTests : ShopsTest
	{
		/// <summary>The scene holds its node manager and the list's root active.</summary>
		public AlbumTests() => SceneActive("Dictionary", "m_nodeManager", "m_nodeListRoot");

		/// <summary>
		/// A button counts as shown when its parent object is active.
		/// </summary>
		static bool Shown(AlbumNode node, string button) => Get<Button>(node, button).transform.parent.gameObject.activeSelf;

		[Fact]
		public void Album_ARowForEachNormalFragment_AFullGaugeOffersGrowth_WhichRaisesItsLevel()
		{
			// Each entry is a (level, exp) pair. Lv1 with 3 of 3 fills the gauge and offers
			// growth; Lv1 with 0 of 3 offers move instead.
			Player.Album[10101] = (1, 3);
			Player.Album[10102] = (1, 0);
			var scene = Open<DictionaryScene>("Dictionary");
			var root = Get<Transform>(scene, "m_nodeListRoot");
			Until(() => root.GetComponentsInChildren<AlbumNode>().Length == 2);
			var nodes = root.GetComponentsInChildren<AlbumNode>();
			Assert.Equal(new[] { ("修練Lv1", "3/3"), ("修練Lv1", "0/3") }, nodes.Select(n => (Get<TextMeshProUGUI>(n, "level").text, Get<TextMeshProUGUI>(n, "exp").text)));
			Assert.Equal(new[] { (true, false), (false, true) }, nodes.Select(n => (Shown(n, "growButton"), Shown(n, "moveButton"))));
			Assert.True(nodes.All(n => n.gameObject.activeSelf));

			Click(Get<Button>(nodes[0], "growButton"));
			Request("fragments.MultiLevelUp");
			Until(() => Get<TextMeshProUGUI>(nodes[0], "level").text == "修練Lv2");
			// After growth to Lv2 the gauge restarts at 0 of 6 and the grow button hides again.
			Assert.Equal("0/6", Get<TextMeshProUGUI>(nodes[0], "exp").text);
			Assert.Equal((false, true), (Shown(nodes[0], "growButton"), Shown(nodes[0], "moveButton")));
			Assert.Empty(Errors);
		}
	}
}
