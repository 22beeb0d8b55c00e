/*
 * Covers the tutorial help-page flags kept in the settings file, the lifetime of the NewStudent
 * animation host, and tutorial step and skip requests reaching both the server and TutorialCache.
 * Reload clears the settings singleton, so the next GetInstance builds a fresh instance and the
 * assertions after it check what was saved, not what was held in memory.
 */
using UnityEngine;
using Xunit;
using T = QmaEnums.TutorialInterruptType;

namespace Game.Tests.Story
{
	public class TutorialTests : StoryTest
	{
		/// <summary>
		/// The flags are saved as one dash-separated string under the key saveTutoPop.
		/// </summary>
		static string Saved => QmaSettingFile.GetInstance().GetSaveData("saveTutoPop") as string;

		static void Reload() => Set(typeof(QmaSettingFile), "s_Instance", null);

		[Fact]
		public void HelpPagesAreFirstOnceAndTheirSeenBitsAreSaved()
		{
			TutorialPopWindow.clearAccessDataAll();
			// The first call reports a first access and records it, so the second call returns
			// false.
			Assert.True(TutorialPopWindow.isFirstAccess(T.Album));
			Assert.False(TutorialPopWindow.isFirstAccess(T.Album));
			// Passing false checks without recording, so both calls return true and the saved
			// string stays 0-40. FlagOnFirstAccess then adds its bit, giving 41 after the reload,
			// and clearing Album takes 40 away again, leaving 1.
			Assert.Equal("0-40-0-0-0-0-0-0-0-0", Saved);
			Assert.True(TutorialPopWindow.isFirstAccess(T.NewStudent, false));
			Assert.True(TutorialPopWindow.isFirstAccess(T.NewStudent, false));
			new TutorialPopWindow().FlagOnFirstAccess(T.NewStudent);
			Reload();
			Assert.Equal("0-41-0-0-0-0-0-0-0-0", Saved);
			Assert.False(TutorialPopWindow.isFirstAccess(T.NewStudent));
			TutorialPopWindow.clearAccessData(T.Album);
			Assert.Equal("0-1-0-0-0-0-0-0-0-0", Saved);
			Assert.True(TutorialPopWindow.isFirstAccess(T.Album, false));
		}

		[Fact]
		public void NewStudentPlaysItsAnimationOnceThenCallsBack()
		{
			var host = SingletonBehaviour<NewStudent>.Instance;
			bool done = false;
			SingletonBehaviour<NewStudent>.Instance.Create(() => done = true);
			Frames(1);
			Assert.Equal("NewStudent", host.transform.GetChild(0).name);
			// After 60 frames the animation is still running; the callback comes later, and one
			// frame after it the host has no children left.
			Frames(60);
			Assert.False(done);
			Until(() => done);
			Frames(1);
			Assert.Equal(0, host.transform.childCount);
		}

		[Fact]
		public void StepsAndSkipReachTheServerAndTheCache()
		{
			SignIn(QmaEnums.TutorialStep.MypageToWorldmap);
			var cache = ResponseCacheBase<TutorialCache>.Instance;
			Assert.Equal(QmaEnums.TutorialStep.MypageToWorldmap, cache.Step);
			Assert.False(cache.EndForceTutorial);
			// SetStep updates the cache's free-tutorial state and the player's step on the server;
			// Skip then marks the tutorial as ended and skipped.
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.StartBeginnerMission, f));
			Assert.True(cache.IsFreeTutorial);
			Assert.Equal((int)QmaEnums.TutorialStep.StartBeginnerMission, Player.TutorialStep);
			Send(f => GameRequest.Tutorial.Skip(f));
			Assert.True(cache.EndTutorial && cache.IsSkip);
		}
	}
}
