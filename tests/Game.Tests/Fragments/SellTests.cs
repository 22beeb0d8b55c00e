using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Fragments
{
	public class ProbeTests : FragmentsTest
	{
		[Theory]
		[InlineData("FragmentsComposition")]
		[InlineData("FragmentsLimitBreak")]
		[InlineData("FragmentsDetials")]
		[InlineData("FragmentsStory")]
		[InlineData("FragmentsSell2")]
		public void Probe(string scene)
		{
			var owned = Draw(1);
			if (scene == "FragmentsDetials") SceneClass<FragmentsDetails>(scene);
			var args = new Hashtable { ["fragmentsData"] = owned[0], ["chara"] = QmaEnums.CharaId.Leon };
			UnityEngine.Application.logMessageReceived += (c, st, t) => { if (t == LogType.Exception) System.Console.WriteLine("PROBE " + scene + ": " + c + "\n" + string.Join("\n", st.Split('\n').Take(4))); };
			var host = new GameObject("Opener").AddComponent<Opener2>();
			host.StartCoroutine(SceneFlowBase.co_scene(scene, SceneFlowBase.CoSceneOption.LoadEnd, null, null, args));
			EngineLoop.Run(120);
		}
		class Opener2 : MonoBehaviour { }
	}
}
