/*
 * Boots the game from the root scene with no scenes loaded beforehand, since scenes is false. The
 * tests check the scene order up to the title, the settings file, the saved logo-skip version, one
 * launch event, the network target and URL, and that each request is logged with its result code.
 */
using System.IO;
using com.adjust.sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityPlayer;
using Xunit;

namespace Game.Tests.Start
{
	public class BootTests : JobTest
	{
		public BootTests() : base(scenes: false) { }

		[Fact]
		public void RootSceneBootsThroughTheLogoAnimationToTheTitle()
		{
			// Counted before the start, so only this boot's launch event is checked.
			int launches = Adjust.TrackedEvents.Count;
			Host.SetUp(Server.ApiUrl);
			Host.Start();
			Host.Run(600, until: () => Host.Scenes.Contains("load Title"));

			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "setting.xml")));
			Assert.Equal(new[] { "load GameRoot", "load common", "load Logo", "unload Logo", "load Title" }, Host.Scenes);
			Assert.Equal(Application.version, QmaSettingFile.GetInstance().GetSaveData("konamilogo_skip_ver"));
			Assert.Equal(launches + 1, Adjust.TrackedEvents.Count);
			Assert.Equal(NetBuildTarget.Product, Host.Net.Target);
			Assert.False(Host.Net.UseProxy);
			Assert.Equal(Server.ApiUrl, Host.Net.Environment.RequestUrl);
			Host.Run(120);
			// After more frames, the title scene is the only thing left waiting.
			Assert.Equal("waits in scene Title (TitleScene)", Assert.Single(Host.Waiting()));
		}

		[Fact]
		public void EachRequestIsLoggedWithItsResultCode()
		{
			Host.SetUpScenes(Server.ApiUrl);
			var cb = new ResponseCallback();
			GameRequest.Data.GetServerURL(cb.Callback, null, cb.CloseCallback);
			Host.Run(300, until: () => cb.isFinish);
			// The single request is logged with its name and result code "200".
			Assert.Equal(("data.GetServerURL", "200"), Assert.Single(Host.Requests));
		}
	}
}
