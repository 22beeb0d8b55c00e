// Stand-in for the Unity player's host: starts each launch afresh, makes scene GameRoot (RootScene), says which game classes the roots of common and the other scenes hold, steps the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityPlayer
{
	public static class Host
	{
		static readonly Type[] s_GameRoot = { typeof(NetEnvironment), typeof(ObservedRequest) };
		static readonly Type[] s_Common = { typeof(DialogManager), typeof(BackKeyManager), typeof(Loading), typeof(QmaAdjust), typeof(AssetBundleManager), typeof(GlobalCoroutineManager), typeof(DeckPreload), typeof(QMAInApp), typeof(QMAInput) };
		/// <summary>The objects of `common` that hold what they make under themselves, one each.</summary>
		static readonly Type[] s_CommonOwn = { typeof(SoundPlayer), typeof(RewardDialog), typeof(WebviewManager), typeof(LoadAsyncCallback), typeof(GameNotification), typeof(DialogMetisManager), typeof(DialogNumber),
			typeof(DialogNonManager), typeof(TransitWindow), typeof(ScreenInfo), typeof(TotalPower), typeof(NewStudent), typeof(OpenCharacterMessage) };
		/// <summary>The game's classes on a scene's root where its scene file holds other classes than the one named like the scene (the scene manager stand-in's name rule);
		/// GamePlay holds the treasure-ball manager that its reward-item manager finds in Start, the stage the hit-stop manager that GamePlayScene.Start finds once it is loaded.</summary>
		static readonly Dictionary<string, Type[]> s_Roots = new Dictionary<string, Type[]>
		{
			["SystemTopUI"] = new[] { typeof(SystemTopUI), typeof(FooterMenu) },
			["WorldMap"] = new[] { typeof(WorldMapScene.WorldMapMain) },
			["FragmentsDetials"] = new[] { typeof(FragmentsDetails) },
			["WeaponDetail"] = new[] { typeof(WeaponDetails) },
			["ArcadeLinkage"] = new[] { typeof(ArcadeLink) },
			["Wanted"] = new[] { typeof(Wanted), typeof(Wanted_BadgeDateTime), typeof(Wanted_Acquired), typeof(Wanted_Content) },
			["QuizMojipanel"] = new[] { typeof(QuizMojiPanel) },
			["GamePlay"] = new[] { typeof(GamePlayScene), typeof(GameSkillGaugeControl), typeof(SkillGramManager), typeof(GamePlayEffect), typeof(GameBgmManager), typeof(BattleVoice), typeof(GamePlayResource), typeof(BuffIcon.GameBuffIconManager), typeof(BattleUnitComManager), typeof(TreasureBallManager) },
			["GamePlayStage"] = new[] { typeof(GamePlayStage), typeof(GameStopManager) },
			["BattleStd"] = new[] { typeof(BattleStd), typeof(BattleStdCommon) },
		};
		/// <summary>The name of a scene's root object where its scene file names it otherwise than the scene (the quiz tutorial finds Choutatou's by it).</summary>
		static readonly Dictionary<string, string> s_RootNames = new Dictionary<string, string> { ["QuizChoutatou2"] = "QuizChoutatou" };
		/// <summary>The assets that a scene file points its objects' fields at: class, field (a field's member after a dot) and the asset's path under Assets/;
		/// an Animator field given a controller is the Animator on the holder's own object, where its clips' events reach the holder.</summary>
		static readonly Dictionary<(Type type, string field), string> s_Assets = new Dictionary<(Type, string), string>
		{
			[(typeof(DialogManager), "m_prefabDialog")] = "Assets/Prefabs/Dialog.prefab",
			[(typeof(GameNotification), "prefab")] = "Assets/Prefabs/GameNotification.prefab",
			[(typeof(TotalPower), "prefab")] = "Assets/Prefabs/TotalPowerPrefab.prefab",
			[(typeof(WebviewManager), "dialogWindowPrefab")] = "Assets/Prefabs/WebviewWindow.prefab",
			[(typeof(WebviewManager), "fullScreenPrefab")] = "Assets/Prefabs/WebviewWindow.prefab",
			[(typeof(TransitWindow), "settingWindow")] = "Assets/Prefabs/TransitSettingWindow.prefab",
			[(typeof(TransitWindow), "confirmWindow")] = "Assets/Prefabs/TransitConfirmWindow.prefab",
			[(typeof(IngameChat), "prefabSerif")] = "Assets/Prefabs/IngameChatSerif.prefab",
			[(typeof(Wanted_Content), "pf_Node_tokubetukadai_")] = "Assets/Prefabs/Node_tokubetukadai.prefab",
			[(typeof(SpecialDungeon.SpecialQuestList), "m_objQuestButton")] = "Assets/Prefabs/SpecialDungeonButton.prefab",
			[(typeof(SpecialDungeon.SpecialDungeonTop), "m_copySpecialDungeonButton")] = "Assets/Prefabs/SpecialDungeonButton.prefab",
			[(typeof(LoginBonusListType), "m_listItemObject")] = "Assets/Prefabs/LoginBonusListPrefub.prefab",
			[(typeof(NewStudent), "prefab")] = "Assets/Prefabs/NewStudent.prefab",
			[(typeof(GamePlayStage), "m_objBalloon")] = "Assets/Prefabs/Balloon.prefab",
			[(typeof(OpenCharacterMessage), "prefab")] = "Assets/Prefabs/OpenCharacterMessage.prefab",
			[(typeof(Story), "m_stringArgConverter.m_enumDataBaloonType")] = "Assets/Bundle/Common/SceneData/Tutorial/BaloonType.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataCharaPos")] = "Assets/Story/CharaPos.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataFacePatternKind")] = "Assets/Story/FacePattern.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataCharaAnime")] = "Assets/Story/CharaAnime.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataModeKind")] = "Assets/Story/DispMode.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataStageEffectKind")] = "Assets/Story/Effect.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataCharaEffectKind")] = "Assets/Story/CharaEffect.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataCharaEffectTarget")] = "Assets/Story/CharaEffectTarget.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataDialogKind")] = "Assets/Story/DialogKind.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataPopupPos")] = "Assets/Story/PopupPos.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataMessageWindowPos")] = "Assets/Story/MessageWindowPos.asset",
			[(typeof(Story), "m_stringArgConverter.m_enumDataTextSize")] = "Assets/Bundle/Common/SceneData/Tutorial/TextSize.asset",
			[(typeof(RewardDialogPrefab), "animator.runtimeAnimatorController")] = "Assets/Prefabs/RewardDialog.controller",
			[(typeof(LogoScene), "animatorLogo.runtimeAnimatorController")] = "Assets/Animations/Logo.controller",
			[(typeof(MatchingLobby), "m_AnimLayoutControll.runtimeAnimatorController")] = "Assets/Animations/MatchingLobby.controller",
			[(typeof(GachaProduct), "m_animatorGacha.runtimeAnimatorController")] = "Assets/Animations/GachaProduct.controller",
			[(typeof(GameRoomNumber), "animator")] = "Assets/Animations/Battle/RoomNumber.controller",
			[(typeof(GameWipe), "anim")] = "Assets/Animations/Battle/GameWipe.controller",
			[(typeof(BattleStdCommon), "prefabEnemyBody")] = "Assets/Prefabs/EnemyBody.prefab",
			[(typeof(BattleArrow), "_objArrow3DUsedQuestion")] = "Assets/Prefabs/Arrow3D.prefab",
			[(typeof(BattlePickpocket), "prefabNpc")] = "Assets/Prefabs/EnemyBody.prefab",
		};
		const System.Reflection.BindingFlags Own = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		const System.Reflection.BindingFlags Statics = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
		static readonly Type[] s_Types = new[] { typeof(QmaRequest).Assembly, typeof(USnd.UsndManager).Assembly }.SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters).ToArray();
		static readonly System.Reflection.MethodInfo[] s_StartUp = s_Types.SelectMany(t => t.GetMethods(Statics)).Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)).ToArray();
		static Type[] s_Launched;

		/// <summary>The game's and its plugins' types that hold statics, with the generic classes they derive from (SingletonBehaviour&lt;T&gt;, ResponseCacheBase&lt;T&gt;); not TutorialPopWindow, whose initializer reads the string table that a launch loads later, so it keeps what it read first.</summary>
		static Type[] Launched() => s_Launched ??= s_Types.Where(t => !t.Name.StartsWith("<PrivateImplementationDetails>") && t != typeof(TutorialPopWindow)).SelectMany(Bases)
			.Where(t => !t.ContainsGenericParameters && (t.TypeInitializer != null || t.GetFields(Statics).Any(f => !f.IsLiteral))).Distinct().ToArray();

		static string s_ApiUrl;
		static bool s_Quit;

		public static readonly List<string> Scenes = new List<string>();
		public static readonly List<(string command, string resultCode)> Requests = new List<(string, string)>();
		public static event Action<string> Log = Console.WriteLine;
		public static NetEnvironment Net { get; private set; }

		/// <summary>What a new launch starts from: no objects (what outlives its scene first, then the scenes taken down from the last loaded, so each screen goes before the `common` it uses), every static of the game and its plugins at its initial value, the start-up methods run, no sound playing, a billing state set by a test gone.</summary>
		public static void Reset()
		{
			USnd.UsndManager.StopAll(0f);
			foreach (var g in Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.transform.parent == null && g.scene.name == "DontDestroyOnLoad")) UnityEngine.Object.DestroyImmediate(g);
			for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
				foreach (var g in SceneManager.GetSceneAt(i).GetRootGameObjects().Reverse()) UnityEngine.Object.DestroyImmediate(g);
			EngineLoop.Reset();
			foreach (var t in Launched())
			{
				foreach (var f in t.GetFields(Statics).Where(f => !f.IsLiteral && !f.IsInitOnly)) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				if (t.TypeInitializer != null) Initializer(t)();
			}
			foreach (var m in s_StartUp) m.Invoke(null, null);
			jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity.SetCanMakePayment(false);
			jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity.ClearProducts();
		}

		static IEnumerable<Type> Bases(Type t)
		{
			for (; t != null && t.Assembly != typeof(UnityEngine.Object).Assembly && t != typeof(object); t = t.BaseType) yield return t;
		}

		static readonly Dictionary<Type, Action> s_Initializers = new Dictionary<Type, Action>();

		/// <summary>The type's static initializer, run again as a new process would run it.</summary>
		static Action Initializer(Type t)
		{
			if (s_Initializers.TryGetValue(t, out var run)) return run;
			var m = new System.Reflection.Emit.DynamicMethod("launch", null, Type.EmptyTypes, t.Module, true);
			var il = m.GetILGenerator();
			il.Emit(System.Reflection.Emit.OpCodes.Call, t.TypeInitializer);
			il.Emit(System.Reflection.Emit.OpCodes.Ret);
			return s_Initializers[t] = (Action)m.CreateDelegate(typeof(Action));
		}

		public static void SetUp(string apiUrl)
		{
			Reset();
			s_ApiUrl = apiUrl;
			s_Quit = false;
			Net = null;
			Scenes.Clear();
			Requests.Clear();
			Application.quitting -= OnQuit;
			Application.quitting += OnQuit;
			SceneManager.Roots = Roots;
			SceneManager.Laying = s =>
			{
				if (s.name == "common") Common(s.GetRootGameObjects());
				if (s.name == "SystemTopUI") TopUI(s.GetRootGameObjects()[0]);
				if (s_RootNames.TryGetValue(s.name, out var root)) s.GetRootGameObjects()[0].name = root;
				Point(s);
			};
			SceneManager.sceneLoaded += (s, m) => Write("scene loaded: " + s.name, "load " + s.name);
			SceneManager.sceneUnloaded += s => Write("scene unloaded: " + s.name, "unload " + s.name);
		}

		public static void Start()
		{
			var root = MakeGameRoot().AddComponent<RootScene>();
			typeof(RootScene).GetField("stringTableData", Own).SetValue(root, StringTable());
		}

		public static void SetUpScenes(string apiUrl)
		{
			SetUp(apiUrl);
			MakeGameRoot();
			var op = SceneManager.LoadSceneAsync("common", LoadSceneMode.Additive);
			EngineLoop.RunUntil(() => op.isDone, 10);
			SceneManager.SetActiveScene(SceneManager.GetSceneByName("common"));
			if (!QmaSettingFile.GetInstance().IsLoaded()) QmaSettingFile.GetInstance().Save();
			BootScene.LoadPreset(StringTable());
			Net.Target = BootScene.CalcNetworkEnvironmentTarget();
			Net.UseProxy = BootScene.CalcNetworkEnvironmentUseProxy();
		}

		public static double FrameSeconds = 1.0 / 60;

		public static int Run(int maxFrames, CancellationToken ct = default, Func<bool> until = null)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			int n = 0;
			for (; n < maxFrames && !ct.IsCancellationRequested && !s_Quit && until?.Invoke() != true; n++)
			{
				EngineLoop.Frame();
				var ahead = (n + 1) * FrameSeconds - clock.Elapsed.TotalSeconds;
				if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
			return n;
		}

		public static IEnumerable<string> Waiting()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				var s = SceneManager.GetSceneAt(i);
				if (!s.isLoaded || s.name == "GameRoot" || s.name == "common") continue;
				var roots = s.GetRootGameObjects();
				var flow = roots.SelectMany(g => g.GetComponents<SceneFlowBase>()).FirstOrDefault();
				yield return "waits in scene " + s.name + (flow ? " (" + flow.GetType().Name + ")" : "") + string.Concat(roots.SelectMany(g => g.GetComponentsInChildren<Animator>(true))
					.Where(a => a.GetCurrentAnimatorClipInfo(0).Length == 0)
					.Select(a => "; Animator '" + a.name + "' has no controller and has reached no state"));
			}
		}

		static QmaTable.StringAccessor StringTable()
		{
			var table = ScriptableObject.CreateInstance<QmaTable.StringAccessor>();
			var dir = Environment.GetEnvironmentVariable("UNITY_ASSETS_DIR");
			for (var d = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(dir) && d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "002_QmaTable", "Assets"))) dir = Path.Combine(d.FullName, "002_QmaTable", "Assets");
			var file = Path.Combine(dir ?? "", "Bundle", "Table", "ms_string.asset");
			if (File.Exists(file)) JsonUtility.FromJsonOverwrite(File.ReadAllText(file), table);
			return table;
		}

		static GameObject MakeGameRoot()
		{
			var s = SceneManager.CreateScene("GameRoot");
			SceneManager.SetActiveScene(s);
			Write("scene loaded: GameRoot", "load GameRoot");
			var root = Fill(s, s_GameRoot);
			Net = root.GetComponent<NetEnvironment>();
			Net.Environments = Array.ConvertAll((NetBuildTarget[])Enum.GetValues(typeof(NetBuildTarget)), t => new NetEnvironmentKind { Name = t.ToString(), RequestUrl = s_ApiUrl });
			return root;
		}

		/// <summary>The classes on the roots of a scene that the host fills or whose scene file holds more than the name rule gives; BattleStdMulti joins BattleStd in a multiplayer game (QmaWsGameControl present, as BattleBase.multiMode tells).</summary>
		static Type[][] Roots(string scene)
		{
			if (scene == "common") return new[] { s_Common }.Concat(s_CommonOwn.Select(t => new[] { t })).ToArray();
			if (!s_Roots.TryGetValue(scene, out var root)) return null;
			if (scene == "BattleStd" && UnityEngine.Object.FindObjectOfType<QmaWsGameControl>() != null) root = root.Append(typeof(BattleStdMulti)).ToArray();
			return new[] { root };
		}

		/// <summary>What the common scene holds inside its objects that the code finds by name: the screen wipe's image, the tips' texts and image, the circle wipe's Animator; the pop-up message root shown; the UI camera that the quizzes find by name.</summary>
		static void Common(GameObject[] roots)
		{
			SceneManager.MoveGameObjectToScene(new GameObject("UICamera", typeof(Camera)), roots[0].scene);
			var info = roots.Select(g => g.GetComponent<ScreenInfo>()).Single(c => c != null);
			new GameObject("Image", typeof(UnityEngine.UI.Image)).transform.SetParent(info.objWipe.transform, false);
			var tips = (GameObject)typeof(ScreenInfo).GetField("wipeTips", Own).GetValue(info);
			foreach (var n in new[] { "Text_title", "Text_detail" }) new GameObject(n, typeof(TMPro.TextMeshProUGUI)).transform.SetParent(tips.transform, false);
			new GameObject("tips_image_00", typeof(UnityEngine.UI.Image)).transform.SetParent(tips.transform, false);
			((GameObject)typeof(ScreenInfo).GetField("wipeCircle", Own).GetValue(info)).AddComponent<Animator>();
			info.objPopupMessageRoot.gameObject.SetActive(true);
		}

		/// <summary>Points the fields of the scene's objects at the assets that its scene file names (s_Assets), in place of their blank placeholders.</summary>
		static void Point(Scene s)
		{
			foreach (var c in s.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<Component>(true)))
				foreach (var kv in s_Assets.Where(kv => kv.Key.type.IsInstanceOfType(c)))
				{
					object holder = c;
					var names = kv.Key.field.Split('.');
					for (int i = 0; i < names.Length - 1; i++) holder = Member(holder.GetType(), names[i]).get(holder);
					var (get, set, type) = Member(holder.GetType(), names[names.Length - 1]);
					var blank = get(holder) as GameObject ?? (get(holder) as Component)?.gameObject;
					if (blank != null && holder is Component h && blank.transform.parent == h.transform && blank.name == names[names.Length - 1]) UnityEngine.Object.DestroyImmediate(blank);
					var asset = EngineLoop.LoadAsset(kv.Value, type == typeof(Animator) ? typeof(RuntimeAnimatorController) : type);
					if (type == typeof(Animator))
					{
						var own = ((Component)holder).GetComponent<Animator>() ?? ((Component)holder).gameObject.AddComponent<Animator>();
						own.runtimeAnimatorController = (RuntimeAnimatorController)asset;
						asset = own;
					}
					set(holder, asset);
				}
		}

		static (Func<object, object> get, Action<object, object> set, Type type) Member(Type t, string name)
		{
			const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			for (; t != null; t = t.BaseType)
			{
				if (t.GetField(name, Any | System.Reflection.BindingFlags.DeclaredOnly) is { } f) return (f.GetValue, f.SetValue, f.FieldType);
				if (t.GetProperty(name, Any | System.Reflection.BindingFlags.DeclaredOnly) is { } p) return (p.GetValue, p.SetValue, p.PropertyType);
			}
			throw new MissingMemberException(name);
		}

		static void TopUI(GameObject root)
		{
			((Component)typeof(SystemTopUI).GetField("m_headerStatus", Own).GetValue(root.GetComponent<SystemTopUI>())).gameObject.SetActive(true);
			var footer = root.GetComponent<FooterMenu>();
			foreach (var b in new[] { "home", "party", "labo", "market", "gacha", "mission" })
				new GameObject("Cursol").transform.SetParent(((Component)typeof(FooterMenu).GetField(b, Own).GetValue(footer)).transform, false);
		}

		static GameObject Fill(Scene s, Type[] types)
		{
			var root = new GameObject(s.name);
			SceneManager.MoveGameObjectToScene(root, s);
			foreach (var t in types) root.AddComponent(t);
			return root;
		}

		static void OnQuit() { s_Quit = true; Write("Application.Quit", null); }

		internal static void Write(string line, string scene)
		{
			if (scene != null) Scenes.Add(scene);
			Log?.Invoke("[" + Time.frameCount + "] " + line);
		}

		internal static void Request(string command, string resultCode)
		{
			Requests.Add((command, resultCode));
			Log?.Invoke("[" + Time.frameCount + "] request " + command + " -> resultCode " + resultCode);
		}
	}

	public class ObservedRequest : QmaRequest
	{
		protected override bool ResponseHandling(RequestParameter _parameter, ref QmaRequestStatus.Code _statusCode, ref string _error, ref string _userError)
		{
			try { return base.ResponseHandling(_parameter, ref _statusCode, ref _error, ref _userError); }
			finally { Host.Request(_parameter.Parameter?[REQ_MSG_COMMAND_NAME] + "", _parameter.Response?["resultCode"] + ""); }
		}
	}
}
