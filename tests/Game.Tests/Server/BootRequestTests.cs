/*
 * Runs the boot commands against the test server and checks what lands in the client: the server
 * URLs, the registered account, the session, and the user and tutorial caches. It also checks that
 * a sign-in with a forged token is refused.
 */
using System.Linq;
using Xunit;

namespace Game.Tests.Server
{
	public class BootRequestTests : ServerTest
	{
		[Fact]
		public void BootCommandsFillTheResponseCaches()
		{
			var url = Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Assert.False(QmaRequest.IsErrorResponse(url));
			var urls = ResponseCacheBase<ServerURLCache>.Instance.Get();
			Assert.Equal((Server.ApiUrl, Server.SocketUrl, Server.AssetUrl), (urls.api, urls.socket, urls.asset));

			Send(f => GameRequest.Account.Regist(f, null, null));
			// Regist leaves exactly one player on the server, and the client keeps that player's
			// id and token.
			var player = Server.State.Players.Values.Single();
			Assert.Equal(player.PlayerId.ToString(), QmaRequest.Instance.PlayerId);
			Assert.Equal(player.Token, QmaAccountFile.GetInstance().token);

			Send(f => GameRequest.Account.SignIn(f, null, null));
			Assert.Equal(player.Ssid, QmaRequest.Instance.GetSession());

			Send(f => GameRequest.User.Regist("Alice", f, null, null));
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.FirstBattle, f));
			var data = Send(f => GameRequest.User.GetUserData(f, null, null));
			Assert.False(QmaRequest.IsErrorResponse(data));
			Assert.Equal("Alice", ResponseCacheBase<UserDataCache>.Instance.Get().Name);
			// GetUserData refreshes both the user cache and the tutorial step set just before it.
			Assert.Equal(QmaEnums.TutorialStep.FirstBattle, ResponseCacheBase<TutorialCache>.Instance.Step);
		}

		[Fact]
		public void SignInWithAnUnknownTokenIsRefused()
		{
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			QmaAccountFile.GetInstance().player_id = "1";
			QmaAccountFile.GetInstance().token = "forged";
			// RefreshAccount makes the request layer pick up the forged id and token.
			QmaRequest.Instance.RefreshAccount();
			GameRequest.Account.SignIn(null, null, null);
			Assert.True(Until(() => UnityPlayer.Host.Requests.Any(r => r.command == "account.SignIn")));
			// The server answers 401 and no session is stored.
			Assert.Equal("401", UnityPlayer.Host.Requests.Last().resultCode);
			Assert.Equal("", QmaRequest.Instance.GetSession());
		}
	}
}
