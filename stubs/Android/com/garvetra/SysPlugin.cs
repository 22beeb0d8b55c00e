// Stand-in for the Java side of com.garvetra.sys.Plugin: device facts read from this machine (machine id, locale, OS, host, /proc memory figures in kB).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace com.garvetra.sys
{
	public static class Plugin
	{
		static string machineId;

		public static string MachineId
		{
			get
			{
				if (machineId == null)
				{
					foreach (var p in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
						if (File.Exists(p) && (machineId = File.ReadAllText(p).Trim()).Length > 0) break;
					if (string.IsNullOrEmpty(machineId)) machineId = Environment.MachineName;
				}
				return machineId;
			}
			set { machineId = value; }
		}

		public static string GetDeviceHash()
		{
			using (var sha = SHA256.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(MachineId)).Select(b => b.ToString("x2")));
		}

		public static string GetLocale() { var c = CultureInfo.CurrentCulture; return c.Name.Length == 0 ? "" : c.Name.Replace('-', '_'); }

		public static string GetLanguage() { var c = CultureInfo.CurrentCulture; return c.Name.Length == 0 ? "" : c.TwoLetterISOLanguageName; }

		public static string GetOsVersion() { return RuntimeInformation.OSDescription; }

		public static string GetDeviceName() { return Environment.MachineName; }

		static int Kb(string file, string key)
		{
			if (!File.Exists(file)) return 0;
			var line = File.ReadLines(file).FirstOrDefault(l => l.StartsWith(key + ":"));
			if (line == null) return 0;
			long kb = long.Parse(new string(line.Substring(key.Length + 1).Trim().TakeWhile(char.IsDigit).ToArray()), CultureInfo.InvariantCulture);
			return (int)Math.Min(kb, int.MaxValue);
		}

		public static int GetSystemTotalMemory() { return Kb("/proc/meminfo", "MemTotal"); }

		public static int GetSystemFreeMemory() { return Kb("/proc/meminfo", "MemAvailable"); }

		public static int GetSystemUsedMemory() { return GetSystemTotalMemory() - GetSystemFreeMemory(); }

		public static int GetAppUsedMemory() { return Kb("/proc/self/status", "RssAnon"); }

		public static int GetAppUsedAllMemory() { return Kb("/proc/self/status", "VmRSS"); }

		public static int GetAppUsedSharedMemory() { return Kb("/proc/self/status", "RssFile") + Kb("/proc/self/status", "RssShmem"); }
	}
}
