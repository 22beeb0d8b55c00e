using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests.GamePlay
{
	/// <summary>Signed in with the boot bundles and tables loaded and the header and footer scene up; what the files of the GamePlay, GamePlayStage, BattleStd and GameResult scenes hold inside them laid out before they wake; Until fails on a logged exception.</summary>
	public abstract class GamePlayTest : JobTest
	{
		/// <param name="start">From the start as a new user: the host set up for the start (the test starts it), nothing signed in.</param>
		protected GamePlayTest(bool start = false) : base(scenes: !start)
		{
			StopOnException = true;
			if (start)
			{
				UnityPlayer.Host.SetUp(Server.ApiUrl);
				SceneManager.sceneLoaded += (s, m) => Loaded(s);
			}
			var host = SceneManager.Laying;
			SceneManager.Laying = s =>
			{
				host?.Invoke(s);
				if (s.name == "GameResult") ResultContent(s.GetRootGameObjects()[0].GetComponent<DungeonResult.GameResult>());
				if (!(s.name == "GamePlay" || s.name == "GamePlayStage" || s.name == "BattleStd")) return;
				var root = s.GetRootGameObjects()[0];
				On(root.transform);
				if (s.name == "GamePlay") GamePlayContent(root);
				if (s.name == "GamePlayStage") StageContent(root.GetComponent<GamePlayStage>());
			};
			if (start) return;
			SignIn();
			Load("SystemTopUI");
		}

		protected static new void Until(Func<bool> cond, double seconds = 30, bool failOnException = true) => JobTest.Until(cond, seconds, failOnException);

		protected static void ClickDialog(string label)
		{
			var dialog = UnityEngine.Object.FindObjectsOfType<Dialog>().Last();
			dialog.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>()?.text == Master.StringAccessor.Get(label)).onClick.Invoke();
		}

		/// <summary>What the scene files would hold in the arrays of their components: one blank object (or sprite) per slot.</summary>
		protected static void FillArrays(Scene s, int size = 4)
		{
			foreach (var root in s.GetRootGameObjects())
				foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
					for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
						foreach (var f in t.GetFields(Any | BindingFlags.DeclaredOnly))
						{
							var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : null;
							if (et == null || f.IsStatic || !(typeof(Component).IsAssignableFrom(et) || et == typeof(GameObject) || et == typeof(Sprite)) || et.IsAbstract) continue;
							if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
							var arr = f.GetValue(c) as Array ?? Array.CreateInstance(et, size);
							for (int i = 0; i < arr.Length; i++)
								if (et == typeof(Sprite)) arr.SetValue(Activator.CreateInstance(et, true), i);
								else if (arr.GetValue(i) as UnityEngine.Object == null)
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
				foreach (var p in root.GetComponent<GamePlayStage>().objPlayers) p.AddComponent<BattleUnitPlayer>().m_UnitId = System.Array.IndexOf(root.GetComponent<GamePlayStage>().objPlayers, p) + 1;
			foreach (var q in root.GetComponents<QuizBase>())
			{
				foreach (var b in new[] { "objCorrectBtn", "objWrongBtn" }) if (Get<GameObject>(q, b).GetComponent<UnityEngine.UI.Button>() == null) Get<GameObject>(q, b).AddComponent<UnityEngine.UI.Button>();
				foreach (var t in Get<QuizKokuban>(q, "kokuban").GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
				foreach (var f in new[] { "magicCircleParent", "judgeEffectParent" }) Get<Transform>(q, f).gameObject.SetActive(true);
			}
		}

		/// <summary>The objects on the scene root are on, as its file holds them; not those of fields hidden from the inspector, which the file leaves empty.</summary>
		static void On(Transform root)
		{
			var hidden = root.GetComponents<MonoBehaviour>().SelectMany(c => c.GetType().GetFields(Any)).Where(f => f.IsDefined(typeof(HideInInspector), true)).Select(f => f.Name).ToList();
			foreach (Transform c in root) c.gameObject.SetActive(!hidden.Contains(c.name));
		}

		/// <summary>The GamePlay scene's inner objects that its code reads: the canvas scaler, the avatar snapshot rig up, the HP and attack-timer texts, the effects' Animators (a skill button's full-gauge effect's too), the judge marks (an instance of their prefab), the reward boxes' prefab and parent, the skill cut-in's card and name.</summary>
		static void GamePlayContent(GameObject root)
		{
			var scene = root.GetComponent<GamePlayScene>();
			scene.canvas.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
			foreach (var status in new[] { scene.playerStatus, scene.enemyStatus }) Set(status, "textHp", Lay<TMPro.TextMeshProUGUI>(status.transform, "Text_hp"));
			Set(scene.enemyAttackTimer, "textTimer", Lay<TMPro.TextMeshProUGUI>(scene.enemyAttackTimer.transform, "Text_timer"));
			foreach (var f in new[] { "m_ObjStatEffect", "m_ObjSuccess", "m_ObjFailed", "m_ObjWin", "m_ObjLose", "m_ObjActiveSkillCutin" }) Get<GameObject>(root.GetComponent<GamePlayEffect>(), f).AddComponent<Animator>();
			Get<GameObject>(scene, "dungeonClearEffect").AddComponent<Animator>();
			Get<GameObject>(Get<GameSkillGaugeButton>(root.GetComponent<GameSkillGaugeControl>(), "m_ObjSkillButonOrg"), "m_GaugeFullEffect").AddComponent<Animator>();
			var box = (GameObject)EngineLoop.LoadAsset("Assets/Prefabs/TreasureBox.prefab", typeof(GameObject));
			Set(scene.rewardItemManager, "_objRewardModel", new[] { box, box, box, box });
			scene.rewardItemManager.attach.gameObject.SetActive(true);
			Get<QmaAvatarSnapshot>(Get<SnapshotController>(root.GetComponent<GameSkillGaugeControl>(), "m_Snapshot"), "snapshot").gameObject.SetActive(true);
			var effect = root.GetComponent<GamePlayEffect>();
			Set(effect, "m_ObjJudge", UnityEngine.Object.Instantiate((QuizJudge)EngineLoop.LoadAsset("Assets/Bundle/Common/SceneData/Quiz/Effect/q_judgment/prefabs/Judge3D.prefab", typeof(QuizJudge)), effect.transform));
			var cutin = Get<GameObject>(effect, "m_ObjActiveSkillCutin").transform;
			Lay<Transform>(cutin, "all_pos/card");
			Lay<TMPro.TextMeshProUGUI>(cutin, "all_pos/Image/Text_skill");
		}

		/// <summary>The stage scene's camera, on, with one framing for each of its modes.</summary>
		static void StageContent(GamePlayStage stage)
		{
			var field = typeof(GamePlayCamera).GetField("m_Parameter", Any);
			var modes = Array.CreateInstance(field.FieldType.GetElementType(), Enum.GetValues(typeof(GamePlayCamera.CameraMode)).Length);
			for (int i = 0; i < modes.Length; i++)
			{
				var p = modes.GetValue(i);
				foreach (var (name, v) in new[] { ("size", 5f), ("cameraHMin", 0.5f), ("cameraHMax", 2f), ("cameraHKeep", 0.5f) }) p.GetType().GetField(name).SetValue(p, v);
				modes.SetValue(p, i);
			}
			field.SetValue(stage.stageCamera, modes);
		}

		/// <summary>The result scene's pages (quest record, missions, rewards, experience, circle invite, special task) in its scroll view; the reward boxes' and the experience panels' parents, on, and the panel template's gauge (an instance of its prefab); the party stand, on, with its member template's avatar.</summary>
		static void ResultContent(DungeonResult.GameResult result)
		{
			var party = Get<PartyObject>(result, "m_partyObj");
			party.gameObject.SetActive(true);
			Get<PartyMemberObject>(party, "m_srcAvatar").unit.gameObject.SetActive(true);
			var scroll = Get<ScrollRectAdsorbEx>(result, "m_scrollRectAdsorb");
			var pages = scroll.ScrollView.content;
			scroll.gameObject.SetActive(true);
			pages.gameObject.SetActive(true);
			foreach (var f in new[] { "m_questRecordWindow", "m_subQuestWindow", "m_rewardWindow", "m_expWindow", "m_playerCircleInviteWindow", "m_specialTaskWindow" })
			{
				var page = Get<Component>(result, f).transform;
				page.SetParent(pages, false);
				page.gameObject.SetActive(true);
			}
			Get<RectTransform>(Get<DungeonResult.RewardWindow>(result, "m_rewardWindow"), "m_transformScrollContent").gameObject.SetActive(true);
			var exp = Get<DungeonResult.ExpWindow>(result, "m_expWindow");
			Get<RectTransform>(exp, "m_transformCharaPanelRoot").gameObject.SetActive(true);
			var panel = Get<DungeonResult.ExpCharaPanel>(exp, "m_objSrcExpCharaPanel");
			Set(panel, "m_gaugeExp", UnityEngine.Object.Instantiate((QMAGaugeExp)EngineLoop.LoadAsset("Assets/Bundle/Common/SceneData/Common/ExpGauge.prefab", typeof(QMAGaugeExp)), panel.transform));
		}

		/// <summary>An object at the path under the parent (made where missing), with the component.</summary>
		protected static T Lay<T>(Transform parent, string path) where T : Component
		{
			foreach (var name in path.Split('/'))
			{
				var next = parent.Find(name);
				if (next == null) { next = new GameObject(name).transform; next.SetParent(parent, false); }
				parent = next;
			}
			return parent.GetComponent<T>() ?? parent.gameObject.AddComponent<T>();
		}

		protected static new T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
	}
}
