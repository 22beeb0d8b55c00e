/*
 * Checks the engine behaviour the game relies on: singleton lookup, the component life cycle,
 * prefab instantiation, placeholders for serialized fields, the global coroutine manager and
 * additive scene loading. Tests build plain GameObjects and advance the loop with
 * EngineLoop.Frame, Run or RunUntil. They then compare what the game components show.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Core
{
	public class EngineTests : EngineTest
	{
		static GlobalCoroutineManager Manager() => new GameObject("GlobalCoroutineManager").AddComponent<GlobalCoroutineManager>();

		[Fact]
		public void Singleton_FindsTheSceneInstance_KeepsTheFirstOfDuplicates_ForgetsItWhenDestroyed()
		{
			// No manager exists yet, so the lookup yields null until one is added.
			Assert.True(SingletonBehaviour<GlobalCoroutineManager>.Instance == null);
			var first = Manager();
			var second = Manager();
			Assert.Same(first, GlobalCoroutineManager.Instance);
			// Destroying the duplicate leaves the first as the instance. Destroying the first
			// clears it, and the next manager added becomes the instance.
			Object.Destroy(second.gameObject);
			EngineLoop.Frame();
			Assert.Same(first, GlobalCoroutineManager.Instance);
			Object.Destroy(first.gameObject);
			EngineLoop.Frame();
			Assert.True(GlobalCoroutineManager.Instance == null);
			var third = Manager();
			Assert.Same(third, GlobalCoroutineManager.Instance);
		}

		static GameEventFlyText FlyTextPrefab()
		{
			var proto = new GameObject("FlyText");
			// Kept inactive; its text is later checked to stay empty, showing that only the copy
			// ran.
			proto.SetActive(false);
			return proto.AddComponent<GameEventFlyText>();
		}

		[Fact]
		public void LifeCycle_AwakeOnAdd_StartBeforeFirstUpdate_ThenUpdateRunsTheQueue()
		{
			var go = new GameObject("FlyText");
			var fly = go.AddComponent<GameEventFlyText>();
			var anim = go.GetComponentInChildren<Animator>(true);
			var text = go.GetComponentInChildren<Text>(true);
			fly.message = "hello";
			Assert.False(anim.GetBool("out"));
			// Before the first frame only Awake has run, so neither the animation flag nor the
			// message is set yet.
			Assert.Equal("", text.text ?? "");
			EngineLoop.Frame();
			Assert.True(anim.GetBool("out"));
			Assert.True(anim.GetBool("in"));
			Assert.Equal("hello", text.text);
		}

		[Fact]
		public void Instantiate_CopiesPrefabHierarchy_RepointsInternalReferences_DestroyedIsNull()
		{
			var prefab = FlyTextPrefab();
			var parent = new GameObject("Canvas").transform;
			var fly = GameEventFlyText.Create(prefab, new Vector3(1, 2, 0), parent, "copied");
			Assert.NotSame(prefab, fly);
			Assert.Same(parent, fly.transform.parent);
			Assert.Equal(new Vector3(1, 2, 0), fly.transform.localPosition);
			var text = Get<Text>(fly, "_text");
			Assert.Same(fly.transform, text.transform.parent);
			Assert.Same(fly.transform, Get<Animator>(fly, "_anim").transform.parent);
			EngineLoop.Frame();
			Assert.Equal("copied", text.text);
			Assert.Equal("", Get<Text>(prefab, "_text").text ?? "");
			// The copy destroys itself within ten seconds at 60 frames each. Afterwards the C#
			// reference is still not null while Unity's == reports it destroyed. Its child text
			// goes with it, leaving the parent with no children.
			Assert.True(EngineLoop.RunUntil(() => fly == null, 60 * 10));
			Assert.False(ReferenceEquals(fly, null));
			Assert.True(text == null);
			Assert.True(prefab != null && parent.childCount == 0);
		}

		[Fact]
		public void SerializedFields_GetBlankPlaceholders_AsTheGameComponentSeesThem()
		{
			var scene = new GameObject("Logo").AddComponent<LogoScene>();
			var anim = Get<Animator>(scene, "animatorLogo");
			Assert.NotNull(anim);
			Assert.Equal("animatorLogo", anim.gameObject.name);
			Assert.Same(scene.transform, anim.transform.parent);
			// Placeholders are named after their field, parented to the component and start
			// inactive; a GameObject placeholder carries only its Transform.
			Assert.False(anim.gameObject.activeSelf);
			var dialog = new GameObject("Dialog").AddComponent<Dialog>();
			Assert.NotNull(Get<TMPro.TextMeshProUGUI>(dialog, "m_title"));
			Assert.NotNull(Get<Sprite>(dialog, "m_spriteCancelButtonImage"));
			var root = Get<GameObject>(dialog, "m_buttonRoot");
			Assert.IsAssignableFrom<Transform>(Assert.Single(root.GetComponents<Component>()));
			Assert.False(root.activeSelf);
		}

		static IEnumerator Inner(List<string> log)
		{
			log.Add("inner");
			yield return null;
			yield return new WaitForSeconds(1f);
			log.Add("inner done");
		}

		static IEnumerator Outer(List<string> log)
		{
			log.Add("outer");
			yield return Inner(log);
			log.Add("outer done");
		}

		[Fact]
		public void GlobalCoroutine_RunsNestedEnumerators_WaitsScaledSeconds_ThenEndsAndDestroysItsObject()
		{
			var mgr = Manager();
			var log = new List<string>();
			// At half time scale, the one-second wait takes two unscaled seconds, which the range
			// of 2 to 2.2 checks.
			Time.timeScale = 0.5f;
			float start = Time.unscaledTime;
			mgr.Go(Outer(log), "job", () => log.Add("end"));
			var job = mgr.transform.Find("job");
			Assert.NotNull(job);
			// Go runs the enumerator up to its first yield at once, through the nested Inner.
			Assert.Equal(new[] { "outer", "inner" }, log);
			Assert.True(EngineLoop.RunUntil(() => log.Contains("end"), 600));
			Assert.Equal(new[] { "outer", "inner", "inner done", "outer done", "end" }, log);
			Assert.InRange(Time.unscaledTime - start, 2f, 2.2f);
			EngineLoop.Frame();
			// The job's child object is gone one frame after the end action ran.
			Assert.True(job == null);
			Assert.Equal(0, mgr.transform.childCount);
		}

		static IEnumerator Forever(List<int> ticks) { while (true) { ticks.Add(Time.frameCount); yield return null; } }

		[Fact]
		public void GlobalCoroutine_RemoveAll_StopsRunningCoroutinesWithoutTheirEndAction()
		{
			var mgr = Manager();
			var ticks = new List<int>();
			bool ended = false;
			mgr.Go(Forever(ticks), null, () => ended = true);
			mgr.Go(Forever(ticks), null, () => ended = true);
			EngineLoop.Run(3);
			// Each Go adds one tick immediately, and each of the three frames adds one per
			// coroutine: 2 + 3 × 2 = 8.
			Assert.Equal(8, ticks.Count);
			mgr.RemoveAll();
			EngineLoop.Frame();
			int count = ticks.Count;
			EngineLoop.Run(5);
			Assert.Equal(count, ticks.Count);
			// RemoveAll stops both coroutines without running their end actions and removes their
			// objects.
			Assert.False(ended);
			Assert.Equal(0, mgr.transform.childCount);
		}

		[Fact]
		public void CoScene_HandsTheArgumentToTheLoadedSceneFlow_AndSkipsAnOpenScene()
		{
			var mgr = Manager();
			bool done = false;
			mgr.Go(SceneFlowBase.co_scene("CircleRoot", SceneFlowBase.CoSceneOption.LoadEnd, null, null, "arg"), null, () => done = true);
			Assert.True(EngineLoop.RunUntil(() => done, 10));
			var flow = SceneManager.GetSceneByName("CircleRoot").GetRootGameObjects().Single().GetComponent<CircleRootScene>();
			Assert.Equal("arg", flow.userData.sceneArg);
			bool loadedAgain = false;
			// Asking for the scene again while it is open calls no callback and loads no second
			// copy.
			mgr.Go(SceneFlowBase.co_scene("CircleRoot", SceneFlowBase.CoSceneOption.LoadEnd, (s, m) => loadedAgain = true));
			EngineLoop.Run(3);
			Assert.False(loadedAgain);
			Assert.Equal(1, Enumerable.Range(0, SceneManager.sceneCount).Count(i => SceneManager.GetSceneAt(i).name == "CircleRoot"));
			flow.Exit();
			EngineLoop.Run(3);
			Assert.False(SceneManager.GetSceneByName("CircleRoot").IsValid());
		}
	}
}
