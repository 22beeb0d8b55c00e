/*
 * Reads master tables from the downloaded table bundle and from a hand-built encrypted bundle.
 * Boot fetches the server URL and waits for AbSetup to finish in network mode, so the table bundle
 * is on disk before any table is read. The second test writes its own bundle file and checks
 * decryption at the offset passed to LoadAsync, and an error for a wrong one.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests.Title
{
	public class BundleTableTests : TitleTest
	{
		void Boot()
		{
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			var setup = AbSetup.AddComponentBoot(new GameObject("setup"), AbSetup.Mode.Network, false, false, false);
			// Fails with AbSetup's current step message if setup does not end within the limit.
			Assert.True(Until(() => setup.end, 60), setup.stepMessage);
		}

		[Fact]
		public void Tables_AreReadFromTheDownloadedTableBundle_AndUnloadedForARestart()
		{
			Boot();
			// The string table is unloaded first, so LoadTable reads it again from the downloaded
			// bundle.
			QmaTable.StringAccessor.Unload();
			BootScene.LoadTable();
			Assert.Equal("Delete the cache?\nData will be downloaded again.", Master.StringAccessor.Get("DIALOG_TITLE_DELETE_CACHE"));
			// A missing label gives an empty string, and a missing skill id gives a record with
			// skill_id 0.
			Assert.Equal("", Master.StringAccessor.Get("NO_SUCH_LABEL"));
			Assert.Equal(("Leon", 1u), (Master.CharacterAccessor.Find(QmaEnums.CharaId.Leon).name, Master.CharacterAccessor.Find(QmaEnums.CharaId.Leon).sort_id));
			Assert.Equal(QmaEnums.CharaId.Leon, Master.CharacterAccessor.GetSortCharaEnums().First());
			var skills = Master.SkillAccessor;
			Assert.Equal(("Steady Mind", 50u), (skills.Find(1002).name, skills.Find(1002, 3).prob));
			Assert.Equal(0u, skills.Find(9999).skill_id);
			Assert.Equal("Wooden Charm", Master.FragmentsAccessor.Find(10101).name);
			// The accessor stays the same instance until UnloadTable; after that a new instance is
			// served and still reads correctly.
			Assert.Same(skills, Master.SkillAccessor);
			BootScene.UnloadTable();
			Assert.NotSame(skills, Master.SkillAccessor);
			Assert.Equal("Quick Wit", Master.SkillAccessor.Find(1001).name);
		}

		[Fact]
		public void EncryptedBundle_IsDecryptedFromItsOffset_AndACutOneIsAnError()
		{
			var path = AbUtil.GetAssetBundleSavePath(Utils.MakeHashName("extra"), AbUtil.AssetType.AssetBundle);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var body = Utils.EncryptAes(Encoding.UTF8.GetBytes("Assets/Bundle/Table/ms_skill.asset\n"), "extra", Utils.MakeSalt("extra"));
			// 40 zero bytes are written ahead of the encrypted body, and the check below shows the
			// asset path does not appear as plain text.
			File.WriteAllBytes(path, new byte[40].Concat(body).ToArray());
			Assert.DoesNotContain("ms_skill", Encoding.UTF8.GetString(File.ReadAllBytes(path)));

			// With 40 as passed here the body decrypts and the skill table loads; passing 3
			// instead makes the load end in error.
			AssetBundleManager.LoadAsync("extra", 0, 40, AssetBundleManager.ABAttribute.EncryptOnMemory);
			Assert.True(Until(() => AssetBundleManager.IsDone("extra")));
			Assert.False(AssetBundleManager.IsError("extra"));
			Assert.True(AssetBundleManager.ContainsResource("extra", "Assets/Bundle/Table/ms_skill.asset"));
			Assert.Equal("Quick Wit", AssetBundleManager.CreateResource<QmaTable.SkillAccessor>("extra", "Assets/Bundle/Table/ms_skill.asset").Find(1001).name);
			AssetBundleManager.Unload("extra", true);

			AssetBundleManager.LoadAsync("extra", 0, 3, AssetBundleManager.ABAttribute.EncryptOnMemory);
			Assert.True(Until(() => AssetBundleManager.IsDone("extra")));
			Assert.True(AssetBundleManager.IsError("extra"));
		}
	}
}
