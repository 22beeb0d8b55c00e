/*
 * Base for tests that run engine code with no scenes set up. Strings loads a string table built
 * from label and text pairs.
 */
using UnityEngine;

namespace Game.Tests.Core
{
	/// <summary>The engine stand-in with no scenes set up.</summary>
	public abstract class EngineTest : JobTest
	{
		protected EngineTest() : base(scenes: false) { }

		protected static void Strings(params string[] pairs)
		{
			var sb = new System.Text.StringBuilder("{\"detailList\":[");
			// Pairs alternate label then text, and each is written into the JSON unescaped.
			for (int i = 0; i < pairs.Length; i += 2) sb.Append(i > 0 ? "," : "").Append("{\"label\":\"" + pairs[i] + "\",\"str\":\"" + pairs[i + 1] + "\"}");
			var table = ScriptableObject.CreateInstance<QmaTable.StringAccessor>();
			JsonUtility.FromJsonOverwrite(sb.Append("]}").ToString(), table);
			QmaTable.StringAccessor.Load(table);
		}
	}
}
