using System.Collections.Generic;
using UnityEngine;

namespace Game.Tests.Fragments
{
	/// <summary>Signed in with the boot bundles and tables loaded, the header and footer scene up.</summary>
	public abstract class FragmentsTest : JobTest
	{
		protected FragmentsTest()
		{
			SignIn();
			Load("SystemTopUI");
		}

		/// <summary>A fragment the player owns, in the server's state (its master's starting attack and defence); the game reads it with its own user data request.</summary>
		protected Dictionary<string, object> Fragment(long serial, long id, long level = 1, long rank = 0, long exp = 0, bool locked = false)
		{
			var m = Master.FragmentsAccessor.Find((uint)id);
			var f = new Dictionary<string, object> { ["serial_id"] = serial, ["fragments_id"] = id, ["level"] = level, ["rank"] = rank, ["exp"] = exp, ["atk"] = (long)m.min_atk, ["def"] = (long)m.min_def, ["lock"] = locked ? 1L : 0L, ["get_date"] = "2026-01-01 00:00:00" };
			Player.Fragments.Add(f);
			return f;
		}

		/// <summary>The screen's copy of the sort menu prefab, as its scene file holds it.</summary>
		protected static Thumbnail.ThumbnailListSortMenu SortMenu(Component screen)
		{
			var prefab = EngineLoop.LoadAsset("Assets/Bundle/Common/SceneData/Common/ThumbnailList/SortMenu.prefab", typeof(Thumbnail.ThumbnailListSortMenu));
			var menu = (Thumbnail.ThumbnailListSortMenu)Object.Instantiate(prefab, screen.transform, false);
			Set(screen, "m_sortMenu", menu);
			return menu;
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
