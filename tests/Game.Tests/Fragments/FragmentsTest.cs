using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests.Fragments
{
	/// <summary>Signed in with the boot bundles and tables loaded, the footer in common.</summary>
	public abstract class FragmentsTest : JobTest
	{
		protected FragmentsTest()
		{
			SceneManager.MoveGameObjectToScene(new GameObject("FooterMenu", typeof(FooterMenu)), SceneManager.GetSceneByName("common"));
			SignIn();
		}

		/// <summary>The thumbnail prefab's element children, on the prefab the factory keeps.</summary>
		protected static void ThumbnailContent(string cacheGetter)
		{
			var prefab = (GameObject)typeof(Thumbnail.Factory).GetMethod(cacheGetter, Any).Invoke(null, null);
			foreach (var t in new[] { typeof(Thumbnail.ElementSelect), typeof(Thumbnail.ElementLock), typeof(Thumbnail.ElementNew), typeof(Thumbnail.ElementDisable) })
				if (prefab.GetComponentInChildren(t, true) == null) new GameObject(t.Name, t).transform.SetParent(prefab.transform, false);
		}

		/// <summary>Opens a scene the way SceneStackBase pushes one: loaded additively, its argument handed to the scene's SceneFlowBase.</summary>
		protected static T Open<T>(string scene, object args = null) where T : Component
		{
			Run(SceneFlowBase.co_scene(scene, SceneFlowBase.CoSceneOption.LoadEnd, null, null, args));
			return Find<T>();
		}

		protected static T Field<T>(object o, string name) => Get<T>(o, name);
	}
}
