/*
 * Checks the native plugin wrappers against their host-side implementations: the device hash,
 * locale and memory readings, the launch URL, and local notifications through
 * LocalNotificationHelper. The machine id and culture are restored in finally blocks.
 */
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using Gcm = com.garvetra.gcm.Plugin;

namespace Game.Tests.Core
{
	public class PluginTests : EngineTest
	{
		[Fact]
		public void SystemPlugin_HashesTheMachineId_AndReadsLocaleAndMemory()
		{
			string id = com.garvetra.sys.Plugin.MachineId;
			try
			{
				com.garvetra.sys.Plugin.MachineId = "device-under-test";
				string hash = SystemPlugin.Instance.GetDeviceHash();
				// The device hash is the SHA-256 of the machine id's UTF-8 bytes, written as
				// lowercase hex by Convert.
				Assert.Equal(Convert(SHA256.HashData(Encoding.UTF8.GetBytes("device-under-test"))), hash);
				com.garvetra.sys.Plugin.MachineId = "another-device";
				Assert.NotEqual(hash, SystemPlugin.Instance.GetDeviceHash());
			}
			finally { com.garvetra.sys.Plugin.MachineId = id; }
			var culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
				// ja-JP gives locale ja_JP, with an underscore, and language ja.
				Assert.Equal(("ja_JP", "ja"), (SystemPlugin.Instance.GetLocale(), SystemPlugin.Instance.GetLanguage()));
			}
			finally { CultureInfo.CurrentCulture = culture; }
			Assert.True(SystemPlugin.Instance.GetSystemTotalMemory() >= SystemPlugin.Instance.GetSystemFreeMemory());
			Assert.True(SystemPlugin.Instance.GetAppUsedAllMemory() > 0);
		}

		static string Convert(byte[] b) => string.Concat(b.Select(x => x.ToString("x2")));

		[Fact]
		public void IntentPlugin_ReadsTheLaunchUrlUntilCleared()
		{
			com.garvetra.intent.Plugin.SetInitializeUrl("jp.garvetra.qmalf://konamiid?code=abc");
			Assert.Equal("jp.garvetra.qmalf://konamiid?code=abc", IntentPlugin.Instance.GetInitializeUrl());
			IntentPlugin.Instance.ClearInitializeUrl();
			// Once cleared, the URL reads as null or empty.
			Assert.True(string.IsNullOrEmpty(IntentPlugin.Instance.GetInitializeUrl()));
		}

		[Fact]
		public void LocalNotificationHelper_RegistersOnePushPerId_HonoursThePushSetting_AndRemoves()
		{
			Strings("LOCAL_NOTIFICATION_FULL_STAMINA", "Stamina is full", "LOCAL_NOTIFICATION_FULL_STAMINA_TITLE", "Stamina");
			PushNotification.Instance.LocalPushRemoveAll();
			QmaSettingFile.GetInstance().push_on = true;
			LocalNotificationHelper.Regist(LocalNotificationID.WaitingForRecoveryHeart, 600);
			LocalNotificationHelper.Regist(LocalNotificationID.WaitingForRecoveryHeart, 300);
			var push = Assert.Single(Gcm.LocalPushes);
			// Registering the same id twice leaves one push with the later delay of 300 seconds.
			// The title string serves as both ticker and title.
			Assert.Equal((1, 300, "Stamina", "Stamina", "Stamina is full"), (push.Id, push.Seconds, push.Ticker, push.Title, push.Message));
			LocalNotificationHelper.Remove(LocalNotificationID.WaitingForRecoveryHeart);
			Assert.Empty(Gcm.LocalPushes);
			QmaSettingFile.GetInstance().push_on = false;
			LocalNotificationHelper.Regist(LocalNotificationID.WaitingForRecoveryHeart, 600);
			// With push_on false, registering adds nothing.
			Assert.Empty(Gcm.LocalPushes);
			PushNotification.Instance.LocalPushRegist(7, 10, "t", "T", "m");
			// RemoveAll also clears push 7, which was registered directly rather than through the
			// helper.
			LocalNotificationHelper.RemoveAll();
			Assert.Empty(Gcm.LocalPushes);
		}
	}
}
