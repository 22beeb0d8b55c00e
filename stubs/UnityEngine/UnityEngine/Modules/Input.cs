// Stand-in for Unity's input module: no touches, keys or buttons unless a test sets them through the setters here.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> downAt = new Dictionary<KeyCode, int>(), upAt = new Dictionary<KeyCode, int>();
		static Touch[] current = new Touch[0];

		public static Touch[] touches { get { return (Touch[])current.Clone(); } set { current = value ?? new Touch[0]; } }
		public static int touchCount { get { return current.Length; } }
		public static Touch GetTouch(int index) { return current[index]; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool touchSupported { get; set; } = true;
		public static Vector3 mousePosition { get; set; }

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && held.Add(key)) downAt[key] = Time.frameCount;
			else if (!pressed && held.Remove(key)) upAt[key] = Time.frameCount;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return downAt.TryGetValue(key, out int f) && f == Time.frameCount; }
		public static bool GetKeyUp(KeyCode key) { return upAt.TryGetValue(key, out int f) && f == Time.frameCount; }
		/// <summary>
		/// Mouse buttons are read from the held keys, so a button counts as held only after SetKey
		/// with Mouse0 plus its index; Unity reads the real mouse.
		/// </summary>
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
	}
}
