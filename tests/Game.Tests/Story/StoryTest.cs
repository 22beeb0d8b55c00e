using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Story
{
	public class Runner : MonoBehaviour { }

	/// <summary>Host and server set up as the start sets them, signed in with the boot bundles and tables loaded.</summary>
	public abstract class StoryTest : IDisposable
	{
		protected readonly GameServer.StandInServer Server;
		protected GameServer.PlayerState Player;
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>The ADV words the Story scene's argument converter holds (scene data).</summary>
		static readonly (string field, Type type, string[] pairs)[] Words =
		{
			("m_enumDataBaloonType", typeof(QScript.Function.ADV.BaloonType), new[] { "通常", "NormalLeft", "中央", "NormalCenter", "思考", "ThinkLeft", "叫び", "ShoutLeft" }),
			("m_enumDataCharaPos", typeof(QScript.Function.ADV.CharaPos), new[] { "左", "Left", "右", "Right", "中央", "Center" }),
			("m_enumDataFacePatternKind", typeof(QScript.Function.ADV.FacePattern), new[] { "通常", "Normal", "笑顔", "Happy", "怒", "Angry" }),
			("m_enumDataCharaAnime", typeof(QScript.Function.ADV.CharaAnime), new[] { "なし", "None", "スライドイン", "SlideIn", "ホップ", "Hop" }),
			("m_enumDataTextSize", typeof(QScript.Function.ADV.TextSize), new[] { "小", "Small", "中", "Normal", "大", "Large" }),
			("m_enumDataModeKind", typeof(QScript.Function.ADV.DispMode), new[] { "立絵", "Stand", "イラスト", "Illust" }),
			("m_enumDataStageEffectKind", typeof(QScript.Function.ADV.Effect), new[] { "ブラック", "BlackIn", "ブラック解除", "BlackOut", "小", "Shake" }),
			("m_enumDataCharaEffectKind", typeof(QScript.Function.ADV.CharaEffect), new[] { "喜び", "Plesure", "汗", "Sweat" }),
			("m_enumDataCharaEffectTarget", typeof(QScript.Function.ADV.CharaEffectTarget), new[] { "頭上", "HeadOver", "頭", "Head" }),
			("m_enumDataDialogKind", typeof(QScript.Function.ADV.DialogKind), new[] { "画像", "ImageAndOk" }),
			("m_enumDataPopupPos", typeof(QScript.Function.ADV.PopupPos), new[] { "中央", "Center", "左上", "UpLeft" }),
			("m_enumDataMessageWindowPos", typeof(QScript.Function.ADV.MessageWindowPos), new[] { "上", "Up", "中央", "Center", "下", "Bottom" }),
		};

		protected StoryTest()
		{
			var assets = Path.GetFullPath(Path.Combine(Here(), "..", "..", "..", "002_QmaTable", "Assets"));
			foreach (var v in new[] { "GAMESERVER_ASSETS", "UNITY_ASSETS_DIR" }) Environment.SetEnvironmentVariable(v, Environment.GetEnvironmentVariable(v) ?? assets);
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Directory.CreateTempSubdirectory("story-").FullName);
			foreach (var t in new[] { typeof(QmaSettingFile), typeof(QmaAccountFile) }) Set(t, "s_Instance", null);
			Set(typeof(Dialog.Button), "m_bInitialized", false);
			ResponseCacheBase<TutorialCache>.Clean();
			ResponseCacheBase<UserDataCache>.Clean();
			AbSetup.ClearAbListVersion();
			Server = GameServer.StandInServer.Start();
			UnityPlayer.Host.Log -= Console.WriteLine;
			UnityPlayer.Host.SetUpScenes(Server.ApiUrl);
			SceneManager.sceneLoaded += OnSceneLoaded;
			var common = SceneManager.GetSceneByName("common").GetRootGameObjects()[0];
			common.AddComponent<SoundPlayer>();
			var prefab = Get<Dialog>(common.GetComponent<DialogManager>(), "m_prefabDialog");
			var button = Get<GameObject>(prefab, "m_srcButton");
			button.AddComponent<Image>();
			button.AddComponent<Button>();
			new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform, false);
			Get<Transform>(prefab, "m_buttonParent").SetParent(Get<GameObject>(prefab, "m_buttonRoot").transform, false);
			Get<Transform>(prefab, "m_buttonParent").gameObject.SetActive(true);
		}

		static string Here([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

		public virtual void Dispose()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			USnd.UsndManager.StopAll(0f);
			EngineLoop.Reset();
			Server.Dispose();
		}

		/// <summary>What the Story scene file holds besides its root component: the argument converter's word tables.</summary>
		static void OnSceneLoaded(Scene s, LoadSceneMode m)
		{
			if (s.name != "Story") return;
			var story = s.GetRootGameObjects().Select(o => o.GetComponent<global::Story>()).First(x => x != null);
			var box = Get<StoryMessageBox>(story, "m_messageBox");
			var text = Get<Text>(box, "m_message");
			Set(box, "m_textEffect", Serialized(text.gameObject.AddComponent<TextEffect>()));
			var name = new GameObject("nameText");
			name.transform.SetParent(box.transform, false);
			name.AddComponent<TMPro.TextMeshProUGUI>();
			text.gameObject.SetActive(true);
			box.gameObject.SetActive(true);
			var log = Get<StoryBackLog>(story, "m_backLog");
			log.m_backLogNodeSrc.AddComponent<StoryBackLogNode>();
			log.gameObject.SetActive(true);
			var conv = Get<StoryStringArgConverter>(story, "m_stringArgConverter");
			foreach (var (field, type, pairs) in Words)
			{
				var asset = ScriptableObject.CreateInstance<StringToEnumAsset>();
				var list = string.Join(",", Enumerable.Range(0, pairs.Length / 2).Select(i => "{\"name\":\"" + pairs[2 * i] + "\",\"enumValueName\":\"" + pairs[2 * i + 1] + "\"}"));
				JsonUtility.FromJsonOverwrite("{\"enumTypeName\":\"" + type.FullName + ", Assembly-CSharp\",\"dataList\":[" + list + "]}", asset);
				asset.OnAfterDeserialize();
				Set(conv, field, asset);
			}
		}

		/// <summary>Unity's serializer leaves no [Serializable] class field of a component null.</summary>
		protected static T Serialized<T>(T c) where T : Component
		{
			foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.FieldType.IsClass && f.FieldType.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) == null && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
					f.SetValue(c, Activator.CreateInstance(f.FieldType));
			return c;
		}

		protected void SignIn(QmaEnums.TutorialStep step = QmaEnums.TutorialStep.End)
		{
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Tester", f, null, null));
			Send(f => GameRequest.Tutorial.SetStep(step, f));
			Send(f => GameRequest.User.GetUserData(f, null, null));
			Player = Server.State.Players.Values.Single();
			var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
			Until(() => setup.end, 60);
			BootScene.LoadTable();
		}

		/// <summary>Runs a coroutine the way a caller's MonoBehaviour does; returns a flag set when it ends.</summary>
		protected static Func<bool> Run(IEnumerator co)
		{
			bool done = false;
			new GameObject("Caller").AddComponent<Runner>().StartCoroutine(Wrap(co, () => done = true));
			return () => done;
		}

		static IEnumerator Wrap(IEnumerator co, Action end)
		{
			yield return co;
			end();
		}

		protected static RequestParameter Send(Action<RequestDelegate> request)
		{
			RequestParameter answer = null;
			request(p => answer = p);
			Until(() => answer != null);
			return answer;
		}

		protected static void Until(Func<bool> cond, double seconds = 20)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!cond())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				EngineLoop.Frame();
			}
		}

		protected static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }

		protected IEnumerable<string> Sent => UnityPlayer.Host.Requests.Select(r => r.command);
		protected static Dialog TopDialog() => UnityEngine.Object.FindObjectsOfType<Dialog>().LastOrDefault();
		protected static void Click(Button b) => b.onClick.Invoke();

		protected static T Get<T>(object o, string field) => (T)Field(o as Type ?? o.GetType(), field).GetValue(o is Type ? null : o);
		protected static void Set(object o, string field, object value) => Field(o as Type ?? o.GetType(), field).SetValue(o is Type ? null : o, value);
		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType) { var f = t.GetField(name, Any | BindingFlags.DeclaredOnly); if (f != null) return f; }
			throw new MissingFieldException(name);
		}
	}
}
