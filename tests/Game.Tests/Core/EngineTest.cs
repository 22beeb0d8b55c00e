using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Game.Tests.Core
{
	public abstract class EngineTest : IDisposable
	{
		static readonly Dictionary<Type, string> s_Roots = new Dictionary<Type, string>();
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		protected EngineTest()
		{
			lock (s_Roots)
				if (!s_Roots.TryGetValue(GetType(), out var root))
					s_Roots[GetType()] = root = Directory.CreateTempSubdirectory("core-" + GetType().Name + "-").FullName;
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", s_Roots[GetType()]);
			EngineLoop.Reset();
			Set(typeof(QmaSettingFile), "s_Instance", null);
			Set(typeof(QmaAccountFile), "s_Instance", null);
		}

		public void Dispose() { QmaTable.StringAccessor.Unload(); EngineLoop.Reset(); }

		protected static T Get<T>(object o, string field) => (T)Field(o as Type ?? o.GetType(), field).GetValue(o is Type ? null : o);
		protected static void Set(object o, string field, object value) => Field(o as Type ?? o.GetType(), field).SetValue(o is Type ? null : o, value);
		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType) { var f = t.GetField(name, Any | BindingFlags.DeclaredOnly); if (f != null) return f; }
			throw new MissingFieldException(name);
		}

		protected static void Strings(params string[] pairs)
		{
			var sb = new System.Text.StringBuilder("{\"detailList\":[");
			for (int i = 0; i < pairs.Length; i += 2) sb.Append(i > 0 ? "," : "").Append("{\"label\":\"" + pairs[i] + "\",\"str\":\"" + pairs[i + 1] + "\"}");
			var table = ScriptableObject.CreateInstance<QmaTable.StringAccessor>();
			JsonUtility.FromJsonOverwrite(sb.Append("]}").ToString(), table);
			QmaTable.StringAccessor.Load(table);
		}

		protected static string DataFile(string name) => Path.Combine(Application.persistentDataPath, name);
	}
}
