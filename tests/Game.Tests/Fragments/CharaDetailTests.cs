/*
 * Opens the character detail for Kaile, who must be in the character cache, and checks the profile
 * and voice texts. It first waits for the voice text, since the texts fill in after the scene
 * opens.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Fragments
{
	public class CharaDetailTests : FragmentsTest
	{
		[Fact]
		public void Profile_ShowsTheChosenCharactersMasterTexts()
		{
			Assert.Contains(ResponseCacheBase<CharacterCache>.Instance.List, c => c.CharaId == QmaEnums.CharaId.Kaile);
			var detail = Open<CharaDetail>("CharaDetail", new Hashtable { ["chara"] = QmaEnums.CharaId.Kaile });
			Until(() => Field<TextMeshProUGUI>(detail, "charaVoiceText").text.Length > 0);
			Assert.Equal("Kaile's profile", Field<TextMeshProUGUI>(detail, "profileText1").text);
			Assert.Equal("Kaile studies at the academy.", Field<TextMeshProUGUI>(detail, "profileText2").text);
			Assert.Equal("CV:Voice of Kaile", Field<TextMeshProUGUI>(detail, "charaVoiceText").text);
		}
	}
}
