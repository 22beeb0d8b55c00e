// Stand-in for Unity's physics modules: colliders and bodies keep their values; a body falls at the fixed step, its first overlap of a collider's world bounds sends OnCollisionEnter/OnTriggerEnter and a non-trigger stops it; 2D point queries test box colliders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		/// <summary>
		/// Only these built-in layer names are found, and any other name gives -1, whereas Unity
		/// also finds the layers a project defines.
		/// </summary>
		public static int NameToLayer(string layerName) { return System.Array.IndexOf(names, layerName); }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds WorldBounds()
		{
			var corners = Enumerable.Range(0, 8).Select(i => transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)))).ToArray();
			var min = new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z));
			var max = new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z));
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds WorldBounds()
		{
			var s = transform.lossyScale;
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2 * radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)))));
		}
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public RigidbodyConstraints constraints { get; set; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			// Movement is blocked only when all three position axes are frozen, and even then only
			// in this method; Unity freezes each axis on its own.
			if ((constraints & RigidbodyConstraints.FreezePosition) == RigidbodyConstraints.FreezePosition) return;
			// Mass is ignored, so Force acts like Acceleration and Impulse like VelocityChange;
			// Unity divides Force and Impulse by the body's mass.
			float k = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
			velocity += force * k;
		}
	}

	static class Physics
	{
		static readonly Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
		static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

		internal static void Reset() => s_Touching.Clear();

		/// <summary>One fixed step: each body whose height is free falls, and stops where its move would take it into a non-trigger collider; a pair of colliders that overlaps now and did not last step enters.</summary>
		internal static void Simulate(float step)
		{
			var bodies = Object.FindObjectsOfType<Rigidbody>();
			var colliders = bodies.Length > 0 ? Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray() : new Collider[0];
			var touching = new HashSet<(Collider, Collider)>();
			foreach (var body in bodies)
			{
				if (Object.IsNull(body) || (body.constraints & RigidbodyConstraints.FreezePositionY) != 0) continue;
				var t = body.transform;
				var from = t.position;
				var before = Overlaps(body, colliders).ToList();
				body.velocity += s_Gravity * step;
				t.position = from + body.velocity * step;
				bool stop = false;
				foreach (var (a, b) in Overlaps(body, colliders).ToList())
				{
					var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					if (touching.Add(pair) && !s_Touching.Contains(pair)) Enter(a, b);
					stop |= !a.isTrigger && !b.isTrigger && !before.Contains((a, b));
				}
				if (stop) { t.position = from; body.velocity = Vector3.zero; }
			}
			s_Touching = touching;
		}

		static IEnumerable<(Collider, Collider)> Overlaps(Rigidbody body, Collider[] colliders) =>
			from a in colliders where a.gameObject == body.gameObject
			from b in colliders where b.gameObject != body.gameObject && !Object.IsNull(a) && !Object.IsNull(b) && Overlap(a.WorldBounds(), b.WorldBounds())
			select (a, b);

		static bool Overlap(Bounds a, Bounds b) =>
			Mathf.Abs(a.center.x - b.center.x) <= a.extents.x + b.extents.x && Mathf.Abs(a.center.y - b.center.y) <= a.extents.y + b.extents.y && Mathf.Abs(a.center.z - b.center.z) <= a.extents.z + b.extents.z;

		static void Enter(Collider a, Collider b)
		{
			if (a.isTrigger || b.isTrigger)
			{
				a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
				b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				a.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = b }, SendMessageOptions.DontRequireReceiver);
				b.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = a }, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
		/// <summary>
		/// Every Collider2D other than BoxCollider2D reports no hit here, whereas Unity tests each
		/// collider's own shape.
		/// </summary>
		public virtual bool OverlapPoint(Vector2 point) { return false; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		public override bool OverlapPoint(Vector2 point)
		{
			Vector3 p = transform.InverseTransformPoint(point);
			return Mathf.Abs(p.x - offset.x) <= size.x / 2 && Mathf.Abs(p.y - offset.y) <= size.y / 2;
		}
	}

	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 point)
		{
			return Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c.enabled && c.OverlapPoint(point));
		}
	}
}
