using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class MyPageHubTests : MyPageTest
	{
		readonly List<string> m_Errors = new List<string>();

		public MyPageHubTests()
		{
			Application.logMessageReceived += OnLog;
		}

		void OnLog(string c, string st, LogType t) { if (t == LogType.Exception || t == LogType.Error) m_Errors.Add(c + "\n" + st); }

		public override void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			base.Dispose();
		}

		[Fact]
		public void Probe()
		{
			SignIn();
			var page = Open<global::MyPage>("MyPage");
			try { Until(() => Count("user.GetMyRoomUpdateInfo") > 0, 5); EngineLoop.Run(200); }
			finally { System.IO.File.WriteAllLines("/tmp/mypage-probe.txt", m_Errors.Concat(Sent).Concat(UnityPlayer.Host.Scenes)); }
		}
	}
}
