// Stand-in for Unity's Resources, AssetBundle and TextAsset: assets read from 002_QmaTable/Assets (UNITY_ASSETS_DIR), prefabs through PrefabFile, else blank placeholders; bundles checked by their CRC-32.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}
		public byte[] bytes => m_Bytes;
		public override string ToString() => text;
	}

	static class AssetFiles
	{
		static readonly string[] TextExt = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt", ".md" };

		internal static string Root
		{
			get
			{
				var env = Environment.GetEnvironmentVariable("UNITY_ASSETS_DIR");
				if (!string.IsNullOrEmpty(env)) return Directory.Exists(env) ? Path.GetFullPath(env) : null;
				for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				{
					var p = Path.Combine(d.FullName, "002_QmaTable", "Assets");
					if (Directory.Exists(p)) return p;
				}
				return null;
			}
		}

		static string Rel(string root, string f) => f.Substring(root.Length).TrimStart('/', '\\').Replace('\\', '/');
		static string NoExt(string p) { var e = Path.GetExtension(p); return e.Length > 0 ? p.Substring(0, p.Length - e.Length) : p; }

		static string s_CacheRoot;
		static string[] s_Cache;
		internal static void ClearCache() { lock (TextExt) s_CacheRoot = null; PrefabFile.ClearCache(); }
		internal static IEnumerable<string> All()
		{
			var root = Root;
			if (root == null) return new string[0];
			lock (TextExt)
			{
				if (s_CacheRoot != root)
				{
					s_Cache = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)).ToArray();
					s_CacheRoot = root;
				}
				return s_Cache;
			}
		}

		internal static string ResolveAsset(string path)
		{
			var root = Root;
			if (root == null || string.IsNullOrEmpty(path)) return null;
			var p = path.Replace('\\', '/');
			if (p.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase)) p = p.Substring(7);
			var full = Path.Combine(root, p);
			if (File.Exists(full)) return full;
			var want = NoExt(p);
			return All().FirstOrDefault(f => NoExt(Rel(root, f)).Equals(want, StringComparison.OrdinalIgnoreCase))
				?? All().FirstOrDefault(f => ("/" + NoExt(Rel(root, f))).EndsWith("/" + want, StringComparison.OrdinalIgnoreCase));
		}

		internal static IEnumerable<string> ResolveResources(string path, bool folder)
		{
			var root = Root;
			if (root == null) return new string[0];
			var want = (path ?? "").Replace('\\', '/').Trim('/');
			return All().Where(f =>
			{
				var r = NoExt(Rel(root, f));
				int i = r.LastIndexOf("Resources/", StringComparison.OrdinalIgnoreCase);
				if (i < 0 || i > 0 && r[i - 1] != '/') return false;
				var inRes = r.Substring(i + 10);
				return folder ? want.Length == 0 || inRes.StartsWith(want + "/", StringComparison.OrdinalIgnoreCase) : inRes.Equals(want, StringComparison.OrdinalIgnoreCase);
			}).OrderBy(f => f, StringComparer.Ordinal);
		}

		internal static Object Load(string file, Type type, string name)
		{
			if (type == null) type = typeof(Object);
			var ext = Path.GetExtension(file ?? "").ToLowerInvariant();
			name = name ?? Path.GetFileNameWithoutExtension(file ?? "");
			if (file != null && (type == typeof(TextAsset) || type == typeof(Object) && (TextExt.Contains(ext) || ext == ".asset")))
				return new TextAsset(File.ReadAllBytes(file)) { name = name };
			if (file != null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				var json = File.ReadAllText(file);
				return Engine.NewScriptableObject(type, so => { so.name = name; if (json.TrimStart().StartsWith("{")) JsonUtility.FromJsonOverwrite(json, so); });
			}
			if (file != null && ext == ".controller" && type == typeof(RuntimeAnimatorController)) return ControllerFile.Read(file, name);
			// With no file only a plain Object request gives null; GameObject and component
			// requests get a made-up object and other types a blank placeholder, where Unity's
			// Resources.Load and LoadAsset return null for a missing asset.
			if (type == typeof(Object)) return null;
			if (ext == ".prefab" && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				var root = PrefabFile.Read(file);
				return type == typeof(GameObject) ? root : (Object)root.GetComponent(type);
			}
			if (type == typeof(GameObject)) return Prefab(name);
			if (typeof(Component).IsAssignableFrom(type)) { var go = Prefab(name); return go.GetComponent(type) ?? (type.IsAbstract ? null : Engine.AddComponent(go, type, 0)); }
			return Placeholders.Blank(type, name);
		}

		/// <summary>A prefab that no file holds: an object named after it with the game's class of that name (or name + Scene).</summary>
		internal static GameObject Prefab(string name)
		{
			var go = new GameObject(name, (SceneManagement.SceneData)null) { m_Asset = true };
			var t = SceneManagement.SceneManager.SceneType(name);
			if (t != null) Engine.AddComponent(go, t, 0);
			return go;
		}
	}

	public static class Resources
	{
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance)
		{
			var file = AssetFiles.ResolveResources(path, false).FirstOrDefault();
			return AssetFiles.Load(file, systemTypeInstance, Path.GetFileName(path));
		}
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path, Type systemTypeInstance) =>
			AssetFiles.ResolveResources(path, false).Concat(AssetFiles.ResolveResources(path, true))
				.Select(f => AssetFiles.Load(f, systemTypeInstance, null)).Where(o => o != null).ToArray();
		/// <summary>
		/// Completes without freeing anything; Unity unloads assets that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			Engine.s_Ops.Add(op);
			return op;
		}
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindObjects(typeof(T), true).Cast<T>().ToArray();
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object[] m_All = new Object[0];
		public Object asset => m_All.FirstOrDefault();
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_Bundle;
		public AssetBundle assetBundle => m_Bundle;
	}

	public sealed class AssetBundle : Object
	{
		internal static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
		string m_Key;
		string[] m_Names = new string[0];

		static AssetBundle Open(string key, string name, byte[] data)
		{
			lock (s_Loaded)
			{
				if (key != null && s_Loaded.Any(b => b.m_Key == key))
				{
					Debug.LogError("The AssetBundle '" + key + "' can't be loaded because another AssetBundle with the same files is already loaded.");
					return null;
				}
				var ab = new AssetBundle { m_Key = key, name = name ?? "" };
				try
				{
					// Reads the data as UTF-8 lines of asset paths; unlike Unity, which needs its
					// bundle archive format, any other data still gives a bundle, just one listing
					// no names.
					var text = Encoding.UTF8.GetString(data);
					var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					if (lines.Length > 0 && lines.All(l => l.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase))) ab.m_Names = lines.Select(l => l.Trim().ToLowerInvariant()).ToArray();
				}
				catch (ArgumentException) { }
				s_Loaded.Add(ab);
				return ab;
			}
		}

		public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
		{
			if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
			var all = File.ReadAllBytes(path);
			int off = (int)Math.Min((ulong)all.Length, offset);
			var data = all.Skip(off).ToArray();
			return CrcMatches(data, crc, path) ? Open(Path.GetFullPath(path), Path.GetFileName(path), data) : null;
		}
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc) => binary == null || !CrcMatches(binary, crc, "<memory>") ? null : Open(null, "", binary);
		/// <summary>crc 0 asks for no check, as in Unity.</summary>
		static bool CrcMatches(byte[] data, uint crc, string what)
		{
			uint got = crc == 0 ? 0 : System.IO.Hashing.Crc32.HashToUInt32(data);
			if (got == crc) return true;
			Debug.LogError("CRC Mismatch. Provided " + crc.ToString("x") + ", calculated " + got.ToString("x") + " from data. Will not load AssetBundle '" + what + "'");
			return false;
		}
		public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset) => Async(() => LoadFromFile(path, crc, offset));
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) => Async(() => LoadFromMemory(binary, crc));
		static AssetBundleCreateRequest Async(Func<AssetBundle> load)
		{
			var r = new AssetBundleCreateRequest();
			r.m_Finish = () => r.m_Bundle = load();
			Engine.s_Ops.Add(r);
			return r;
		}
		/// <summary>
		/// The flag is ignored; Unity with true also destroys objects loaded from the bundles.
		/// </summary>
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { lock (s_Loaded) { foreach (var b in s_Loaded) b.m_Destroyed = true; s_Loaded.Clear(); } }

		/// <summary>
		/// Also true for any file under the asset root; Unity answers only for assets inside this
		/// bundle.
		/// </summary>
		public bool Contains(string name) => m_Names.Contains((name ?? "").ToLowerInvariant()) || AssetFiles.ResolveAsset(name) != null;
		public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
		public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
		public Object LoadAsset(string name, Type type)
		{
			if (m_Destroyed) throw new InvalidOperationException("The AssetBundle has been unloaded");
			// Loads any asset under the root by path, not only this bundle's; Unity returns null
			// for assets outside the bundle.
			return AssetFiles.Load(AssetFiles.ResolveAsset(name), type, Path.GetFileNameWithoutExtension(name ?? ""));
		}
		public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
		public AssetBundleRequest LoadAssetAsync<T>(string name) => LoadAssetAsync(name, typeof(T));
		public AssetBundleRequest LoadAssetAsync(string name, Type type) => Request(() => new[] { LoadAsset(name, type) });
		public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
		public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
		public Object[] LoadAllAssets(Type type) => m_Names.Select(n => LoadAsset(n, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
		AssetBundleRequest Request(Func<Object[]> load)
		{
			var r = new AssetBundleRequest();
			r.m_Finish = () => r.m_All = load().Where(o => o != null).ToArray();
			Engine.s_Ops.Add(r);
			return r;
		}
		/// <summary>
		/// The flag is ignored, as in UnloadAllAssetBundles.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			lock (s_Loaded) s_Loaded.Remove(this);
			m_Destroyed = true;
		}
	}
}
