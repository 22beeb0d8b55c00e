// Stand-in for the Java side of android.app.Activity and android.os (Build.VERSION, Environment, StatFs, Vibrator), answered from this machine.
using System;
using System.Collections.Generic;
using System.IO;

namespace android.app
{
	public class Activity
	{
		readonly android.os.Vibrator vibrator = new android.os.Vibrator();

		/// <summary>
		/// This stub runs the action at once on the caller's thread, whereas Android posts it to
		/// the UI thread when called from another thread.
		/// </summary>
		public void runOnUiThread(Action action) { action(); }

		public object getSystemService(string name) { return name == "vibrator" ? vibrator : null; }
	}
}

namespace android.os
{
	public static class Build
	{
		public static class VERSION
		{
			public static int SDK_INT = int.TryParse(System.Environment.GetEnvironmentVariable("ANDROID_SDK_INT"), out int v) ? v : 28;
		}
	}

	public static class Environment
	{
		public static java.io.File getExternalStorageDirectory()
		{
			var root = System.Environment.GetEnvironmentVariable("UNITY_DATA_ROOT");
			if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "unity-standin");
			var d = Path.Combine(Path.GetFullPath(root), "sdcard");
			Directory.CreateDirectory(d);
			return new java.io.File(d);
		}
	}

	public class StatFs
	{
		const int BlockSize = 4096;
		readonly string path;

		public StatFs(string path) { this.path = path; }

		public int getBlockSize() { return BlockSize; }

		public int getAvailableBlocks()
		{
			string p = Path.GetFullPath(path);
			while (!Directory.Exists(p) && Path.GetDirectoryName(p) != null) p = Path.GetDirectoryName(p);
			return (int)Math.Min(new DriveInfo(p).AvailableFreeSpace / BlockSize, int.MaxValue);
		}
	}

	public class Vibrator
	{
		public List<long[]> Patterns { get; } = new List<long[]>();

		/// <summary>
		/// This stub records the pattern and ignores repeat, so no vibration happens, unlike
		/// Android.
		/// </summary>
		public void vibrate(long[] pattern, int repeat) { Patterns.Add(pattern); }
	}
}

namespace java.io
{
	public class File
	{
		readonly string path;

		public File(string path) { this.path = path; }

		public override string ToString() { return path; }
	}
}

namespace java.util
{
	public class ArrayList : List<object>
	{
		public int size() { return Count; }

		public object get(int index) { return this[index]; }
	}
}
