/*
 * Drives the profile screen against the test server: the name it shows, posting a comment, a
 * refused comment, and changing the name through NameInput. OpenProfile opens the scene, waits for
 * user.GetProfile and runs frames so the fields hold the server's card. A refused comment stays in
 * its field, but a refused name clears its field, and in both cases the server's value stays as it
 * was.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class ProfileTests : ShopsTest
	{
		PlayerProfile OpenProfile()
		{
			var profile = Open<PlayerProfile>("PlayerProfile");
			Request("user.GetProfile");
			EngineLoop.Run(2);
			return profile;
		}

		[Fact]
		public void Profile_ShowsTheServersCard_AndPostsANewComment()
		{
			var profile = OpenProfile();
			Assert.Equal("Tester", Get<Text>(profile, "name").text);
			var input = Get<InputField>(profile, "messageInput");
			input.text = "Hello all";
			EngineLoop.Run(1);
			Click(Get<Button>(profile, "profileUpdateButton"));
			// The confirmation quotes the comment, and Press picks the dialog by that text.
			Press("Post \"Hello all\"?", "Yes");
			Request("user.SetUserComment");
			Assert.Equal("Hello all", Player.Comment);
			EngineLoop.Run(1);
			// A comment posted just now shows as updated 0 days ago.
			Assert.Equal("Updated 0 days ago", Get<TMPro.TextMeshProUGUI>(profile, "messageUpdate").text);
		}

		[Fact]
		public void RefusedComment_IsShownAsNotUsable_AndKeptInTheField()
		{
			var profile = OpenProfile();
			var input = Get<InputField>(profile, "messageInput");
			input.text = "no <tags>";
			Click(Get<Button>(profile, "profileUpdateButton"));
			// Only part of the quoted text is matched here.
			Press("Post \"no <", "Yes");
			Request("user.SetUserComment");
			Press("cannot be used.", "OK");
			Assert.Equal("", Player.Comment);
			Assert.Equal("no <tags>", input.text);
		}

		[Fact]
		public void NameChange_FromTheProfile_OpensNameInput_AndTheNewNameIsShown()
		{
			var profile = OpenProfile();
			Click(Get<Button>(profile, "nameChangeButton"));
			EnterName("Alice");
			Request("user.SetUserName");
			// The "unload NameInput" entry in the host's scene log shows that the name screen has
			// closed.
			Until(() => UnityPlayer.Host.Scenes.Contains("unload NameInput"));
			EngineLoop.Run(2);
			Assert.Equal("Alice", Player.Name);
			Assert.Equal("Alice", Get<Text>(profile, "name").text);
		}

		[Fact]
		public void NameInput_RefusesAMarkupName_ClearsTheField_AndItsCloseButtonLeaves()
		{
			// isBackEnable is static and outlives this test, so it is set back to false at the
			// end.
			NameInput.isBackEnable = true;
			var name = Open<NameInput>("NameInput");
			EngineLoop.Run(2);
			var field = Get<InputField>(name, "inputField");
			field.text = "a<b";
			Click(Get<Button>(name, "decideButton"));
			Press("Is \"a<", "Yes");
			Request("user.SetUserName");
			Press("cannot be used.", "OK");
			// Unlike the comment field, the refused name's field is emptied.
			Assert.Equal("", field.text);
			Assert.Equal("Tester", Player.Name);
			Click(Get<Button>(name, "closeButton"));
			Until(() => UnityPlayer.Host.Scenes.Contains("unload NameInput"));
			NameInput.isBackEnable = false;
		}
	}
}
