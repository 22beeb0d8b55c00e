/*
 * Drives the AssetDownloadNext and AssetDownloadSilent scenes and the download scheduler against
 * the test server. The constructor records every bundle GET from the server log. Gets filters
 * those lines by a bundle's hashed name and returns the status code after the last "-> ", in
 * request order. Boot loads AssetDownloadNext, initialises it in boot mode from a sceneLoaded
 * handler, answers the download notice when one is expected, presses Next and unloads the scene,
 * so each test starts with the table bundle saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Title
{
	public class DownloadSceneTests : TitleTest
	{
		/// <summary>
		/// Guarded by a lock both in the log handler and in Gets.
		/// </summary>
		readonly List<string> m_Cdn = new List<string>();

		public DownloadSceneTests()
		{
			Server.Log += l => { lock (m_Cdn) if (l.StartsWith("GET /asset/")) m_Cdn.Add(l); };
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
		}

		string[] Gets(string name) { lock (m_Cdn) return m_Cdn.Where(l => l.Contains(Utils.MakeHashName(name))).Select(l => l.Substring(l.LastIndexOf("-> ") + 3)).ToArray(); }

		void Boot(bool verifyFull)
		{
			AssetDownloadNext scene = null;
			// The handler is attached before loading and detached once the scene is found, so
			// InitializeBootMode runs only for this load. The local Init captures verifyFull.
			SceneManager.sceneLoaded += Init;
			SceneManager.LoadSceneAsync("AssetDownloadNext", LoadSceneMode.Additive);
			Assert.True(Until(() => (scene = Object.FindObjectOfType<AssetDownloadNext>()) != null));
			SceneManager.sceneLoaded -= Init;
			// The notice is expected only when nothing has been downloaded yet or a full verify is
			// asked for.
			if (Gets("table").Length == 0 || verifyFull) Answer("DIALOG_NET_DOWNLOAD_NOTICE_TITLE", "DIALOG_OK");
			PressNext<AssetDownloadNext>();
			Assert.True(Until(() => scene.isEnd));
			SceneManager.UnloadSceneAsync("AssetDownloadNext");
			Assert.True(Until(() => !SceneManager.GetSceneByName("AssetDownloadNext").isLoaded));
			void Init(Scene s, LoadSceneMode m) => Object.FindObjectOfType<AssetDownloadNext>().InitializeBootMode(false, false, verifyFull);
		}

		[Fact]
		public void Next_VerifiesInFull_AndFetchesAgainABundleThatFailsItsHash()
		{
			Boot(false);
			var path = SavePath("table");
			var good = File.ReadAllBytes(path);
			Assert.Equal(good.Length, AbSetup.FindAbInfo("table").size);
			Assert.True(File.Exists(path + ".info"));
			var bad = (byte[])good.Clone();
			// Flipping every bit of the middle byte keeps the size the same but breaks the hash,
			// so only the full verify can catch it.
			bad[bad.Length / 2] ^= 0xff;
			File.WriteAllBytes(path, bad);
			AssetBundle.UnloadAllAssetBundles(true);
			// Clearing the list version makes the second boot check the bundles again.
			AbSetup.ClearAbListVersion();
			Boot(true);
			Assert.Equal(good, File.ReadAllBytes(path));
			// Two 200 GETs are recorded: the first download and the refetch after the hash failed.
			Assert.Equal(new[] { "200", "200" }, Gets("table"));
			Assert.True(AssetBundleManager.Contains("table"));
		}

		[Fact]
		public void ACompleteBundleAskedAgain_IsAnsweredNotModified_AndKept()
		{
			Boot(false);
			var path = SavePath("table");
			var good = File.ReadAllBytes(path);
			var scheduler = new AbDownloadDataScheduler(2, QmaRequest.Instance, AbSetup.Mode.CDN, new List<AbConfig.ABInfo> { AbSetup.FindAbInfo("table") });
			Until(Run(scheduler.CoExecute(null)));
			Assert.Equal(QmaRequestStatus.Code.OK, scheduler.statusCode);
			// The scheduler asks again for a bundle already complete; the CDN answers 304 and the
			// saved bytes are kept.
			Assert.Equal(new[] { "200", "304" }, Gets("table"));
			Assert.Equal(good, File.ReadAllBytes(path));
		}

		[Fact]
		public void Silent_FetchesTheListedBundlesWithoutAsking_AndCloses()
		{
			Boot(false);
			var path = SavePath("table");
			var good = File.ReadAllBytes(path);
			// Removing both the bundle and its .info file makes the silent scene fetch it again
			// with a 200, and no dialog opens.
			File.Delete(path);
			File.Delete(path + ".info");
			SceneManager.sceneLoaded += Init;
			SceneManager.LoadSceneAsync("AssetDownloadSilent", LoadSceneMode.Additive);
			Assert.True(Until(() => UnityPlayer.Host.Scenes.Contains("unload AssetDownloadSilent")));
			SceneManager.sceneLoaded -= Init;
			Assert.Equal(good, File.ReadAllBytes(path));
			Assert.Equal(new[] { "200", "200" }, Gets("table"));
			Assert.Null(TopDialog());
			void Init(Scene s, LoadSceneMode m) { if (s.name == "AssetDownloadSilent") Object.FindObjectOfType<AssetDownloadSilent>().InitializeDefrredDownloadMode(new[] { "table" }); }
		}
	}
}
