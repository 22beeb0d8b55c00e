/*
 * Base for title-flow tests that, when an environment variable names a file, appends host, server
 * and Unity log lines to it. It fills every still-null TMP_Text field in each loaded scene with a
 * new text object, so scene code can write to it. It also gives helpers that poll with Until for a
 * download scene's Next button or a matching dialog, then press it. Loaded runs once per scene,
 * before any helper reads the scene.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityPlayer;
using Xunit;

namespace Game.Tests.Title
{
	public abstract class TitleTest : JobTest
	{
		protected TitleTest(string assetsRoot = null) : base(assetsRoot)
		{
			// When TITLE_TEST_LOG is unset, no handler is added and m_Log stays null, which
			// Dispose relies on.
			if (Environment.GetEnvironmentVariable("TITLE_TEST_LOG") is string log)
			{
				// Each line gets its own newline and is appended, so the file keeps growing across
				// runs that share it.
				m_Log = l => File.AppendAllText(log, l + "\n");
				Host.Log += m_Log;
				Server.Log += m_Log;
				Application.logMessageReceived += OnLog;
			}
		}

		Action<string> m_Log;
		/// <summary>
		/// Unity passes message, stack trace and log type, so an error becomes "Error: message", a
		/// newline, then the trace.
		/// </summary>
		void OnLog(string m, string t, LogType ty) => m_Log(ty + ": " + m + "\n" + t);

		public override void Dispose()
		{
			// The null check matters because the handlers were added only when the log variable
			// was set.
			if (m_Log != null) { Host.Log -= m_Log; Application.logMessageReceived -= OnLog; }
			base.Dispose();
		}

		/// <summary>What a scene file holds besides the placeholders: texts behind TMP_Text fields, buttons on the button objects.</summary>
		protected override void Loaded(Scene s)
		{
			// Texts runs before the button is added, so the Next object's missing text fields are
			// already filled.
			Texts(s);
			// The button goes on the object held in m_ObjNext of the first root's SceneFlowBase,
			// the same field PressNext later polls.
			if (s.name == "AssetDownloadFirst" || s.name == "AssetDownloadNext") Get<GameObject>(s.GetRootGameObjects()[0].GetComponent<SceneFlowBase>(), "m_ObjNext").AddComponent<Button>();
		}

		internal static void Texts(Scene s)
		{
			// ToList takes a snapshot, so text objects added inside the loop are not visited.
			// Inactive children are included. Each class is walked up to, but not including,
			// MonoBehaviour, so that base classes' private fields are reached too.
			foreach (var c in s.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>(true)).ToList())
				for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var f in t.GetFields(Any | System.Reflection.BindingFlags.DeclaredOnly))
						if (f.FieldType == typeof(TMP_Text) && f.GetValue(c) == null)
						{
							// The child is named after the field and parented without keeping
							// world position.
							var go = new GameObject(f.Name);
							go.transform.SetParent(c.transform, false);
							f.SetValue(c, go.AddComponent<TextMeshProUGUI>());
						}
		}

		/// <summary>Waits for a download scene's Next button to show, then presses it.</summary>
		protected static void PressNext<T>() where T : SceneFlowBase
		{
			T scene = null;
			// The lambda reassigns scene on every poll, so after the assert it holds the instance
			// whose Next object is active.
			Assert.True(Until(() => (scene = UnityEngine.Object.FindObjectOfType<T>()) != null && Get<GameObject>(scene, "m_ObjNext").activeSelf, 60), typeof(T).Name + " shows no Next");
			// OnNext is called by name through SendMessage rather than through a button click.
			scene.SendMessage("OnNext");
		}

		protected static string Message(Dialog d) => Get<TextMeshProUGUI>(d, "m_message").text;

		/// <summary>Waits for a dialog whose message or title is the given string label and presses its button with the given label.</summary>
		protected static void Answer(string message, string button)
		{
			Dialog d = null;
			// Both arguments are string-table keys. A dialog matches when either its message or
			// its title equals the looked-up text.
			var text = QmaTable.StringAccessor.GetInstance().Get(message);
			Assert.True(Until(() => (d = TopDialog()) != null && (Message(d) == text || Get<TextMeshProUGUI>(d, "m_title").text == text)), "no dialog " + message + "; top: " + (d ? Message(d) : "none"));
			var label = QmaTable.StringAccessor.GetInstance().Get(button);
			// First throws if no button carries the label. onClick.Invoke runs the handlers even
			// when the button is not interactable.
			d.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TextMeshProUGUI>()?.text == label).onClick.Invoke();
			// d becomes null under Unity's overloaded comparison once the dialog object is
			// destroyed.
			Assert.True(Until(() => d == null));
		}
	}
}
