using System;
using System.Linq;
using UnityEngine;

namespace Game.Tests.Shops
{
	/// <summary>Signed in with the boot bundles and tables loaded, the header and footer scene open.</summary>
	public abstract class ShopsTest : JobTest
	{
		protected ShopsTest()
		{
			if (Environment.GetEnvironmentVariable("SHOPS_LOG") != null) UnityPlayer.Host.Log += Console.WriteLine;
			SignIn();
			Load("SystemTopUI");
		}

		/// <summary>The scene file's layout: the named objects under the scene's root are active, as a scene file has them.</summary>
		protected void SceneActive(string scene, params string[] names) => SceneContent(scene, root =>
		{
			foreach (var t in root.GetComponentsInChildren<Transform>(true).Where(t => names.Contains(t.name)).ToList()) t.gameObject.SetActive(true);
		});

		/// <summary>Sets the player's gems in the server's database and lets the game read them back with its own request.</summary>
		protected void Gems(long free, long paid = 0)
		{
			Player.StoneFree = free;
			Player.StoneBuy = paid;
			Send(f => GameRequest.User.GetUserData(f, null, null));
		}

		protected void Request(string command) { int n = Count(command); Until(() => Count(command) > n); }
	}
}
