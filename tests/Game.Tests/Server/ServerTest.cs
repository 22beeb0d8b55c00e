using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GameServer;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests.Server
{
	public abstract class ServerTest : IDisposable
	{
		protected readonly StandInServer Server;
		protected readonly string DataRoot = Directory.CreateTempSubdirectory("server-").FullName;

		protected ServerTest(string assetsRoot = null)
		{
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", DataRoot);
			foreach (var t in new[] { typeof(QmaSettingFile), typeof(QmaAccountFile) })
				t.GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			ResponseCacheBase<ServerURLCache>.Clean();
			ResponseCacheBase<UserDataCache>.Clean();
			ResponseCacheBase<TutorialCache>.Clean();
			AbSetup.ClearAbListVersion();
			Server = StandInServer.Start(assetsRoot: assetsRoot);
			Host.SetUpScenes(Server.ApiUrl);
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			Server.Dispose();
		}

		protected static bool Until(Func<bool> done, double seconds = 20)
		{
			var sw = Stopwatch.StartNew();
			while (!done() && sw.Elapsed.TotalSeconds < seconds) EngineLoop.Frame();
			return done();
		}

		protected static RequestParameter Send(Action<RequestDelegate> request)
		{
			RequestParameter answer = null;
			request(p => answer = p);
			Assert.True(Until(() => answer != null), "no answer");
			return answer;
		}

		protected void Run(System.Collections.IEnumerator co)
		{
			bool done = false;
			QmaRequest.Instance.StartCoroutine(Wrap(co, () => done = true));
			Assert.True(Until(() => done), "coroutine did not end");
		}

		static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator co, Action end)
		{
			yield return co;
			end();
		}

		protected void SignIn(string name = null)
		{
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			if (name != null) Send(f => GameRequest.User.Regist(name, f, null, null));
		}
	}
}
