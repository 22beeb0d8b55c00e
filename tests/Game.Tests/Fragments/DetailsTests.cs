/*
 * Drives the fragment detail scene against the simulated server. Each test seeds player fragments,
 * refreshes the cached user data, then opens the scene through OpenDetail with either an owned
 * fragment's cache entry or a bare master id. Assertions read the scene's fields by name and count
 * the requests sent. The order is seed, Refresh, open, act, then Until before checking both the
 * server record and the client cache.
 */
using System.Collections;
using System.Linq;
using Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Fragments
{
	public class DetailsTests : FragsellTest
	{
		/// <summary>The story that the story button plays has no back-log node template laid out (the Story scene's content, StoryBackLog.cs:68): that error is let through.</summary>
		public DetailsTests() => StopOnException = false;

		/// <summary>Opens the detail scene as the lists do, with an owned fragment's data or a master id.</summary>
		FragmentsDetails OpenDetail(Hashtable args)
		{
			// DetailScene registers the scene file's content before opening, so the lock toggle
			// already sits inside the lock row when the scene builds.
			DetailScene();
			var detail = Open<FragmentsDetails>("FragmentsDetials", args);
			// Waits until the base thumbnail exists; the two extra frames let the level text and
			// buttons settle before anything is asserted.
			Until(() => detail.m_baseRoot.GetComponentInChildren<FragmentsThumbnail>(true) != null);
			Frames(2);
			return detail;
		}

		/// <summary>
		/// Hands over the cache entry, found by its ulong serial, rather than the raw server
		/// dictionary.
		/// </summary>
		static Hashtable Owned(long serial) => new Hashtable { ["fragmentsData"] = ResponseCacheBase<FragmentsCache>.Instance.Find((ulong)serial) };
		static bool Active(FragmentsDetails d, string button) => Get<Button>(d, button).interactable;

		[Fact]
		public void OwnedFragment_IsShownWithItsLevel_AndTheLockToggleLocksAndUnlocksItOnTheServer()
		{
			Fragment(1, 10301, level: 5);
			Refresh();
			var detail = OpenDetail(Owned(1));
			Assert.Equal(10301u, detail.m_baseRoot.GetComponentInChildren<FragmentsThumbnail>(true).fragmentsId);
			// Level 5 against this fragment's cap of 40 gives "Lv 5/40".
			Assert.Equal("Lv 5/40", Get<TextMeshProUGUI>(detail, "m_lvText").text);
			Assert.True(Get<GameObject>(detail, "m_lockObj").activeSelf);
			var toggle = Get<Toggle>(detail, "m_lockToggle");
			Assert.False(toggle.isOn);
			Touch(toggle);
			// Each tap sends one ChangeLock request; waiting on the running count keeps the second
			// check from passing on the first request's result.
			Until(() => Count("fragments.ChangeLock") == 1);
			// The server record holds the lock as 1 or 0 while the cache exposes a bool, so both
			// are checked after each round trip.
			Assert.Equal(1L, Player.Fragments[0]["lock"]);
			Assert.True(ResponseCacheBase<FragmentsCache>.Instance.Find(1).Locked);
			Touch(toggle);
			Until(() => Count("fragments.ChangeLock") == 2);
			Assert.Equal(0L, Player.Fragments[0]["lock"]);
			Assert.False(ResponseCacheBase<FragmentsCache>.Instance.Find(1).Locked);
			Assert.Empty(Errors);
		}

		[Fact]
		public void SceneButtons_FollowTheCallersFlags()
		{
			Fragment(1, 10301);
			Refresh();
			var args = Owned(1);
			args["enableCompositionButton"] = true;
			var detail = OpenDetail(args);
			Assert.True(Active(detail, "m_compositionButton"));
			Assert.False(Active(detail, "m_limitBreakButton"));
			Assert.False(Active(detail, "m_wiseMansTrialButton"));
			Assert.False(Active(detail, "m_playStoryButton"));
		}

		[Fact]
		public void StoryButton_PlaysTheFragmentsStory_AndTheDetailIsShownAgain()
		{
			Fragment(1, 10302);
			Refresh();
			var detail = OpenDetail(Owned(1));
			Assert.True(Active(detail, "m_playStoryButton"));
			Click(Get<Button>(detail, "m_playStoryButton"));
			Until(() => UnityPlayer.Host.Scenes.Contains("unload Story"));
			Until(() => Get<FragmentsDetails.FragmentsDetailsMode>(detail, "currentMode") == FragmentsDetails.FragmentsDetailsMode.Main);
			Assert.Equal(10302u, detail.m_baseRoot.GetComponentInChildren<FragmentsThumbnail>(true).fragmentsId);
		}

		[Fact]
		public void StoryPlayed_TheDetailIsBuiltAgainOnce_WithOneZoomArt()
		{
			Fragment(1, 10302);
			Refresh();
			var detail = OpenDetail(Owned(1));
			var zoom = Get<Transform>(detail, "m_zoomPrefabParent");
			// The zoom art arrives after opening; a count of one is the baseline that the check
			// after 120 frames compares against.
			Until(() => zoom.childCount == 1);
			Click(Get<Button>(detail, "m_playStoryButton"));
			Until(() => UnityPlayer.Host.Scenes.Contains("unload Story"));
			Until(() => Get<FragmentsDetails.FragmentsDetailsMode>(detail, "currentMode") == FragmentsDetails.FragmentsDetailsMode.Main);
			Frames(120);
			Assert.Equal(1, zoom.childCount);
		}

		[Fact]
		public void AMasterOnlyEntry_HasNoLockLevelOrSceneButtons()
		{
			// With only fragmentsId there is no owned serial, and the composition flag is set to
			// show that it is ignored here.
			var detail = OpenDetail(new Hashtable { ["fragmentsId"] = 10301u, ["enableCompositionButton"] = true });
			Assert.Equal(10301u, detail.m_baseRoot.GetComponentInChildren<FragmentsThumbnail>(true).fragmentsId);
			Assert.False(Get<GameObject>(detail, "m_lockObj").activeSelf);
			// Tapping the hidden toggle sends nothing: three frames later the ChangeLock count is
			// still zero.
			Touch(Get<Toggle>(detail, "m_lockToggle"));
			Assert.False(Get<GameObject>(detail, "m_LvObj").activeSelf);
			Assert.False(Active(detail, "m_compositionButton"));
			Assert.False(Active(detail, "m_rewardListButton"));
			Frames(3);
			Assert.Equal(0, Count("fragments.ChangeLock"));
		}

		[Fact]
		public void LockingAFragmentGoneFromTheServer_ShowsTheErrorAndLeaves()
		{
			Fragment(1, 10101);
			Refresh();
			var detail = OpenDetail(Owned(1));
			// Emptying the server's list makes ChangeLock fail for the serial the scene still
			// holds; after the error dialog the scene unloads.
			Player.Fragments.Clear();
			Touch(Get<Toggle>(detail, "m_lockToggle"));
			Until(() => Count("fragments.ChangeLock") == 1);
			Press("Connection failed", "OK");
			Until(() => !UnityEngine.SceneManagement.SceneManager.GetSceneByName("FragmentsDetials").isLoaded);
		}
	}
}
