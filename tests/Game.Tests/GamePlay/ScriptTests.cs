/*
 * Runs BattleEventScriptEngine scripts with a Recorder in place of the battle commands, so that
 * each command call becomes one text entry and the tests compare those entries in order. The
 * engine has to be given the recorder through Initialize before any script plays. Scripts come
 * either as a queue of names that CoScriptPlay drains or as a file written under the persistent
 * data path and played from the file system.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class ScriptTests : GamePlayTest
	{
		class Recorder : BattleEventCommandsBase
		{
			public readonly List<string> Calls = new List<string>();
			/// <summary>
			/// Returning max fixes every random draw, and the range is still recorded, as in
			/// "random 2-2".
			/// </summary>
			public override float Random(float min, float max) { Calls.Add("random " + min + "-" + max); return max; }
			/// <summary>
			/// Every %s becomes {0}, so each placeholder takes the first argument.
			/// </summary>
			public override void SetBattleLog(string format, params string[] args) => Calls.Add("log " + string.Format(format.Replace("%s", "{0}"), args));
			public override void Walk() => Calls.Add("walk");
			public override void Neutral() => Calls.Add("neutral");
			/// <summary>
			/// The time is concatenated with the current culture, which is why the locale test
			/// builds its expected text the same way.
			/// </summary>
			public override void Wait(float time) => Calls.Add("wait " + time);
			public override void ExitEvent() => Calls.Add("exit");
		}

		[Fact]
		public void ScriptEngine_PlaysTheSample_LoopsByJump_TakesTheElif_TheMatchingCase_AndTheDefaultWhereNoCaseMatches()
		{
			var engine = new GameObject("Script").AddComponent<BattleEventScriptEngine>();
			var rec = new Recorder();
			engine.Initialize(rec);
			var queue = new Queue<string>();
			queue.Enqueue("BattleEventSample.txt");
			bool done = false;
			Run(Play(engine, queue, () => done = true));
			Until(() => done);
			// A random call with min and max both 2 draws 2, which drives the sample through its
			// jump loop and branches to the single walk.
			Assert.Equal(new[] { "log three rooms", "random 2-2", "walk", "neutral", "wait 0.5", "exit" }, rec.Calls);
			// CoScriptPlay dequeues each name it plays, so an empty queue means the sample was
			// taken.
			Assert.Empty(queue);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ScriptEngine_RunsTheInnerElse_SkipsAnUnmatchedSwitch_AndBreaksOutOfAnIfInACase()
		{
			var path = DataFile("switch.txt");
			// With p at 2, the inner If(p == 3) fails and its Else logs; Switch(p) has only
			// Case(1) and logs nothing; Switch(1) enters Case(1), logs "in if", and that Break
			// leaves the switch before "after if".
			System.IO.File.WriteAllText(path, "Set(p, 2);\nIf(p == 2) {\n\tIf(p == 3) {\n\t\tログ(\"inner if\");\n\t} Else {\n\t\tログ(\"inner else\");\n\t}\n}\n"
				+ "Switch(p) {\nCase(1):\n\tログ(\"one\");\n\tBreak;\n}\n"
				+ "Switch(1) {\nCase(2):\n\tログ(\"two\");\n\tBreak;\nCase(1):\n\tIf(p == 2) {\n\t\tログ(\"in if\");\n\t\tBreak;\n\t}\n\tログ(\"after if\");\n\tBreak;\n}\nイベント終了();\n");
			var engine = new GameObject("Script").AddComponent<BattleEventScriptEngine>();
			var rec = new Recorder();
			engine.Initialize(rec);
			Until(Run(engine.Player.Play(path, QScript.ScriptPlayer.ScriptSource.FileSystem)));
			Assert.Equal(new[] { "log inner else", "log in if", "exit" }, rec.Calls);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ScriptEngine_UnderACommaDecimalLocale_WaitsTheSamplesHalfSecond()
		{
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			// Under de-DE, 0.5f prints as "0,5". The expected text is built in the same culture,
			// so this checks that the engine read the sample's value as a half second.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				var engine = new GameObject("Script").AddComponent<BattleEventScriptEngine>();
				var rec = new Recorder();
				engine.Initialize(rec);
				Until(Run(engine.CoScriptPlay(new Queue<string>(new[] { "BattleEventSample.txt" }))));
				Assert.Contains("wait " + 0.5f, rec.Calls);
			}
			finally
			{
				// Restores the culture so that later tests format numbers as before.
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		static System.Collections.IEnumerator Play(BattleEventScriptEngine engine, Queue<string> queue, System.Action done)
		{
			yield return engine.CoScriptPlay(queue);
			done();
		}
	}
}
