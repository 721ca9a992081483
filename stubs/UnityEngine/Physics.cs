// Stand-in for UnityEngine's colliders and ray casts: box and sphere colliders in their object's
// world pose, hit by Physics.Raycast filtered by layer mask, nearest first.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>The distance along the ray to this collider, or a negative number for a miss.</summary>
		internal virtual float Hit(Ray ray) { return -1f; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override float Hit(Ray ray)
		{
			// In the box's own space the test is against an axis-aligned box.
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				float min = center[axis] - size[axis] / 2f, max = center[axis] + size[axis] / 2f;
				if (Math.Abs(d[axis]) < 1e-9f)
				{
					if (o[axis] < min || o[axis] > max) return -1f;
					continue;
				}
				float t1 = (min - o[axis]) / d[axis], t2 = (max - o[axis]) / d[axis];
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
			}
			if (tMax < Math.Max(tMin, 0f)) return -1f;
			return Math.Max(tMin, 0f);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override float Hit(Ray ray)
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			Vector3 oc = ray.origin - transform.TransformPoint(center);
			float b = Vector3.Dot(oc, ray.direction);
			float c = oc.sqrMagnitude - r * r;
			float disc = b * b - c;
			if (disc < 0f) return -1f;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f) t = -b + (float)Math.Sqrt(disc);
			return t;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
		public Vector3 point { get; internal set; }
	}

	public static class Physics
	{
		/// <summary>The nearest enabled collider of an active object on the mask's layers.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (GameObject go in Engine.ActiveObjects())
			{
				if ((layerMask & (1 << go.layer)) == 0) continue;
				foreach (Collider c in go.GetComponents<Collider>())
				{
					if (!c.enabled) continue;
					float t = c.Hit(ray);
					if (t < 0f || t > maxDistance || t >= best) continue;
					best = t;
					hitInfo.collider = c;
					hitInfo.distance = t;
					hitInfo.point = ray.GetPoint(t);
				}
			}
			return hitInfo.collider != null;
		}
	}
}
