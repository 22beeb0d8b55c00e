/*
 * Checks character voice loading: a voice returns INSTANCE_ID_ERROR until its bundle is loaded
 * through CharaVoiceController or SoundPlayer, then plays, and nothing is logged to Errors along
 * the way. The second test loads menu and battle voices with one call using combined LoadType
 * flags.
 */
using USnd;
using Xunit;
using C = SoundPlayer.CharaId;

namespace Game.Tests.Story
{
	public class VoiceTests : StoryTest
	{
		[Fact]
		public void DeferredVoiceBundlesComeWithTheBootDownload_AndTheirVoicesPlay()
		{
			SignIn();
			Assert.Equal(AbConfig.AssetBundleType.Deferred, AbSetup.FindAbInfo("b01_menu").type);
			// The menu bundle is deferred, so right after sign-in the voice is not playable.
			Assert.Equal(AudioDefine.INSTANCE_ID_ERROR, SoundPlayer.PlayVoice(C.serious, "CHA_001"));
			CharaVoiceController.GetInstance().Load(QmaEnums.CharaId.Serious, CharaVoiceController.LoadType.Menu);
			// Until returns whether the loading flag cleared within its limit, so a stuck load
			// fails here.
			Assert.True(Until(() => !SoundPlayer.IsMenuVoiceLoading(C.serious)));
			Assert.NotEqual(AudioDefine.INSTANCE_ID_ERROR, SoundPlayer.PlayVoice(C.serious, "CHA_001"));
			SoundPlayer.LoadMetisVoice();
			Assert.True(Until(() => !SoundPlayer.IsVoiceLoading(C.metis)));
			Assert.NotEqual(AudioDefine.INSTANCE_ID_ERROR, SoundPlayer.PlayVoice("MTS_SYS_001"));
			Assert.Empty(Errors);
		}

		[Fact]
		public void Taiga_LoadsMenuAndBattleVoices_SoTheNewStudentMessageCanGoOn()
		{
			SignIn();
			CharaVoiceController.GetInstance().Load(QmaEnums.CharaId.Taiga, CharaVoiceController.LoadType.Menu | CharaVoiceController.LoadType.Battle);
			Assert.True(Until(() => !SoundPlayer.IsMenuVoiceLoading(C.taiga) && !SoundPlayer.IsBattleVoiceLoading(C.taiga)));
			// The loaded clip is found under the load id MenuLoadingVoice plus the character id.
			Assert.Contains("VOM_B05_CHA_001", UsndManager.GetAudioClipNameLoadId(SoundPlayer.MenuLoadingVoice + (int)C.taiga));
			Assert.Empty(Errors);
		}
	}
}
