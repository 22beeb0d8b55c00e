using System.Linq;
using Thumbnail;
using Xunit;

namespace Game.Tests.Lists
{
	public class FragmentsListTests : ListsTest
	{
		static string Order(ThumbnailListBase list) => string.Join(",", Shown<FragmentsThumbnail>(list).Select(t => t.fragmentsId));

		[Fact]
		public void SortMenu_OkAppliesFiltersSortAndOrder_CancelKeepsTheSavedChoice()
		{
			Fragment(10101, 3); Fragment(10201, 1); Fragment(10301, 5); Fragment(10102, 2);
			Refresh();
			var scene = Scene();
			scene.CreateFragmentsSellListTest();
			var list = List(scene);
			Frames(5);
			Assert.Equal("10101,10102,10201,10301", Order(list));
			var menu = OpenMenu(list);
			Assert.Equal(new[] { 5, 8, 2 }, new[] { "m_parentFilters", "m_parentSorts", "m_parentSortOrder" }.Select(r => Toggles(menu, r).Length));
			Assert.All(Toggles(menu, "m_parentFilters"), t => Assert.True(t.isOn));
			Tap(Toggles(menu, "m_parentFilters")[0]);
			Tap(Toggles(menu, "m_parentSorts")[(int)FragmentsThumbnailList.SortType.Lv]);
			Tap(Toggles(menu, "m_parentSortOrder")[1]);
			Click(Get<UnityEngine.UI.Button>(menu, "m_buttonOk"));
			Frames(2);
			Assert.False(menu.gameObject.activeSelf);
			Assert.Equal("10201,10301", Order(list));
			Assert.Equal((int)FragmentsThumbnailList.SortType.Lv, list.sortMode);
			Assert.Equal(ThumbnailListSortMenu.SortOrder.Ascend, list.sortOrder);
			Assert.Equal(0b11110, list.filterFlags);
			Assert.Equal(2, list.GetNumActive());

			menu = OpenMenu(list);
			Tap(Toggles(menu, "m_parentFilters")[0]);
			Tap(Toggles(menu, "m_parentSortOrder")[0]);
			Click(Get<UnityEngine.UI.Button>(menu, "m_buttonCancel"));
			Frames(2);
			Assert.Equal("10201,10301", Order(list));
			menu = OpenMenu(list);
			Assert.Equal(new[] { false, true, true, true, true }, Toggles(menu, "m_parentFilters").Select(t => t.isOn));
			Assert.True(Toggles(menu, "m_parentSortOrder")[1].isOn);
			Tap(Toggles(menu, "m_parentSortOrder")[0]);
			Click(Get<UnityEngine.UI.Button>(menu, "m_buttonOk"));
			Frames(2);
			Assert.Equal("10301,10201", Order(list));
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}
	

		[Fact]
		public void Selection_StopsAtTheListsMax_AndReopensBelowIt()
		{
			for (int i = 0; i < 11; i++) Fragment(10101);
			Refresh();
			var scene = Scene();
			scene.CreateFragmentsSellListTest();
			var list = List(scene);
			Frames(5);
			var thumbs = Shown<FragmentsThumbnail>(list);
			int reached = 0, below = 0;
			list.onReachMaxEvent.AddListener(() => reached++);
			list.onBellowMaxEvent.AddListener(() => below++);
			foreach (var t in thumbs) Tap(t);
			Assert.Equal(thumbs.Take(10), list.GetSelectedList());
			Assert.Equal(Enumerable.Range(1, 10), list.GetSelectedList().Select(t => t.selectNo));
			Assert.False(Get<LongTapButton>(thumbs[10], "m_button").interactable);
			Assert.Equal(1, reached);
			Tap(thumbs[0]);
			Assert.Equal(9, list.GetSelectNum());
			Assert.Equal(Enumerable.Range(1, 9), list.GetSelectedList().Select(t => t.selectNo));
			Assert.True(Get<LongTapButton>(thumbs[10], "m_button").interactable);
			Tap(thumbs[10]);
			Assert.Equal(new[] { 1, 10 }, new[] { below, list.GetSelectNum() });
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}

		[Fact]
		public void Thumbnails_GoBackToThePoolWhenTheListGoes_AndTheNextListTakesThem()
		{
			for (int i = 0; i < 4; i++) Fragment(10101 + i % 2);
			Refresh();
			var scene = Scene();
			scene.CreateFragmentsSellListTest();
			Frames(5);
			var first = Shown<FragmentsThumbnail>(List(scene));
			scene.Term();
			Frames(1);
			var pool = UnityEngine.SceneManagement.SceneManager.GetSceneByName("common").GetRootGameObjects().Single(o => o.name == "FrThumbPool");
			Assert.Equal(first.OrderBy(t => t.GetInstanceID()), pool.GetComponentsInChildren<FragmentsThumbnail>(true).OrderBy(t => t.GetInstanceID()));
			Assert.All(first, t => Assert.False(t.gameObject.activeSelf));
			scene.CreateFragmentsSellListTest();
			Frames(5);
			Assert.Equal(first.OrderBy(t => t.GetInstanceID()), Shown<FragmentsThumbnail>(List(scene)).OrderBy(t => t.GetInstanceID()));
			Assert.Equal(0, pool.transform.childCount);
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}
	}
}
