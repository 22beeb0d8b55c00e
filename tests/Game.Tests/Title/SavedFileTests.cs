/*
 * Round-trips three local data files: the battle resume file, encrypted under a per-battle key,
 * and the OpenDialogData and ScenarioReadLocalData singletons. Fresh clears a singleton's
 * ms_instance field and reads its static Instance property, so a new instance is built and each
 * check after Save sees what was written to disk. Wrong keys, cut files and unrelated XML all end
 * with the data not loaded.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests.Title
{
	public class SavedFileTests : TitleTest
	{
		[Fact]
		public void BattleResume_IsEncryptedUnderTheBattleKey_AndReadBackOnlyWithIt()
		{
			var save = new BattleResumeData();
			save.SetCryptoPass("key-1");
			save.gameStep = BattleResumeData.GameStep.Main;
			save.startData = new BattleResumeData.StartData { questId = 12, seed = 99, difficulty = QmaEnums.DungeonDifficulty.Hard };
			save.dungeonData = new System.Collections.Generic.Dictionary<string, object> { ["room"] = 3L };
			save.mainData = new BattleResumeData.MainData { hp = 250, room_no = 2, combo = 4 };
			save.SetQuizHistory('o');
			save.SetQuizHistory('x');
			save.SetQuizLog(5, "A");
			save.SetQuizLog(6, "B");
			// Save writes battle_resume.xml with the key set by SetCryptoPass.
			save.Save();
			var bytes = File.ReadAllBytes(DataFile("battle_resume.xml"));
			// The file holds no plain text, not even the root element name.
			Assert.DoesNotContain("battle_resume", Encoding.UTF8.GetString(bytes));
			// Decrypting from offset 0 with the same key and a salt from the file name gives a
			// buffer whose bytes after the first 96 unzip to XML with the game step.
			var plain = Utils.DecryptAes(bytes, 0, "key-1", Utils.MakeSalt("battle_resume.xml"));
			Assert.Contains("<game_step>Main</game_step>", Encoding.UTF8.GetString(Utils.DecodeGZip(plain.Skip(96).ToArray())));

			var back = new BattleResumeData();
			back.SetCryptoPass("key-1");
			back.Load();
			Assert.True(back.IsLoaded());
			Assert.Equal((BattleResumeData.GameStep.Main, 12u, 99, QmaEnums.DungeonDifficulty.Hard), (back.gameStep, back.startData.questId, back.startData.seed, back.startData.difficulty));
			Assert.Equal((250u, 2, 4), (back.mainData.hp, back.mainData.room_no, back.mainData.combo));
			Assert.Equal(3L, ((System.Collections.Generic.Dictionary<string, object>)back.dungeonData)["room"]);
			// History characters are joined as "ox", log answers as "A::B", and the quiz ids are
			// kept in order as 5, 6.
			Assert.Equal(("ox", "A::B"), (back.quizHistory, back.quizLog));
			Assert.Equal(new[] { 5, 6 }, back.quizIdLog);

			var other = new BattleResumeData();
			other.SetCryptoPass("key-2");
			// A different key leaves the data unloaded, and quizHistory is empty, not null.
			other.Load();
			Assert.False(other.IsLoaded());
			Assert.Equal("", other.quizHistory);

			// Cutting 7 bytes from the end makes the load fail. RemvoeFile then deletes the file.
			File.WriteAllBytes(DataFile("battle_resume.xml"), bytes.Take(bytes.Length - 7).ToArray());
			var damaged = new BattleResumeData();
			damaged.SetCryptoPass("key-1");
			damaged.Load();
			Assert.False(damaged.IsLoaded());
			BattleResumeData.RemvoeFile();
			Assert.False(File.Exists(DataFile("battle_resume.xml")));
		}

		static T Fresh<T>() where T : class
		{
			// Only the field is cleared; the property getter creates and loads the replacement.
			Set(typeof(T), "ms_instance", null);
			return (T)typeof(T).GetProperty("Instance").GetValue(null);
		}

		[Fact]
		public void OpenDialogData_RoundTripsItsThreeLists_AndADamagedFileStartsEmpty()
		{
			var data = Fresh<OpenDialogData>();
			Assert.False(data.IsLoaded());
			data.SetOpenData(new OpenDialogData.DungeonOpenData { dungeonId = 3, openDifficulty = QmaEnums.DungeonDifficulty.Hard });
			// Setting dungeon 3 twice replaces the first entry, so Extreme is read back and the
			// file holds one dungeon_open_data element.
			data.SetOpenData(new OpenDialogData.DungeonOpenData { dungeonId = 3, openDifficulty = QmaEnums.DungeonDifficulty.Extreme });
			data.SetCommingSoonData(new OpenDialogData.CommingSoonData { dungeonId = 4 });
			data.SetOpenFunctionData(new OpenDialogData.TutorialOpenFunctionData { openFunction = TutorialCache.OpenFunction.Market });
			data.Save();
			var back = Fresh<OpenDialogData>();
			Assert.True(back.IsLoaded());
			Assert.Equal(QmaEnums.DungeonDifficulty.Extreme, back.GetOpenData(3).openDifficulty);
			// An id never set returns null, not an empty record.
			Assert.Null(back.GetOpenData(4));
			Assert.Equal(4u, back.GetCommingSoonData(4).dungeonId);
			Assert.NotNull(back.GetOpenFunctionData(TutorialCache.OpenFunction.Market));
			Assert.Equal(1, File.ReadAllText(DataFile("open_dialog_data.xml")).Split("<dungeon_open_data>").Length - 1);

			// Any XML of the wrong shape leaves the data unloaded with every lookup empty.
			File.WriteAllText(DataFile("open_dialog_data.xml"), "<something_else/>");
			var damaged = Fresh<OpenDialogData>();
			Assert.False(damaged.IsLoaded());
			Assert.Null(damaged.GetCommingSoonData(4));
		}

		[Fact]
		public void ScenarioReadLocalData_RoundTrips_AndClearWithoutSaveKeepsTheFile()
		{
			var data = Fresh<ScenarioReadLocalData>();
			data.SetOpenData(new ScenarioReadLocalData.DungeonOpenData { dungeonId = 7, openDifficulty = QmaEnums.DungeonDifficulty.Hard });
			data.Save();
			// Clear(false) empties memory only, so a fresh instance still reads dungeon 7 from the
			// file; Clear(true) also writes the empty state.
			data.Clear(false);
			Assert.Null(data.GetOpenData(7));
			var back = Fresh<ScenarioReadLocalData>();
			Assert.Equal(QmaEnums.DungeonDifficulty.Hard, back.GetOpenData(7).openDifficulty);
			back.Clear(true);
			Assert.Null(Fresh<ScenarioReadLocalData>().GetOpenData(7));
		}
	}
}
