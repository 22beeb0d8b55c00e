/*
 * Checks sound playback through the USnd manager by reading back instance ids, statuses and
 * calculated volumes rather than listening to audio. The first test plays sound effects by id, by
 * label, from a SoundComponent and from a clicked button, and relies on each successful play
 * taking the next instance id. The second drives BgmManager through a repeat, a switch, a timed
 * stop and GameBgmManager. The third derives BGM volume from the settings file, a direct setter
 * and ducking.
 */
using UnityEngine;
using UnityEngine.UI;
using USnd;
using Xunit;

namespace Game.Tests.Story
{
	public class SoundTests : StoryTest
	{
		static AudioDefine.INSTANCE_STATUS Status(int id) => UsndManager.GetInstanceStatus(id);

		[Fact]
		public void SePlaysByIdByLabelAndFromComponents()
		{
			int first = SoundPlayer.PlaySe(SoundPlayer.SeId.Ok);
			Assert.NotEqual(AudioDefine.INSTANCE_ID_ERROR, first);
			// The padded label still resolves and gets first + 1, so surrounding spaces are
			// ignored in the lookup. An unknown label returns INSTANCE_ID_ERROR and takes no id:
			// the count at the end is first + 4 (padded label, SoundComponent, button click, final
			// play).
			Assert.Equal(first + 1, SoundPlayer.PlaySe(" SD_NO1 "));
			Assert.Equal(AudioDefine.INSTANCE_ID_ERROR, SoundPlayer.PlaySe("SD_NOT_THERE"));
			new GameObject("Sound").AddComponent<SoundComponent>().PlaySe("SD_OK");
			var go = new GameObject("Button", typeof(Button));
			// SeGroupName is set while the object is inactive, so the value is in place before the
			// component is enabled; one frame then passes before the click.
			go.SetActive(false);
			go.AddComponent<QMASePlayObject>().SeGroupName = "decide";
			go.SetActive(true);
			Frames(1);
			Click(go.GetComponent<Button>());
			Assert.Equal(first + 4, SoundPlayer.PlaySe("SD_OK"));
		}

		[Fact]
		public void BgmManagerKeepsTheSameTrackSwitchesAndFadesOut()
		{
			BgmManager.instance.Play("BGM_SELECT");
			int select = BgmManager.instance.playInstance.id;
			Assert.Equal(AudioDefine.INSTANCE_STATUS.PLAY, Status(select));
			// Playing the label already playing keeps the same instance instead of starting a
			// second one.
			BgmManager.instance.Play("BGM_SELECT");
			Assert.Equal(select, BgmManager.instance.playInstance.id);
			new GameObject("Sound").AddComponent<SoundComponent>().PlayBgm("BGM_RESULT");
			int result = BgmManager.instance.playInstance.id;
			Assert.Equal(AudioDefine.INSTANCE_STATUS.STOP, Status(select));
			Assert.Equal(AudioDefine.INSTANCE_STATUS.PLAY, Status(result));
			// Stop clears the label at once, but the instance only fades: it is STOP_SOON now and
			// STOP after 40 frames.
			BgmManager.instance.Stop(0.5f);
			Assert.Equal("", BgmManager.instance.playInstance.label);
			Assert.Equal(AudioDefine.INSTANCE_STATUS.STOP_SOON, Status(result));
			Frames(40);
			Assert.Equal(AudioDefine.INSTANCE_STATUS.STOP, Status(result));
			var game = new GameObject("Bgm").AddComponent<GameBgmManager>();
			game.Play("BGM_SELECT");
			Assert.True(SoundPlayer.IsPlay("BGM_SELECT"));
			game.End();
			Assert.False(SoundPlayer.IsPlay("BGM_SELECT"));
		}

		[Fact]
		public void VolumesComeFromSettingsSlidersAndDucking()
		{
			var settings = QmaSettingFile.GetInstance();
			settings.sound_bgm_volume = 6;
			SoundPlayer.Init();
			int id = SoundPlayer.PlayBgm("BGM_STORY");
			// Volume is the setting over ten times 0.5: setting 6 gives 0.3, SetVolBgm(2) gives
			// 0.1, ducking halves that to 0.05, and StopDucking restores 0.1. Init must run after
			// the setting is changed so the value is picked up.
			Assert.Equal(0.6f * 0.5f, UsndManager.GetInstanceCalcVolume(id), 3);
			SoundPlayer.SetVolBgm(2);
			Assert.Equal(0.2f * 0.5f, UsndManager.GetInstanceCalcVolume(id), 3);
			SoundPlayer.StartDucking();
			Assert.Equal(0.1f * 0.5f, UsndManager.GetInstanceCalcVolume(id), 3);
			SoundPlayer.StopDucking();
			Assert.Equal(0.2f * 0.5f, UsndManager.GetInstanceCalcVolume(id), 3);
		}
	}
}
