/*
 * Fills a fragment sell list from the server and taps its thumbnails as a finger would. The first
 * test checks the ten-item selection cap, the reach and below-max events, and the renumbering of
 * the selection. The second checks that the thumbnails return to the FrThumbPool object in the
 * common scene when the list is torn down, and that the next list takes them back.
 */
using System.Linq;
using Thumbnail;
using Xunit;

namespace Game.Tests.Lists
{
	public class FragmentsListTests : ListsTest
	{
		[Fact]
		public void Selection_StopsAtTheListsMax_AndReopensBelowIt()
		{
			// Eleven copies of one fragment, one more than the list's maximum of ten.
			for (int i = 0; i < 11; i++) Fragment(10101);
			Refresh();
			var scene = Scene();
			scene.CreateFragmentsSellListTest();
			var list = List(scene);
			// A few frames let the list build its thumbnails before they are read.
			Frames(5);
			var thumbs = Shown<FragmentsThumbnail>(list);
			int reached = 0, below = 0;
			list.onReachMaxEvent.AddListener(() => reached++);
			list.onBellowMaxEvent.AddListener(() => below++);
			// The eleventh tap is refused: the first ten are selected and numbered 1-10.
			foreach (var t in thumbs) Tap(t);
			Assert.Equal(thumbs.Take(10), list.GetSelectedList());
			Assert.Equal(Enumerable.Range(1, 10), list.GetSelectedList().Select(t => t.selectNo));
			Assert.False(Get<LongTapButton>(thumbs[10], "m_button").interactable);
			Assert.Equal(1, reached);
			// Unselecting the first renumbers the rest as 1-9 and reopens the eleventh.
			Tap(thumbs[0]);
			Assert.Equal(9, list.GetSelectNum());
			Assert.Equal(Enumerable.Range(1, 9), list.GetSelectedList().Select(t => t.selectNo));
			Assert.True(Get<LongTapButton>(thumbs[10], "m_button").interactable);
			Tap(thumbs[10]);
			// One below-max event from the unselect, and the eleventh now brings the count back to
			// ten.
			Assert.Equal(new[] { 1, 10 }, new[] { below, list.GetSelectNum() });
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}

		[Fact]
		public void Thumbnails_GoBackToThePoolWhenTheListGoes_AndTheNextListTakesThem()
		{
			// Ids alternate between 10101 and 10102, giving four thumbnails.
			for (int i = 0; i < 4; i++) Fragment(10101 + i % 2);
			Refresh();
			var scene = Scene();
			scene.CreateFragmentsSellListTest();
			Frames(5);
			var first = Shown<FragmentsThumbnail>(List(scene));
			// Term sends the thumbnails to the pool; a frame lets them move there and deactivate.
			scene.Term();
			Frames(1);
			var pool = UnityEngine.SceneManagement.SceneManager.GetSceneByName("common").GetRootGameObjects().Single(o => o.name == "FrThumbPool");
			Assert.Equal(first.OrderBy(t => t.GetInstanceID()), pool.GetComponentsInChildren<FragmentsThumbnail>(true).OrderBy(t => t.GetInstanceID()));
			Assert.All(first, t => Assert.False(t.gameObject.activeSelf));
			scene.CreateFragmentsSellListTest();
			Frames(5);
			Assert.Equal(first.OrderBy(t => t.GetInstanceID()), Shown<FragmentsThumbnail>(List(scene)).OrderBy(t => t.GetInstanceID()));
			// The new list takes every pooled thumbnail, leaving the pool empty.
			Assert.Equal(0, pool.transform.childCount);
			Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
		}
	}
}
