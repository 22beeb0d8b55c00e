/*
 * Gives the player four avatar parts and dresses character 0 in one of them. It then sets the test
 * scene's asked places to Head and Body before the scene loads, and checks the equip list's
 * entries, which one is marked as worn, and the selection.
 */
using System.Collections.Generic;
using System.Linq;
using QmaEnums;
using Thumbnail;
using Xunit;

namespace Game.Tests.Lists
{
	public class CustomizeItemListTests : ListsTest
	{
		[Fact]
		public void EquipList_ShowsTheCharactersPartsForTheAskedPlaces_TheWornOneMarked_AfterTheRemoveEntry()
		{
			// The kind comes from the id's hundreds: 1xx gives 1 and 2xx gives 4, so 301 falls
			// through to 2.
			Player.Extra["avatar"] = new[] { 201L, 101L, 102L, 301L }.Select(id => (object)new Dictionary<string, object> { ["avatar_id"] = id, ["kind"] = id / 100 == 1 ? 1L : id / 100 == 2 ? 4L : 2L, ["get_date"] = "2026-01-01 00:00:00" }).ToList();
			Player.Characters[0]["avatar"] = new List<object> { new Dictionary<string, object> { ["set_pos"] = (long)AvatarPos.Head, ["avatar_id"] = 101L } };
			Refresh();
			// This runs on scene load, so m_avatarPoses is set before the scene's code builds the
			// list.
			SceneContent("ThumbnailListTest", root => Set(root.GetComponent<ThumbnailListTest>(), "m_avatarPoses", new[] { AvatarPos.Head, AvatarPos.Body }));
			var scene = Scene();
			scene.CreateKisekaeEquipTest();
			var list = List(scene);
			var shown = Shown<CustomizeItemThumbnail>(list);
			// Avatar id 0 is the remove entry and comes first; 102 and 301 are left out.
			Assert.Equal(new uint[] { 0, 101, 201 }, shown.Select(t => t.avatarId));
			Assert.Equal(new[] { true, false }, shown.Skip(1).Select(t => t.isEquipped));
			// The worn part starts out selected.
			Assert.Equal(new uint[] { 101 }, list.GetSelectedList().Select(t => t.itemId));
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}
	}
}
