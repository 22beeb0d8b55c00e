// Stand-in for Unity's Random (seedable; ints in [min,max), floats in [min,max]).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Rng = new System.Random();
		static readonly object s_Lock = new object();
		public static void InitState(int seed) { lock (s_Lock) s_Rng = new System.Random(seed); }
		public static int Range(int min, int max) { if (max <= min) return min; lock (s_Lock) return s_Rng.Next(min, max); }
		public static float Range(float min, float max) { lock (s_Lock) return min + (float)s_Rng.NextDouble() * (max - min); }
	}
}
