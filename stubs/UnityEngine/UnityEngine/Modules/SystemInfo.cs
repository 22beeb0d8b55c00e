// Stand-in for Unity's SystemInfo: answers from this machine; the graphics device is the null device of a head-less player.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum NPOTSupport { None, Restricted, Full }
	public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Null = 4, Vulkan = 21 }

	public static class SystemInfo
	{
		static string Read(string path) { try { return File.ReadAllText(path).Trim(); } catch (Exception) { return null; } }

		public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }
		public static string deviceModel { get { return Read("/sys/devices/virtual/dmi/id/product_name") ?? Environment.MachineName; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = Read("/etc/machine-id") ?? Environment.MachineName;
				using (var sha = SHA1.Create()) return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(id)).Select(b => b.ToString("x2")));
			}
		}
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return (Read("/proc/cpuinfo") ?? string.Empty).Split('\n').Where(l => l.StartsWith("model name")).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault() ?? string.Empty; } }
		public static int processorFrequency { get { return (int)(Read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq") is string s && long.TryParse(s, out long k) ? k / 1000 : 0); } }
		public static int systemMemorySize
		{
			get
			{
				string line = (Read("/proc/meminfo") ?? string.Empty).Split('\n').FirstOrDefault(l => l.StartsWith("MemTotal:"));
				return line != null && long.TryParse(new string(line.Where(char.IsDigit).ToArray()), out long kb) ? (int)(kb / 1024) : 0;
			}
		}
		/// <summary>
		/// The graphics values from here on are fixed answers, whereas Unity queries the running
		/// graphics device.
		/// </summary>
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static bool graphicsMultiThreaded { get { return false; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int maxTextureSize { get { return 16384; } }
		public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }
		public static int supportedRenderTargetCount { get { return 1; } }
		public static bool supports3DTextures { get { return false; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
		public static bool supportsRawShadowDepthSampling { get { return false; } }
		public static bool supportsRenderToCubemap { get { return false; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsSparseTextures { get { return false; } }
		public static bool supportsVibration { get { return true; } }

		/// <summary>
		/// Answers from this fixed list whatever the hardware, whereas Unity asks the graphics
		/// device which formats it supports.
		/// </summary>
		public static bool SupportsTextureFormat(TextureFormat format)
		{
			switch (format)
			{
				case TextureFormat.Alpha8: case TextureFormat.RGB24: case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32:
				case TextureFormat.RGB565: case TextureFormat.ARGB4444: case TextureFormat.RGBA4444: case TextureFormat.R16: return true;
				default: return false;
			}
		}
	}
}
