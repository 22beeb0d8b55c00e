/*
 * A maintenance response with show_char set opens the standing DialogNon with the body text, and
 * the request is logged as "503". Its close button runs the request's close callback and destroys
 * the dialog without errors.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Start
{
	/// <summary>The objects of the common scene that the game finds by type.</summary>
	public class CommonSceneTests : JobTest
	{
		[Fact]
		public void Maintenance_WithTheCharacter_OpensTheStandingDialog_WhoseOkClosesTheRequest()
		{
			Server.State.Maintenance = new Dictionary<string, object> { ["title"] = "Maintenance", ["body"] = "Back at 15:00", ["show_char"] = 1L };
			bool closed = false;
			GameRequest.Data.GetServerURL(null, null, p => closed = true);
			var dialog = Find<DialogNon>();
			Assert.Equal("Back at 15:00", Get<TMPro.TextMeshProUGUI>(dialog, "message").text);
			Assert.Equal(("data.GetServerURL", "503"), Assert.Single(UnityPlayer.Host.Requests));
			Click(Get<Button>(dialog, "close"));
			Until(() => closed && dialog == null);
			Assert.Empty(Errors);
		}
	}
}
