// Stand-in for Unity's prefab import: builds a prefab's objects from its .prefab file, in this subset of Unity's YAML:
//   --- !u!1 &2                      one document per GameObject; 2 is its id in the file, the first document the root
//   GameObject:
//     m_Name: Select
//     m_Father: 1                    its parent's id (the root has none)
//     m_IsActive: 0                  1 when left out
//     m_Component:                   its components by class name (the full name where the short one names two classes)
//     - Thumbnail.ElementSelect:     a component whose fields the code reads, then its fields by member name:
//         m_textNumber: [{fileID: 3}]    {fileID: N} object N (or its component of the field's type), [..] or "- " lines a list,
//         m_sortMenu: Assets/x.prefab    a path under Assets/ another asset (loaded as any asset), else a number or a string
//     - LongTapButton
// A file with no m_Component holds no components; fields the file leaves out get placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class PrefabFile
	{
		static readonly Dictionary<string, List<(int id, Dictionary<string, object> go)>> s_Parsed = new Dictionary<string, List<(int, Dictionary<string, object>)>>();
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		internal static void ClearCache() { lock (s_Parsed) s_Parsed.Clear(); }

		internal static GameObject Read(string file)
		{
			List<(int id, Dictionary<string, object> go)> docs;
			lock (s_Parsed) if (!s_Parsed.TryGetValue(file, out docs)) s_Parsed[file] = docs = Parse(File.ReadAllLines(file));
			var objects = new Dictionary<int, GameObject>();
			foreach (var (id, d) in docs)
			{
				var go = objects[id] = new GameObject((string)Key(d, "m_Name") ?? "", (SceneManagement.SceneData)null) { m_Active = !Equals(Key(d, "m_IsActive"), "0") };
				if (Key(d, "m_Father") is string f) { var p = objects[int.Parse(f)].m_Transform; go.m_Transform.m_Parent = p; p.m_Children.Add(go.m_Transform); }
				else go.m_Asset = true;
			}
			var made = new List<(Component c, Dictionary<string, object> fields)>();
			foreach (var (id, d) in docs)
				foreach (var item in Key(d, "m_Component") as List<object> ?? new List<object>())
				{
					var entry = item as Dictionary<string, object>;
					var name = entry?.Keys.First() ?? (string)item;
					var t = FindType(name) ?? throw new InvalidDataException(file + ": no component class " + name);
					made.Add((Engine.AddComponent(objects[id], t, 0, false), entry?[name] as Dictionary<string, object>));
				}
			foreach (var (c, fields) in made)
				foreach (var kv in fields ?? new Dictionary<string, object>()) Assign(c, kv.Key, kv.Value, objects, file);
			foreach (var (c, _) in made) Placeholders.Fill(c, 0);
			return objects[docs[0].id];
		}

		static object Key(Dictionary<string, object> d, string key) => d.TryGetValue(key, out var v) ? v : null;

		static Type FindType(string name)
		{
			lock (s_Types) return s_Types.TryGetValue(name, out var t) ? t : s_Types[name] = Engine.FindType(name, typeof(Component));
		}

		static void Assign(Component c, string member, object value, Dictionary<int, GameObject> objects, string file)
		{
			const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = c.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(member, Any);
				if (f != null) { f.SetValue(c, Value(value, f.FieldType, objects)); return; }
				var p = t.GetProperty(member, Any);
				if (p != null && p.CanWrite) { p.SetValue(c, Value(value, p.PropertyType, objects)); return; }
			}
			throw new InvalidDataException(file + ": " + c.GetType().Name + " has no member " + member);
		}

		internal static object Value(object v, Type t, Dictionary<int, GameObject> objects)
		{
			var et = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (et != null)
			{
				var items = (v as List<object> ?? new List<object> { v }).Select(x => Value(x, et, objects)).ToList();
				var list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++) if (list is Array a) a.SetValue(items[i], i); else list.Add(items[i]);
				return list;
			}
			if (v is Dictionary<string, object> r && r.TryGetValue("fileID", out var id) && objects != null)
			{
				if (!objects.TryGetValue(int.Parse((string)id), out var go)) return null;
				return t.IsAssignableFrom(typeof(GameObject)) ? go : (object)go.GetComponent(t);
			}
			var s = (string)v;
			if (typeof(Object).IsAssignableFrom(t)) return AssetFiles.Load(AssetFiles.ResolveAsset(s), t, Path.GetFileNameWithoutExtension(s));
			if (t.IsEnum) return Enum.Parse(t, s);
			if (t == typeof(bool)) return s == "1" || s == "true";
			return t == typeof(string) ? s : Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		}

		static List<(int, Dictionary<string, object>)> Parse(string[] all) => Documents(all).Select(d => (d.id, (Dictionary<string, object>)d.doc["GameObject"])).ToList();

		/// <summary>The file's documents, each by its id: a map from the document's kind (GameObject, AnimatorState, ...) to its fields.</summary>
		internal static List<(int id, Dictionary<string, object> doc)> Documents(IEnumerable<string> all)
		{
			var docs = new List<(int, Dictionary<string, object>)>();
			var lines = all.Where(l => l.Trim().Length > 0 && !l.StartsWith("%") && !l.TrimStart().StartsWith("#")).ToList();
			for (int i = 0; i < lines.Count;)
			{
				int id = int.Parse(lines[i].Substring(lines[i].IndexOf('&') + 1).Trim());
				i++;
				int end = lines.FindIndex(i, l => l.StartsWith("---"));
				if (end < 0) end = lines.Count;
				var body = lines.GetRange(i, end - i);
				i = end;
				if (body.Count == 0) continue;
				int at = 0;
				docs.Add((id, (Dictionary<string, object>)Block(body, ref at, Indent(body[0]))));
			}
			return docs;
		}

		static int Indent(string l) => l.Length - l.TrimStart(' ').Length;
		static bool Item(string l, int ind) => Indent(l) == ind && l[ind] == '-';

		static object Block(List<string> ls, ref int i, int ind)
		{
			if (Item(ls[i], ind))
			{
				var list = new List<object>();
				while (i < ls.Count && Item(ls[i], ind))
				{
					var rest = ls[i].Substring(ind + 1).TrimStart();
					if (rest.StartsWith("{") || rest.StartsWith("[") || !rest.EndsWith(":") && !rest.Contains(": ")) { list.Add(Flow(rest)); i++; }
					else { int col = ls[i].Length - rest.Length; ls[i] = new string(' ', col) + rest; list.Add(Block(ls, ref i, col)); }
				}
				return list;
			}
			var map = new Dictionary<string, object>();
			while (i < ls.Count && Indent(ls[i]) == ind && !Item(ls[i], ind))
			{
				var line = ls[i++].Trim();
				int c = line.IndexOf(':');
				string key = line.Substring(0, c), v = line.Substring(c + 1).Trim();
				map[key] = v.Length > 0 ? Flow(v) : i < ls.Count && (Indent(ls[i]) > ind || Item(ls[i], ind)) ? Block(ls, ref i, Indent(ls[i])) : null;
			}
			return map;
		}

		static object Flow(string v)
		{
			if (v.StartsWith("[") || v.StartsWith("{"))
			{
				var parts = new List<string>();
				int depth = 0, from = 1;
				char quote = '\0';
				for (int k = 1; k < v.Length - 1; k++)
				{
					if (quote != '\0') { if (v[k] == quote) quote = '\0'; }
					else if (v[k] == '\'' || v[k] == '"') quote = v[k];
					else if (v[k] == '[' || v[k] == '{') depth++;
					else if (v[k] == ']' || v[k] == '}') depth--;
					else if (v[k] == ',' && depth == 0) { parts.Add(v.Substring(from, k - from).Trim()); from = k + 1; }
				}
				var last = v.Substring(from, v.Length - 1 - from).Trim();
				if (last.Length > 0) parts.Add(last);
				if (v[0] == '[') return parts.Select(Flow).ToList();
				return parts.ToDictionary(p => p.Substring(0, p.IndexOf(':')).Trim(), p => Flow(p.Substring(p.IndexOf(':') + 1).Trim()));
			}
			return v.Length >= 2 && (v[0] == '\'' || v[0] == '"') && v[v.Length - 1] == v[0] ? v.Substring(1, v.Length - 2) : v;
		}
	}
}
