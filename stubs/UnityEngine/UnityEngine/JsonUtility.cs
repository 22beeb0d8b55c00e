// Stand-in for Unity's JsonUtility: JSON over public and [SerializeField] fields, lists, arrays, nested [Serializable].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Writes objects to JSON and reads them back by reflection, using the fields that Fields
	/// yields: those Placeholders.IsSerialized accepts and whose type Supported allows, gathered
	/// from the base-most class down and stopping at the engine base classes. ToJson calls
	/// OnBeforeSerialize and then writes each field through WriteValue. WriteValue recurses into
	/// lists, arrays and nested objects, writes engine object references as an instanceID, and
	/// writes {} for a nested object deeper than 10. FromJson and FromJsonOverwrite first parse the
	/// whole text into a tree of dictionaries, lists, strings, booleans, nulls and Num wrappers
	/// that keep numbers as text. ReadInto then walks the target's fields and sets only those whose
	/// key, or a FormerlySerializedAs old name, is present and whose value Convert accepts. A value
	/// that Convert rejects leaves the field as it was, engine object fields are never set, and
	/// OnAfterDeserialize runs after each object's fields are read.
	/// </summary>
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public static class JsonUtility
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var sb = new StringBuilder();
			WriteObject(sb, obj, prettyPrint, 0);
			return sb.ToString();
		}
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			var o = New(type);
			ReadInto(o, Parse(json), 0);
			return o;
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			if (objectToOverwrite.GetType().IsValueType) throw new ArgumentException("Cannot overwrite a value type");
			ReadInto(objectToOverwrite, Parse(json), 0);
		}

		static object New(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			try { return Activator.CreateInstance(t, true); } catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
		}

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			var chain = new List<Type>();
			for (; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) chain.Insert(0, t);
			foreach (var ct in chain)
				foreach (var f in ct.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Placeholders.IsSerialized(f) && Supported(f.FieldType)) yield return f;
		}

		static bool Supported(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
			if (t.IsArray) return t.GetArrayRank() == 1 && Supported(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
			if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t)) return false;
			return t.IsSerializable || t.Assembly == typeof(Object).Assembly && t.IsValueType;
		}

		static void Indent(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', depth * 4); }

		static void WriteObject(StringBuilder sb, object o, bool pretty, int depth)
		{
			if (o is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
			sb.Append('{');
			bool first = true;
			foreach (var f in Fields(o.GetType()))
			{
				if (!first) sb.Append(',');
				first = false;
				Indent(sb, pretty, depth + 1);
				WriteString(sb, f.Name);
				sb.Append(pretty ? ": " : ":");
				WriteValue(sb, f.GetValue(o), f.FieldType, pretty, depth + 1);
			}
			if (!first) Indent(sb, pretty, depth);
			sb.Append('}');
		}

		static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
		{
			if (typeof(Object).IsAssignableFrom(t)) { sb.Append("{\"instanceID\":").Append(v is Object uo && uo ? uo.GetInstanceID() : 0).Append('}'); return; }
			if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
			if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
			if (t == typeof(float)) { sb.Append(((float)v).ToString("R", Inv)); return; }
			if (t == typeof(double)) { sb.Append(((double)v).ToString("R", Inv)); return; }
			if (t == typeof(char)) { sb.Append((int)(char)v); return; }
			if (t.IsEnum) { sb.Append(System.Convert.ToInt64(v).ToString(Inv)); return; }
			if (t.IsPrimitive) { sb.Append(System.Convert.ToString(v, Inv)); return; }
			if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				sb.Append('[');
				bool first = true;
				if (v != null)
					foreach (var e in (IEnumerable)v)
					{
						if (!first) sb.Append(',');
						first = false;
						Indent(sb, pretty, depth + 1);
						WriteValue(sb, e, et, pretty, depth + 1);
					}
				if (!first) Indent(sb, pretty, depth);
				sb.Append(']');
				return;
			}
			if (depth > 10) { sb.Append("{}"); return; }
			WriteObject(sb, v ?? New(t), pretty, depth);
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default: if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c); break;
				}
			sb.Append('"');
		}

		sealed class Num { public string s; }

		static void ReadInto(object o, object json, int depth)
		{
			if (json is Dictionary<string, object> d)
				foreach (var f in Fields(o.GetType()))
				{
					if (!d.TryGetValue(f.Name, out var jv))
					{
						var alias = f.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().FirstOrDefault(a => d.ContainsKey(a.oldName));
						if (alias == null) continue;
						jv = d[alias.oldName];
					}
					if (Convert(jv, f.FieldType, f.GetValue(o), depth, out var v)) f.SetValue(o, v);
				}
			if (o is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
		}

		static bool Convert(object j, Type t, object current, int depth, out object r)
		{
			r = null;
			try
			{
				if (typeof(Object).IsAssignableFrom(t)) { r = current; return false; }
				if (t == typeof(string)) { r = j is string s ? s : j is Num n ? n.s : j is bool b ? (b ? "true" : "false") : null; return j == null || r != null; }
				if (t == typeof(bool)) { if (j is bool b) { r = b; return true; } if (j is Num n) { r = n.s != "0"; return true; } return false; }
				if (t.IsEnum)
				{
					if (j is Num n) { r = Enum.ToObject(t, long.Parse(n.s, Inv)); return true; }
					if (j is string s) { r = Enum.Parse(t, s); return true; }
					return false;
				}
				if (t.IsPrimitive)
				{
					string s = j is Num n ? n.s : j as string;
					if (s == null) return false;
					if (t == typeof(float)) r = float.Parse(s, NumberStyles.Float, Inv);
					else if (t == typeof(double)) r = double.Parse(s, NumberStyles.Float, Inv);
					else if (t == typeof(char)) r = (char)int.Parse(s, Inv);
					else if (s.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0) r = System.Convert.ChangeType(double.Parse(s, NumberStyles.Float, Inv), t, Inv);
					else r = System.Convert.ChangeType(decimal.Parse(s, NumberStyles.Float, Inv), t, Inv);
					return true;
				}
				if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				{
					if (!(j is List<object> l)) return false;
					var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
					var items = new List<object>();
					foreach (var e in l) items.Add(Convert(e, et, null, depth + 1, out var ev) ? ev : et.IsValueType ? Activator.CreateInstance(et) : null);
					if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); r = a; }
					else { var nl = (IList)Activator.CreateInstance(t); foreach (var x in items) nl.Add(x); r = nl; }
					return true;
				}
				if (!(j is Dictionary<string, object>) || depth > 10) return false;
				var o = t.IsValueType ? (current ?? Activator.CreateInstance(t)) : current ?? New(t);
				ReadInto(o, j, depth + 1);
				r = o;
				return true;
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException) { return false; }
		}

		static object Parse(string s)
		{
			int i = 0;
			var v = ParseValue(s, ref i);
			Skip(s, ref i);
			if (i < s.Length) throw new ArgumentException("JSON parse error: trailing characters at " + i);
			return v;
		}
		static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
		static object ParseValue(string s, ref int i)
		{
			Skip(s, ref i);
			if (i >= s.Length) throw new ArgumentException("JSON parse error: unexpected end");
			char c = s[i];
			if (c == '{')
			{
				var d = new Dictionary<string, object>();
				i++; Skip(s, ref i);
				if (s[i] == '}') { i++; return d; }
				while (true)
				{
					Skip(s, ref i);
					var k = ParseString(s, ref i);
					Skip(s, ref i);
					if (s[i++] != ':') throw new ArgumentException("JSON parse error: ':' expected at " + (i - 1));
					d[k] = ParseValue(s, ref i);
					Skip(s, ref i);
					if (s[i] == ',') { i++; continue; }
					if (s[i] == '}') { i++; return d; }
					throw new ArgumentException("JSON parse error at " + i);
				}
			}
			if (c == '[')
			{
				var l = new List<object>();
				i++; Skip(s, ref i);
				if (s[i] == ']') { i++; return l; }
				while (true)
				{
					l.Add(ParseValue(s, ref i));
					Skip(s, ref i);
					if (s[i] == ',') { i++; continue; }
					if (s[i] == ']') { i++; return l; }
					throw new ArgumentException("JSON parse error at " + i);
				}
			}
			if (c == '"') return ParseString(s, ref i);
			if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
			if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
			if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
			int st = i;
			while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
			if (st == i) throw new ArgumentException("JSON parse error: unexpected '" + c + "' at " + i);
			return new Num { s = s.Substring(st, i - st) };
		}
		static string ParseString(string s, ref int i)
		{
			if (s[i] != '"') throw new ArgumentException("JSON parse error: string expected at " + i);
			var sb = new StringBuilder();
			for (i++; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '"') { i++; return sb.ToString(); }
				if (c != '\\') { sb.Append(c); continue; }
				c = s[++i];
				switch (c)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u': sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 4; break;
					default: sb.Append(c); break;
				}
			}
			throw new ArgumentException("JSON parse error: unterminated string");
		}
	}
}
