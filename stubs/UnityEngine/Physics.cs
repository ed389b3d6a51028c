// Stand-in for Unity's physics queries: box colliders and ray casts against them. Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		/// <summary>The box in the object's local space.</summary>
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>Distance along the ray to where it enters the box; a ray starting inside misses, as in Unity.</summary>
		internal bool Intersect(Ray ray, out float distance)
		{
			// Slab test in local space; the local direction keeps world units as the parameter.
			Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float[] ov = { o.x, o.y, o.z }, dv = { d.x, d.y, d.z }, cv = { center.x, center.y, center.z }, sv = { size.x, size.y, size.z };
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float lo = cv[i] - Math.Abs(sv[i]) / 2f, hi = cv[i] + Math.Abs(sv[i]) / 2f;
				if (dv[i] == 0f)
				{
					if (ov[i] < lo || ov[i] > hi)
					{
						enter = float.PositiveInfinity;
					}
					continue;
				}
				float a = (lo - ov[i]) / dv[i], b = (hi - ov[i]) / dv[i];
				enter = Math.Max(enter, Math.Min(a, b));
				exit = Math.Min(exit, Math.Max(a, b));
			}
			distance = enter;
			return enter >= 0f && enter <= exit;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics
	{
		/// <summary>The nearest enabled box collider on an active object whose layer is in layerMask (by default all but layer 2, "Ignore Raycast").</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = ~(1 << 2))
		{
			hitInfo = default(RaycastHit);
			foreach (BoxCollider c in Host.AllComponents<BoxCollider>())
			{
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Intersect(ray, out float d) && d <= maxDistance && (hitInfo.collider == null || d < hitInfo.distance))
				{
					hitInfo = new RaycastHit { collider = c, distance = d };
				}
			}
			return hitInfo.collider != null;
		}
	}
}
