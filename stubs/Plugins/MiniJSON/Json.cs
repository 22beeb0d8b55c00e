// Stand-in for the MiniJSON plugin: Json.Serialize/Deserialize over System.Text.Json (objects as Dictionary<string,object>, arrays as List<object>, numbers long or double).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (var doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var d = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject()) d[p.Name] = Read(p.Value);
					return d;
				case JsonValueKind.Array:
					var l = new List<object>();
					foreach (var v in e.EnumerateArray()) l.Add(Read(v));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (var ms = new MemoryStream())
			{
				using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(w, obj);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object v)
		{
			switch (v)
			{
				case null: w.WriteNullValue(); break;
				case string s: w.WriteStringValue(s); break;
				case bool b: w.WriteBooleanValue(b); break;
				case char c: w.WriteStringValue(c.ToString()); break;
				case IDictionary d:
					w.WriteStartObject();
					foreach (DictionaryEntry en in d)
					{
						w.WritePropertyName(en.Key.ToString());
						Write(w, en.Value);
					}
					w.WriteEndObject();
					break;
				case IList l:
					w.WriteStartArray();
					foreach (var x in l) Write(w, x);
					w.WriteEndArray();
					break;
				// A NaN or infinite float or double falls to the default case and comes out as a
				// quoted string, where MiniJSON writes it unquoted.
				case float f when !float.IsNaN(f) && !float.IsInfinity(f): w.WriteNumberValue(f); break;
				case double db when !double.IsNaN(db) && !double.IsInfinity(db): w.WriteNumberValue(db); break;
				case decimal m: w.WriteNumberValue(m); break;
				case ulong u: w.WriteNumberValue(u); break;
				case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
					w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); break;
				default: w.WriteStringValue(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
			}
		}
	}
}
