// Stand-in for Unity's animator controller import: reads a .controller file in this subset of Unity's YAML (one base layer; clips are blank, a length only):
//   --- !u!91 &1                     the controller: its parameters, default state and any-state transitions
//   AnimatorController:
//     m_Name: MatchingLobby
//     m_AnimatorParameters:          name and type (Trigger, Bool, Int, Float), m_Default its start value (false/0 when left out)
//     - {m_Name: on, m_Type: Trigger}
//     - {m_Name: levelup, m_Type: Int, m_Default: 0}
//     m_DefaultState: idle           the state the layer starts in (the first state when left out)
//     m_AnyStateTransitions:         taken from whatever state plays, as a state's own
//     - {m_Conditions: [cut_1], m_DstState: cut_1}
//   --- !u!1102 &2                   one document per state
//   AnimatorState:
//     m_Name: finish
//     m_Length: 1.5                  its clip's length in seconds (1 when left out); m_Loop: 1 a looping clip; m_Clip: the clip's name (the state's when left out); m_Speed
//     m_Transitions:                 in order; a condition is a trigger or bool name, !bool, or a parameter compared (==, !=, >, <) with a number;
//     - {m_Conditions: [go], m_DstState: go}         a trigger is used up by the transition that it makes
//     - {m_ExitTime: 1, m_DstState: idle}            with m_ExitTime, taken once the normalized time reaches it (and the conditions hold)
//     m_Events:                      the clip's animation events: time in seconds, functionName, data (the string), floatParameter, intParameter
//     - {time: 0.5, functionName: OnAnimStart}
//     - {time: 0.2, functionName: TriggerEvent, data: 'eff:hit01'}
//     m_StateMachineBehaviours:      the state's behaviours by class name, then their fields
//     - AnimationEventMuteOption: {muteList: [eff]}
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	sealed class ControllerFile
	{
		internal sealed class Param { public string name, type; public object value; }
		internal sealed class Condition { public string param, op; public float value; }
		internal sealed class Transition { public List<Condition> conditions = new List<Condition>(); public string to; public float exitTime = -1; }
		internal sealed class Event { public float time, floatParameter; public int intParameter; public string function, data; }
		internal sealed class State
		{
			public string name, clip;
			public float length = 1f, speed = 1f;
			public bool loop;
			public List<Transition> transitions = new List<Transition>();
			public List<Event> events = new List<Event>();
			public List<(Type type, Dictionary<string, object> fields)> behaviours = new List<(Type, Dictionary<string, object>)>();
		}

		internal string name;
		internal readonly List<Param> parameters = new List<Param>();
		internal readonly List<State> states = new List<State>();
		internal readonly List<Transition> any = new List<Transition>();
		internal string defaultState;

		static readonly Dictionary<string, (DateTime, ControllerFile)> s_Read = new Dictionary<string, (DateTime, ControllerFile)>();

		internal State Find(string state) => states.FirstOrDefault(s => s.name == state);

		internal static RuntimeAnimatorController Read(string file, string name)
		{
			ControllerFile data;
			var stamp = File.GetLastWriteTimeUtc(file);
			lock (s_Read)
				if (!s_Read.TryGetValue(file, out var got) || got.Item1 != stamp) s_Read[file] = (stamp, data = Parse(file));
				else data = got.Item2;
			var c = new RuntimeAnimatorController { m_File = data, name = data.name ?? name };
			c.animationClips = data.states.Select(s => new AnimationClip { name = s.clip, length = s.length }).ToArray();
			return c;
		}

		static ControllerFile Parse(string file)
		{
			var c = new ControllerFile();
			foreach (var (_, doc) in PrefabFile.Documents(File.ReadAllLines(file)))
			{
				if (doc.TryGetValue("AnimatorController", out var ac)) ReadController(c, (Dictionary<string, object>)ac ?? new Dictionary<string, object>());
				else if (doc.TryGetValue("AnimatorState", out var st)) c.states.Add(ReadState((Dictionary<string, object>)st, file));
				else throw new InvalidDataException(file + ": a document is neither AnimatorController nor AnimatorState");
			}
			foreach (var t in c.any.Concat(c.states.SelectMany(s => s.transitions)))
				if (c.Find(t.to) == null) throw new InvalidDataException(file + ": no state " + t.to);
			c.defaultState = c.defaultState ?? c.states.FirstOrDefault()?.name;
			return c;
		}

		static void ReadController(ControllerFile c, Dictionary<string, object> d)
		{
			c.name = Str(d, "m_Name");
			c.defaultState = Str(d, "m_DefaultState");
			foreach (Dictionary<string, object> p in List(d, "m_AnimatorParameters"))
			{
				var type = Str(p, "m_Type") ?? "Trigger";
				var v = Str(p, "m_Default");
				c.parameters.Add(new Param
				{
					name = Str(p, "m_Name"), type = type,
					value = type == "Int" ? (object)int.Parse(v ?? "0", CultureInfo.InvariantCulture) : type == "Float" ? (object)float.Parse(v ?? "0", CultureInfo.InvariantCulture) : v == "1" || v == "true",
				});
			}
			c.any.AddRange(List(d, "m_AnyStateTransitions").Select(t => ReadTransition((Dictionary<string, object>)t)));
		}

		static State ReadState(Dictionary<string, object> d, string file)
		{
			var s = new State { name = Str(d, "m_Name") };
			s.clip = Str(d, "m_Clip") ?? s.name;
			if (Str(d, "m_Length") is string len) s.length = Num(len);
			if (Str(d, "m_Speed") is string sp) s.speed = Num(sp);
			s.loop = Str(d, "m_Loop") == "1";
			s.transitions.AddRange(List(d, "m_Transitions").Select(t => ReadTransition((Dictionary<string, object>)t)));
			foreach (Dictionary<string, object> e in List(d, "m_Events"))
				s.events.Add(new Event
				{
					time = Num(Str(e, "time") ?? "0"), function = Str(e, "functionName"), data = Str(e, "data") ?? "",
					floatParameter = Num(Str(e, "floatParameter") ?? "0"), intParameter = (int)Num(Str(e, "intParameter") ?? "0"),
				});
			foreach (var b in List(d, "m_StateMachineBehaviours"))
			{
				var entry = b as Dictionary<string, object>;
				var cls = entry?.Keys.First() ?? (string)b;
				var t = Engine.FindType(cls, typeof(StateMachineBehaviour)) ?? throw new InvalidDataException(file + ": no state machine behaviour " + cls);
				s.behaviours.Add((t, entry?[cls] as Dictionary<string, object> ?? new Dictionary<string, object>()));
			}
			return s;
		}

		static Transition ReadTransition(Dictionary<string, object> d)
		{
			var t = new Transition { to = Str(d, "m_DstState") };
			if (Str(d, "m_ExitTime") is string e) t.exitTime = Num(e);
			foreach (string c in List(d, "m_Conditions"))
			{
				var parts = c.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 3) t.conditions.Add(new Condition { param = parts[0], op = parts[1], value = Num(parts[2]) });
				else if (c.StartsWith("!")) t.conditions.Add(new Condition { param = c.Substring(1).Trim(), op = "!" });
				else t.conditions.Add(new Condition { param = c.Trim(), op = "" });
			}
			return t;
		}

		/// <summary>A new instance of each behaviour of the state, its fields as the file gives them.</summary>
		internal static StateMachineBehaviour[] Behaviours(State s) => s.behaviours.Select(b => (StateMachineBehaviour)Engine.NewScriptableObject(b.type, so =>
		{
			foreach (var kv in b.fields)
			{
				var f = Field(b.type, kv.Key) ?? throw new InvalidDataException(b.type.Name + " has no field " + kv.Key);
				f.SetValue(so, PrefabFile.Value(kv.Value, f.FieldType, null));
			}
		})).ToArray();

		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
				if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
			return null;
		}

		static string Str(Dictionary<string, object> d, string key) => d.TryGetValue(key, out var v) ? v as string : null;
		static List<object> List(Dictionary<string, object> d, string key) => d.TryGetValue(key, out var v) && v is List<object> l ? l : new List<object>();
		static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
	}
}
