/*
 * Checks the boot-time asset bundle download from a CDN that the test server serves out of a temp
 * folder. MakeAssets writes three text files, which the server packs into bundles named alpha and
 * beta, one per folder directly under Bundle. Setup boots AbSetup in network mode and waits for it
 * to end. The tests cover a full download, a cut file that is resumed together with a changed
 * bundle that is fetched again, and a corrupted byte that fails its check on the next launch.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Server
{
	public class AssetDownloadTests : ServerTest
	{
		static string MakeAssets()
		{
			// Each test instance gets a fresh temp folder. Each file holds its own relative path,
			// so every file's bytes differ.
			var root = Path.Combine(Directory.CreateTempSubdirectory("cdn-").FullName, "Assets");
			foreach (var f in new[] { "Bundle/Alpha/a.txt", "Bundle/Beta/sub/b.txt", "Bundle/Beta/c.txt" })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
				File.WriteAllText(Path.Combine(root, f), f);
			}
			return root;
		}

		public AssetDownloadTests() : base(MakeAssets()) { }

		AbSetup Setup()
		{
			var setup = AbSetup.AddComponentBoot(new GameObject("setup"), AbSetup.Mode.Network, false, true, true);
			// Until reports whether the end flag came in time; if it did not, the step message
			// names where setup stopped.
			Assert.True(Until(() => setup.end), setup.stepMessage);
			return setup;
		}


		[Fact]
		public void BootDownloadsVerifiesAndReadsTheListedBundles()
		{
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Setup();
			foreach (var b in Server.Cdn.Bundles)
			{
				Assert.Equal(b.Data, File.ReadAllBytes(SavePath(b.Name)));
				Assert.Equal(b.Data.Length, AbSetup.FindAbInfo(b.Name).size);
				Assert.True(AssetBundleManager.Contains(b.Name));
			}
			Assert.Equal(new[] { "alpha", "beta" }, Server.Cdn.Bundles.Select(b => b.Name).OrderBy(n => n));
			Assert.NotEqual("", AbSetup.GetAbListVersion());
			Assert.True(File.Exists(AbUtil.GetAssetBundleSavePath(AbConfig.filename, AbUtil.AssetType.List)));
		}

		[Fact]
		public void ACutFileIsResumedAndAChangedBundleFetchedAgain()
		{
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Setup();
			// The first setup object is removed before booting again.
			Object.DestroyImmediate(GameObject.Find("setup"));
			var alpha = SavePath("alpha");
			var full = File.ReadAllBytes(alpha);
			// Keeps only the first half of alpha, for example 1,000 of 2,000 bytes, as if the
			// download had been cut off.
			File.WriteAllBytes(alpha, full.Take(full.Length / 2).ToArray());
			File.WriteAllText(Path.Combine(Server.Cdn.Root, "Bundle/Beta/d.txt"), "d");
			// Forgetting the list version and unloading every bundle makes the next Setup read the
			// list and load the bundles afresh.
			AbSetup.ClearAbListVersion();
			AssetBundle.UnloadAllAssetBundles(true);
			Setup();
			Assert.Equal(full, File.ReadAllBytes(alpha));
			var beta = Server.Cdn.Bundles.Single(b => b.Name == "beta");
			Assert.Equal(beta.Data, File.ReadAllBytes(SavePath("beta")));
		}

		[Fact]
		public void ABundleCorruptedInItsMiddle_FailsItsCrcOnTheNextLaunch_AndTheReadErrorDialogAbortsTheSetup()
		{
			for (int i = 0; i < 8; i++) File.WriteAllText(Path.Combine(Server.Cdn.Root, "Bundle/Alpha/a" + i + ".txt"), "a");
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Setup();
			var alpha = SavePath("alpha");
			var bytes = File.ReadAllBytes(alpha);
			// XOR flips bits in the middle byte while the file length stays the same.
			bytes[bytes.Length / 2] ^= 0x5A;
			File.WriteAllBytes(alpha, bytes);
			UnityPlayer.Host.SetUpScenes(Server.ApiUrl);
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			var setup = AbSetup.AddComponentBoot(new GameObject("setup"), AbSetup.Mode.Network, false, false, false);
			Press(QmaRequestStatus.GetStatusMessage(QmaRequestStatus.Code.StorageError), "OK");
			Assert.False(AssetBundleManager.Contains("alpha"));
			Assert.True(AssetBundleManager.Contains("beta"));
			// After OK the setup sets its abort flag and never reports end.
			Until(() => Get<bool>(setup, "m_bAbort"));
			Assert.False(setup.end);
		}
	}
}
