// Stand-in for Unity's rendering, screen and device modules: state only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34, ATC_RGB4 = 35, ATC_RGBA8 = 36, ETC2_RGB = 45, ETC2_RGBA8 = 47, ASTC_4x4 = 48 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum SpriteDrawMode { Simple, Sliced, Tiled }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		internal Color32[] pixels;

		Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format and mipChain arguments are ignored, and pixels are always stored as Color32.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Resize(width, height);
		}

		internal void Resize(int w, int h)
		{
			base.width = w;
			base.height = h;
			pixels = new Color32[Math.Max(0, w) * Math.Max(0, h)];
		}

		internal void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		/// <summary>
		/// Writes transparent black over the target area instead of copying from the active render
		/// target as Unity does.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
		}
		/// <summary>
		/// Does nothing, whereas Unity uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
		{
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				tex.Resize(BE(data, 16), BE(data, 20));
				// Pixels are decoded only for 8-bit, non-interlaced PNGs without a palette; any
				// other PNG keeps its new size with transparent black pixels, whereas Unity
				// decodes these too.
				Png.Decode(data, tex.width, tex.height, tex.pixels);
				return true;
			}
			if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 8 < data.Length;)
				{
					if (data[i] != 0xFF) { i++; continue; }
					byte m = data[i + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						// JPEG data only sets the texture size from the frame header, and the
						// pixels stay transparent black, whereas Unity decodes the image.
						tex.Resize(data[i + 7] << 8 | data[i + 8], data[i + 5] << 8 | data[i + 6]);
						return true;
					}
					i += 2 + (data[i + 2] << 8 | data[i + 3]);
				}
			}
			tex.Resize(8, 8);
			return false;
		}

		static int BE(byte[] d, int o) { return d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]; }

		public static byte[] EncodeToPNG(this Texture2D tex) { return Png.Encode(tex.width, tex.height, tex.pixels); }
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Cubemap : Texture { }

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; } = new Rect(0f, 0f, 100f, 100f);
		internal float ppu = 100f;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, ppu = pixelsPerUnit };
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		/// <summary>
		/// Always returns a new shader carrying the given name, even for a name no shader has;
		/// Unity returns null when the shader is not found.
		/// </summary>
		public static Shader Find(string name) { var s = new Shader(); s.name = name; return s; }
		public static int PropertyToID(string name)
		{
			lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
		}
	}

	public class Material : Object
	{
		readonly Dictionary<int, object> props = new Dictionary<int, object>();
		public Shader shader { get; set; }
		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; foreach (var kv in source.props) props[kv.Key] = kv.Value; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return props.TryGetValue(Shader.PropertyToID("_MainTex"), out object v) ? v as Texture : null; } set { SetTexture("_MainTex", value); } }
		public void SetFloat(string name, float value) { props[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { props[nameID] = value; }
		public void SetColor(string name, Color value) { props[Shader.PropertyToID(name)] = value; }
		public Color GetColor(string name) { return props.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color c ? c : Color.white; }
		public void SetVector(string name, Vector4 value) { props[Shader.PropertyToID(name)] = value; }
		public void SetTexture(string name, Texture value) { props[Shader.PropertyToID(name)] = value; }
	}

	public class Mesh : Object { }

	public class Renderer : Component
	{
		Material[] mats;
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Material[] sharedMaterials { get { return mats ?? (mats = new[] { new Material((Shader)null) }); } set { mats = value; } }
		public Material sharedMaterial { get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; } set { sharedMaterials = new[] { value }; } }
		/// <summary>
		/// materials and material hand back the shared materials themselves, so edits reach every
		/// renderer using them, whereas Unity gives this renderer its own copies on first access.
		/// </summary>
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public SpriteDrawMode drawMode { get; set; }
		public Vector2 size { get; set; }
		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return base.bounds;
				var s = transform.lossyScale;
				// The box is centred on the transform position and ignores the sprite's pivot and
				// the transform's rotation, both of which Unity's bounds take into account.
				return new Bounds(transform.position, new Vector3(sprite.rect.width / sprite.ppu * s.x, sprite.rect.height / sprite.ppu * s.y, 0f));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];
		public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
		public void SetPosition(int index, Vector3 position) { points[index] = position; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
	}

	public class ParticleSystem : Component
	{
		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public float duration { get { return ps.duration; } set { ps.duration = value; } }
		}

		bool playing;
		float duration = 5f;
		public MainModule main { get { return new MainModule(this); } }
		IEnumerable<ParticleSystem> With(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
		public void Stop(bool withChildren = true) { foreach (var p in With(withChildren)) p.playing = false; }
	}

	public sealed class Camera : Behaviour
	{
		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		float TargetW { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetH { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect
		{
			get { return new Rect(rect.x * TargetW, rect.y * TargetH, rect.width * TargetW, rect.height * TargetH); }
			set { rect = new Rect(value.x / TargetW, value.y / TargetH, value.width / TargetW, value.height / TargetH); }
		}
		public float aspect { get { return rect.height * TargetH > 0 ? rect.width * TargetW / (rect.height * TargetH) : 1f; } }

		Vector2 HalfExtent(float z) { float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); return new Vector2(h * aspect, h); }

		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			var e = HalfExtent(p.z);
			Vector3 local = new Vector3((p.x * 2 - 1) * e.x, (p.y * 2 - 1) * e.y, p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			var e = HalfExtent(local.z);
			return new Vector3(e.x == 0 ? 0.5f : (local.x / e.x + 1) / 2, e.y == 0 ? 0.5f : (local.y / e.y + 1) / 2, local.z);
		}

		Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
		Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public static class GUILayout
	{
		/// <summary>
		/// Always returns false, since nothing is drawn or clicked, whereas Unity returns true on
		/// the frame the button is clicked.
		/// </summary>
		public static bool Button(string text) { return false; }
		public static void Label(string text) { }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 480f;
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		/// <summary>
		/// Always reports 1080 by 1920 even after SetResolution, whereas Unity reports the
		/// display's actual resolution.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = 1080, height = 1920 }; } }
		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public static class Handheld
	{
		public static int vibrations { get; private set; }
		public static void Vibrate() { vibrations++; }
	}

	static class Png
	{
		static readonly uint[] crcTable = Enumerable.Range(0, 256).Select(n => { uint c = (uint)n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; return c; }).ToArray();

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
			Int(s, data.Length);
			s.Write(t, 0, 4);
			s.Write(data, 0, data.Length);
			uint c = 0xFFFFFFFF;
			foreach (byte b in t.Concat(data)) c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
			Int(s, (int)~c);
		}

		static void Int(Stream s, int v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

		public static byte[] Encode(int w, int h, Color32[] px)
		{
			var raw = new MemoryStream();
			for (int y = h - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++) { var c = px[y * w + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
			}
			byte[] r = raw.ToArray();
			var z = new MemoryStream();
			z.WriteByte(0x78); z.WriteByte(0x9C);
			using (var d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(r, 0, r.Length);
			uint a = 1, b = 0;
			foreach (byte x in r) { a = (a + x) % 65521; b = (b + a) % 65521; }
			Int(z, (int)(b << 16 | a));
			var o = new MemoryStream();
			o.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var hdr = new MemoryStream();
			Int(hdr, w); Int(hdr, h);
			hdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(o, "IHDR", hdr.ToArray());
			Chunk(o, "IDAT", z.ToArray());
			Chunk(o, "IEND", new byte[0]);
			return o.ToArray();
		}

		public static void Decode(byte[] png, int w, int h, Color32[] px)
		{
			int depth = png[24], type = png[25], interlace = png[28];
			int ch = type == 6 ? 4 : type == 2 ? 3 : type == 4 ? 2 : type == 0 ? 1 : 0;
			if (depth != 8 || ch == 0 || interlace != 0) return;
			var idat = new MemoryStream();
			for (int o = 8; o + 8 <= png.Length;)
			{
				int len = png[o] << 24 | png[o + 1] << 16 | png[o + 2] << 8 | png[o + 3];
				string t = System.Text.Encoding.ASCII.GetString(png, o + 4, 4);
				if (t == "IDAT") idat.Write(png, o + 8, len);
				o += 12 + len;
			}
			if (idat.Length < 2) return;
			idat.Position = 2;
			var raw = new MemoryStream();
			using (var d = new DeflateStream(idat, CompressionMode.Decompress)) d.CopyTo(raw);
			byte[] r = raw.ToArray();
			int stride = w * ch;
			var prev = new byte[stride];
			var cur = new byte[stride];
			for (int y = 0; y < h && (y + 1) * (stride + 1) <= r.Length; y++)
			{
				int f = r[y * (stride + 1)];
				for (int i = 0; i < stride; i++)
				{
					int x = r[y * (stride + 1) + 1 + i], a = i >= ch ? cur[i - ch] : 0, b = prev[i], c = i >= ch ? prev[i - ch] : 0;
					int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
					cur[i] = (byte)(x + (f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0));
				}
				for (int x = 0; x < w; x++)
				{
					int i = x * ch;
					px[(h - 1 - y) * w + x] = ch >= 3 ? new Color32(cur[i], cur[i + 1], cur[i + 2], ch == 4 ? cur[i + 3] : (byte)255) : new Color32(cur[i], cur[i], cur[i], ch == 2 ? cur[i + 1] : (byte)255);
				}
				var tmp = prev; prev = cur; cur = tmp;
			}
		}
	}
}
