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

		/// <summary>What a sort menu's prefab holds: its filter, sort and order groups under the manager, the order toggles, the toggle templates with their labels, OK and Cancel.</summary>
		protected static void SortMenuLayout(Thumbnail.ThumbnailListSortMenu menu)
		{
			var manager = Get<SortFilterManager>(menu, "m_sortFilterManager");
			if (manager.GetComponentInChildren<SortFilterGroup>(true) != null) return;
			manager.gameObject.SetActive(true);
			foreach (var name in new[] { "m_parentFilters", "m_parentSorts", "m_parentSortOrder" })
			{
				var row = Get<Transform>(menu, name);
				row.SetParent(manager.transform, false);
				row.gameObject.SetActive(true);
				Set(row.gameObject.AddComponent<SortFilterGroup>(), "_enableMultiChoice", name == "m_parentFilters");
			}
			foreach (var name in new[] { "m_toggleDecend", "m_toggleAcend" })
			{
				var toggle = Get<SortFilterToggle>(menu, name);
				toggle.transform.SetParent(Get<Transform>(menu, "m_parentSortOrder"), false);
				toggle.gameObject.SetActive(true);
			}
			foreach (var name in new[] { "m_objFilterToggle", "m_objSortToggle" })
			{
				var template = Get<GameObject>(menu, name);
				template.AddComponent<SortFilterToggle>();
				new GameObject("Label", typeof(TMPro.TextMeshProUGUI)).transform.SetParent(template.transform, false);
			}
			foreach (var name in new[] { "m_buttonOk", "m_buttonCancel" }) Get<UnityEngine.UI.Button>(menu, name).gameObject.SetActive(true);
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
