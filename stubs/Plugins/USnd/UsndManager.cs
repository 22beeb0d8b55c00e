// Stand-in for the USnd sound library's manager: labels, clips, categories, instances and volumes kept as state, nothing heard; a table is UTF-8 lines "master,name,vol" / "category,name,master,vol" / "label,name,clip,category,vol,loop(0|1)" (tab or comma).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace USnd
{
	public static class UsndManager
	{
		class Label { public string name, clip, category; public float volume = 1f; public bool loop; public int loadId; public AudioClip audio; }
		class Category { public string master; public float volume = 1f; public float? duck; public bool paused; }
		class Instance
		{
			public Label label; public double played, since = double.NaN, stopAt = double.NaN; public bool stopped;
			public double Pos(double now) { return played + (double.IsNaN(since) ? 0 : now - since); }
		}

		static readonly Dictionary<string, Label> labels = new Dictionary<string, Label>();
		static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
		static readonly Dictionary<string, Category> categories = new Dictionary<string, Category>();
		static readonly Dictionary<string, float> masters = new Dictionary<string, float>();
		static readonly Dictionary<int, Instance> instances = new Dictionary<int, Instance>();
		static int nextId;

		public static bool Initialized { get; private set; }

		static double Now { get { return Time.realtimeSinceStartupAsDouble; } }

		public static void Initialize() { Initialized = true; }

		public static bool LoadBinaryTable(byte[] data) { return LoadBinaryTable(data, 0); }

		public static bool LoadBinaryTable(byte[] data, int loadId)
		{
			if (data == null || data.Length == 0) return false;
			int read = 0;
			foreach (var line in Encoding.UTF8.GetString(data).Split('\n'))
			{
				var f = line.Trim().TrimStart('\uFEFF').Split('\t', ',').Select(s => s.Trim()).ToArray();
				if (f.Length < 3 || f[0].StartsWith("#")) continue;
				switch (f[0].ToLowerInvariant())
				{
					case "master": masters[f[1]] = Num(f[2]); break;
					case "category":
						var c = Cat(f[1]);
						c.master = f[2];
						if (f.Length > 3) c.volume = Num(f[3]);
						break;
					case "label":
						if (labels.TryGetValue(f[1], out var old)) StopWhere(i => i.label == old, 0f);
						var l = new Label { name = f[1], clip = f[2], loadId = loadId };
						if (f.Length > 3) l.category = f[3];
						if (f.Length > 4) l.volume = Num(f[4]);
						if (f.Length > 5) l.loop = f[5] == "1" || f[5].Equals("true", StringComparison.OrdinalIgnoreCase);
						labels[l.name] = l;
						break;
					default: continue;
				}
				read++;
			}
			return read > 0;
		}

		static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static Category Cat(string name)
		{
			if (name == null) return new Category();
			if (!categories.TryGetValue(name, out var c)) categories[name] = c = new Category { master = name };
			return c;
		}

		public static void AddAudioClip(AudioClip clip) { if (clip != null) clips[clip.name] = clip; }

		public static void AddAudioClip(AudioClip[] list) { if (list != null) foreach (var c in list) AddAudioClip(c); }

		public static void RemoveAudioClip(string name)
		{
			if (!clips.Remove(name)) return;
			foreach (var l in labels.Values.Where(l => l.clip == name)) { StopWhere(i => i.label == l, 0f); l.audio = null; }
		}

		static void Bind(IEnumerable<Label> list) { foreach (var l in list) if (clips.TryGetValue(l.clip, out var c)) l.audio = c; }

		public static void SetAudioClipToLabel(string label) { if (labels.TryGetValue(label, out var l)) Bind(new[] { l }); }

		public static void SetAudioClipToLabelLoadId(int loadId) { Bind(labels.Values.Where(l => l.loadId == loadId)); }

		public static void SetAudioClipToLabelAll() { Bind(labels.Values); }

		public static string GetAudioClipName(string label) { return labels.TryGetValue(label, out var l) ? l.clip : null; }

		public static string[] GetAudioClipNameLoadId(int loadId) { return labels.Values.Where(l => l.loadId == loadId).Select(l => l.clip).Distinct().ToArray(); }

		public static string[] GetAudioClipNameAll() { return labels.Values.Select(l => l.clip).Distinct().ToArray(); }

		public static string[] GetLabelNameList() { return labels.Keys.ToArray(); }

		public static bool FindLabel(string label) { return label != null && labels.ContainsKey(label); }

		public static string GetCategoryNameSettingOfLabel(string label) { return labels.TryGetValue(label, out var l) ? l.category : null; }

		public static void UnloadAudioDataLoadId(int loadId)
		{
			foreach (var l in labels.Values.Where(l => l.loadId == loadId)) { StopWhere(i => i.label == l, 0f); l.audio = null; }
		}

		public static bool CanRemoveLabel(string label) { return FindLabel(label) && !IsPlayingLabel(label); }

		public static bool RemoveLabel(string label)
		{
			if (!FindLabel(label)) return false;
			StopLabel(label, 0f);
			return labels.Remove(label);
		}

		public static void RemoveLabelLoadId(int loadId)
		{
			foreach (var name in labels.Values.Where(l => l.loadId == loadId).Select(l => l.name).ToList()) RemoveLabel(name);
		}

		public static int Play(string label)
		{
			if (label == null || !labels.TryGetValue(label, out var l) || l.audio == null) return AudioDefine.INSTANCE_ID_ERROR;
			int id = nextId++;
			instances[id] = new Instance { label = l, since = Cat(l.category).paused ? double.NaN : Now };
			return id;
		}

		public static void PlayInstance(int id)
		{
			if (!instances.TryGetValue(id, out var i)) return;
			i.played = 0; i.since = Now; i.stopped = false; i.stopAt = double.NaN;
		}

		public static AudioDefine.INSTANCE_STATUS GetInstanceStatus(int id)
		{
			if (!instances.TryGetValue(id, out var i)) return AudioDefine.INSTANCE_STATUS.STOP;
			double now = Now;
			if (i.stopped || now >= i.stopAt || (!i.label.loop && i.Pos(now) >= (i.label.audio?.length ?? 0f)))
				return AudioDefine.INSTANCE_STATUS.STOP;
			if (!double.IsNaN(i.stopAt)) return AudioDefine.INSTANCE_STATUS.STOP_SOON;
			return double.IsNaN(i.since) ? AudioDefine.INSTANCE_STATUS.PAUSE : AudioDefine.INSTANCE_STATUS.PLAY;
		}

		static bool Alive(KeyValuePair<int, Instance> p) { return GetInstanceStatus(p.Key) != AudioDefine.INSTANCE_STATUS.STOP; }

		static void StopWhere(Func<Instance, bool> match, float fade)
		{
			foreach (var p in instances.Where(p => match(p.Value) && Alive(p)).ToList())
			{
				if (fade > 0f) { if (double.IsNaN(p.Value.stopAt)) p.Value.stopAt = Now + fade; }
				else p.Value.stopped = true;
			}
		}

		public static void Stop(int id, float fade) { if (instances.TryGetValue(id, out var i)) StopWhere(x => x == i, fade); }

		public static void StopLabel(string label, float fade = 0f) { StopWhere(i => i.label.name == label, fade); }

		public static void StopCategory(string category, float fade) { StopWhere(i => i.label.category == category, fade); }

		public static void StopAll(float fade) { StopWhere(i => true, fade); }

		public static bool IsPlayingLabel(string label) { return instances.Any(p => p.Value.label.name == label && Alive(p)); }

		public static void OnPauseCategory(string category, float fade)
		{
			Cat(category).paused = true;
			double now = Now;
			foreach (var p in instances.Where(p => p.Value.label.category == category && Alive(p)))
				if (!double.IsNaN(p.Value.since)) { p.Value.played = p.Value.Pos(now); p.Value.since = double.NaN; }
		}

		public static void OffPauseCategory(string category, float fade)
		{
			Cat(category).paused = false;
			foreach (var p in instances.Where(p => p.Value.label.category == category && Alive(p)))
				if (double.IsNaN(p.Value.since)) p.Value.since = Now;
		}

		public static void SetMasterVolume(string name, float volume) { masters[name] = volume; }

		public static float GetMasterVolume(string name) { return masters.TryGetValue(name, out var v) ? v : 1f; }

		public static void SetCategoryVolume(string name, float volume, float fade) { Cat(name).volume = volume; }

		public static float GetCategoryVolume(string name) { return Cat(name).volume; }

		public static void SetDucking(string name, float volume) { Cat(name).duck = volume; }

		public static void ResetDucking(string name) { Cat(name).duck = null; }

		public static float GetLabelVolume(string label) { return labels.TryGetValue(label, out var l) ? l.volume : 0f; }

		public static float GetInstanceCalcVolume(int id)
		{
			if (!instances.TryGetValue(id, out var i)) return 0f;
			var c = Cat(i.label.category);
			return i.label.volume * (c.duck ?? c.volume) * GetMasterVolume(c.master);
		}

		public static bool GetSpectrumData(int id, float[] samples, int channel)
		{
			if (samples == null || GetInstanceStatus(id) != AudioDefine.INSTANCE_STATUS.PLAY) return false;
			Array.Clear(samples, 0, samples.Length);
			return true;
		}
	}
}
