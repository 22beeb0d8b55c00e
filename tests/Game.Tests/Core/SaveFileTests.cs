/*
 * Round-trips the account and setting files through the data folder, and runs the offline variable
 * language. Each file test writes or damages the file, then rereads it through Fresh(GetInstance),
 * so the asserted values come from disk. An unreadable file leaves IsLoaded false with defaults in
 * place, and saving afterwards writes a readable file again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using PolicyKind = GameRequest.Policy.PolicyKind;

namespace Game.Tests.Core
{
	public class SaveFileTests : EngineTest
	{

		[Fact]
		public void Account_IsWrittenEncryptedBehindADummyHeader_AndReadBack()
		{
			File.Delete(DataFile("account.xml"));
			var account = QmaAccountFile.GetInstance();
			Assert.False(account.IsLoaded());
			Assert.Equal("", account.player_id);
			account.player_id = "P-123";
			account.token = "tok&<en>";
			account.is_regist_user = true;
			account.Save();
			var bytes = File.ReadAllBytes(DataFile("account.xml"));
			Assert.DoesNotContain("P-123", Encoding.UTF8.GetString(bytes));
			var plain = Utils.DecryptAes(bytes, 0, "account.xml", Utils.MakeSalt("account.xml"));
			// Decrypted, the data starts with a 96-byte dummy header followed by the gzip magic
			// bytes 1f 8b; unzipped, it is the XML.
			Assert.Equal(new byte[] { 0x1f, 0x8b }, plain.Skip(96).Take(2));
			Assert.Contains("<player_id>P-123</player_id>", Encoding.UTF8.GetString(Utils.DecodeGZip(plain.Skip(96).ToArray())));
			var again = Fresh(QmaAccountFile.GetInstance);
			Assert.True(again.IsLoaded());
			// The token's & and < survive the XML round trip.
			Assert.Equal(("P-123", "tok&<en>", true), (again.player_id, again.token, again.is_regist_user));
		}

		[Fact]
		public void Account_DamagedFile_FallsBackToEmptyValues_AndTheNextSaveRewritesIt()
		{
			// A plain, unencrypted XML file is not accepted as an account file.
			File.WriteAllBytes(DataFile("account.xml"), Encoding.UTF8.GetBytes("<account><player_id>X</player_id></account>"));
			var account = QmaAccountFile.GetInstance();
			Assert.False(account.IsLoaded());
			Assert.Equal(("", "", false), (account.player_id, account.token, account.is_regist_user));
			account.Save();
			Assert.True(Fresh(QmaAccountFile.GetInstance).IsLoaded());
		}

		[Fact]
		public void Setting_RoundTripsOptionsPoliciesAndJsonSaveData()
		{
			File.Delete(DataFile("setting.xml"));
			var setting = QmaSettingFile.GetInstance();
			Assert.False(setting.IsLoaded());
			Assert.Equal((8, true, FpsUtil.FpsSetting.Middle), (setting.sound_bgm_volume, setting.push_on, setting.fpsOption));
			setting.sound_bgm_volume = 12;
			setting.sound_se_volume = -3;
			setting.push_on = false;
			setting.fpsOption = FpsUtil.FpsSetting.High;
			setting.SetPolicyRev(PolicyKind.Privacy, 4);
			setting.SetSaveData("count", 5);
			setting.SetSaveData("rate", 1.5);
			setting.SetSaveData("name", "qma");
			setting.SetSaveData("list", new List<object> { 1, "two" });
			setting.SetSaveData("map", new Dictionary<string, object> { { "k", true } });
			setting.Save();
			var s = Fresh(QmaSettingFile.GetInstance);
			Assert.True(s.IsLoaded());
			// Both volumes are held to a range on the way through: 12 comes back as 10 and -3 as
			// 0.
			Assert.Equal((10, 0, false, FpsUtil.FpsSetting.High), (s.sound_bgm_volume, s.sound_se_volume, s.push_on, s.fpsOption));
			// A policy kind never set reads as revision 0.
			Assert.Equal((4, 0), (s.GetPolicyRev(PolicyKind.Privacy), s.GetPolicyRev(PolicyKind.Stone)));
			// Save data passes through JSON, so whole numbers return as long, also inside lists,
			// and 1.5 returns as double.
			Assert.Equal(5L, Assert.IsType<long>(s.GetSaveData("count")));
			Assert.Equal(1.5, Assert.IsType<double>(s.GetSaveData("rate")));
			Assert.Equal("qma", s.GetSaveData("name"));
			Assert.Equal(new List<object> { 1L, "two" }, Assert.IsType<List<object>>(s.GetSaveData("list")));
			Assert.Equal(true, Assert.IsType<Dictionary<string, object>>(s.GetSaveData("map"))["k"]);
			Assert.Null(s.GetSaveData("missing"));
		}

		[Fact]
		public void Setting_DamagedFile_GivesDefaults()
		{
			var setting = QmaSettingFile.GetInstance();
			setting.sound_bgm_volume = 2;
			setting.Save();
			var bytes = File.ReadAllBytes(DataFile("setting.xml"));
			// Cutting the file in half makes it unreadable, so defaults such as volume 8 return.
			File.WriteAllBytes(DataFile("setting.xml"), bytes.Take(bytes.Length / 2).ToArray());
			var s = Fresh(QmaSettingFile.GetInstance);
			Assert.False(s.IsLoaded());
			Assert.Equal(8, s.sound_bgm_volume);
		}

		[Fact]
		public void Setting_FileWithoutAPolicyKind_ReadsThatKindAsNotAgreed_AndStillSaves()
		{
			var setting = QmaSettingFile.GetInstance();
			setting.sound_bgm_volume = 3;
			setting.Save();
			var salt = Utils.MakeSalt("setting.xml");
			// Read with the same dummy-header mode and salt as the save, so the XML can be edited
			// and written back in the file's own format.
			var xml = QmaConfigFile.Read(QmaConfigFile.Mode.DummyHeader, Application.persistentDataPath, "setting.xml", "setting.xml", salt);
			var privacy = xml.SelectNodes("setting/policy/policy").Cast<System.Xml.XmlNode>().Single(n => n["kind"].InnerText == ((int)PolicyKind.Privacy).ToString());
			privacy.ParentNode.RemoveChild(privacy);
			QmaConfigFile.Write(DataFile("setting.xml"), QmaConfigFile.Mode.DummyHeader, xml, "setting.xml", salt);
			var s = Fresh(QmaSettingFile.GetInstance);
			Assert.True(s.IsLoaded());
			Assert.Equal((3, 0), (s.sound_bgm_volume, s.GetPolicyRev(PolicyKind.Privacy)));
			s.sound_bgm_volume = 5;
			s.Save();
			Assert.Equal(5, Fresh(QmaSettingFile.GetInstance).sound_bgm_volume);
		}

		static QmaWsVariableManager Vars() => new QmaWsVariableManager(new QmaWsEventRouter(null, 1));

		[Fact]
		public void OfflineControl_RunsTheVarLanguage_OnMiniJsonNumbers()
		{
			var vars = Vars();
			vars.OfflineControl(MiniJSON.Json.Deserialize(@"[
				{""set"": {""hp"": 10, ""max"": 30, ""rate"": 1}},
				{""add"": {""hp"": 5, ""rate"": 0.5}},
				{""if"": {""hp"": {"">="": 15}}, ""then"": {""mul"": {""hp"": 2}}, ""else"": {""set"": {""hp"": 0}}},
				{""if"": {""hp"": {""=="": ""max""}}, ""strset"": {""state"": ""full""}},
				{""if"": {""hp"": {""<"": 0}}, ""strset"": {""state"": ""dead""}}
			]"));
			// Trace: set gives hp 10, max 30, rate 1. add makes hp 15 and rate 1.5. hp >= 15, so
			// mul doubles hp to 30. hp equals the variable max (30), so state becomes full. hp < 0
			// fails, so state stays full.
			Assert.Equal(30L, Assert.IsType<long>(vars.values["hp"]));
			Assert.Equal(1.5, Assert.IsType<double>(vars.values["rate"]));
			Assert.Equal("full", vars.values["state"]);
			// Values stay long or double as MiniJSON parsed them; GetValue converts on read.
			Assert.Equal(30, vars.GetValue<int>("hp"));
			var back = (Dictionary<string, object>)MiniJSON.Json.Deserialize(vars.Serialize());
			Assert.Equal(new object[] { 30L, 30L, 1.5, "full" }, new[] { "hp", "max", "rate", "state" }.Select(k => back[k]));
			// A command the language does not know throws ArgumentException.
			Assert.Throws<System.ArgumentException>(() => vars.OfflineControl(MiniJSON.Json.Deserialize(@"{""bogus"": 1}")));
		}
	}
}
