using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests.GamePlay
{
	/// <summary>Signed in with the boot bundles and tables loaded and the header and footer scene up; the GamePlay scene file's canvas scaler laid out before the scene wakes; Until fails on a logged exception.</summary>
	public abstract class GamePlayTest : JobTest
	{
		protected GamePlayTest()
		{
			StopOnException = true;
			var host = SceneManager.Laying;
			SceneManager.Laying = s =>
			{
				host?.Invoke(s);
				if (s.name == "GamePlay") s.GetRootGameObjects()[0].GetComponent<GamePlayScene>().canvas.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
			};
			SignIn();
			Load("SystemTopUI");
		}

		protected static new void Until(Func<bool> cond, double seconds = 30, bool failOnException = true) => JobTest.Until(cond, seconds, failOnException);

		protected static void ClickDialog(string label)
		{
			var dialog = UnityEngine.Object.FindObjectsOfType<Dialog>().Last();
			dialog.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>()?.text == Master.StringAccessor.Get(label)).onClick.Invoke();
		}

		/// <summary>What the scene files would hold in the arrays of their components: one blank object per slot.</summary>
		protected static void FillArrays(Scene s, int size = 4)
		{
			foreach (var root in s.GetRootGameObjects())
				foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
					for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
						foreach (var f in t.GetFields(Any | BindingFlags.DeclaredOnly))
						{
							var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : null;
							if (et == null || f.IsStatic || !(typeof(Component).IsAssignableFrom(et) || et == typeof(GameObject)) || et.IsAbstract) continue;
							if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
							var arr = f.GetValue(c) as Array ?? Array.CreateInstance(et, size);
							for (int i = 0; i < arr.Length; i++)
								if (arr.GetValue(i) as UnityEngine.Object == null)
								{
									var go = new GameObject(f.Name + i);
									go.transform.SetParent(c.transform, false);
									arr.SetValue(et == typeof(GameObject) ? go : et == typeof(Transform) ? go.transform : (object)go.AddComponent(et), i);
								}
							f.SetValue(c, arr);
						}
		}

		protected override void Loaded(Scene s)
		{
			var root = s.GetRootGameObjects()[0];
			FillArrays(s);
			if (s.name == "GamePlayStage")
				foreach (var p in root.GetComponent<GamePlayStage>().objPlayers) p.AddComponent<BattleUnitPlayer>().m_UnitId = System.Array.IndexOf(root.GetComponent<GamePlayStage>().objPlayers, p);
			foreach (var q in root.GetComponents<QuizBase>())
			{
				foreach (var b in new[] { "objCorrectBtn", "objWrongBtn" }) if (Get<GameObject>(q, b).GetComponent<UnityEngine.UI.Button>() == null) Get<GameObject>(q, b).AddComponent<UnityEngine.UI.Button>();
				foreach (var t in Get<QuizKokuban>(q, "kokuban").GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
			}
		}

		protected static new T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
	}
}
