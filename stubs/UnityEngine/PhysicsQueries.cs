// Stand-in for the Unity engine: physics queries, rays, planes, bounds and the fixed-step trigger/collision pass.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public struct Ray
	{
		private Vector3 _origin, _direction;
		public Ray(Vector3 origin, Vector3 direction) { _origin = origin; _direction = direction.normalized; }
		public Vector3 origin { get { return _origin; } set { _origin = value; } }
		public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return _origin + _direction * distance; }
		public override string ToString() { return "Origin: " + _origin + ", Dir: " + _direction; }
	}

	public struct RaycastHit
	{
		internal Collider _collider;
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return _collider; } }
		public Rigidbody rigidbody { get { return _collider != null ? _collider.attachedRigidbody : null; } }
	}

	public struct Plane
	{
		private Vector3 _normal;
		private float _distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { _normal = inNormal.normalized; _distance = -Vector3.Dot(_normal, inPoint); }
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, _normal);
			float ndot = -Vector3.Dot(ray.origin, _normal) - _distance;
			if (Mathf.Abs(vdot) < 1e-6f) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	public struct Bounds
	{
		private Vector3 _center, _extents;
		public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }
		public Vector3 center { get { return _center; } set { _center = value; } }
		public Vector3 extents { get { return _extents; } set { _extents = value; } }
		public Vector3 size { get { return _extents * 2f; } set { _extents = value * 0.5f; } }
		public Vector3 min { get { return _center - _extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return _center + _extents; } set { SetMinMax(min, value); } }
		public void SetMinMax(Vector3 mn, Vector3 mx) { _extents = (mx - mn) * 0.5f; _center = mn + _extents; }
		public bool Intersects(Bounds o)
		{
			Vector3 a = min, b = max, c = o.min, d = o.max;
			return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
		}
		public void Encapsulate(Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }
		public void Expand(float amount) { _extents += new Vector3(amount, amount, amount) * 0.5f; }
		public override string ToString() { return "Center: " + _center + ", Extents: " + _extents; }
	}

	public class Collision
	{
	}

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		private static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

		private class Contact { public Collider a, b; public bool trigger; }

		private static long Key(int a, int b) { return a < b ? ((long)a << 32) ^ (uint)b : ((long)b << 32) ^ (uint)a; }

		// Live colliders: enabled, on active objects, within the layer mask.
		internal static List<Collider> ActiveColliders(int layerMask)
		{
			var list = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (c != null && c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0)
					list.Add(c);
			}
			return list;
		}

		private static RaycastHit[] CastAll(Vector3 origin, Vector3 dir, float radius, float maxDistance, int layerMask)
		{
			dir = dir.normalized;
			var hits = new List<RaycastHit>();
			foreach (Collider c in ActiveColliders(layerMask))
			{
				RaycastHit h;
				if (c.Cast(origin, dir, radius, maxDistance, out h))
					hits.Add(h);
			}
			return hits.ToArray();
		}

		private static bool CastFirst(Vector3 origin, Vector3 dir, float radius, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = new RaycastHit();
			bool any = false;
			foreach (RaycastHit h in CastAll(origin, dir, radius, maxDistance, layerMask))
				if (!any || h.distance < hit.distance) { hit = h; any = true; }
			return any;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{ return CastFirst(origin, direction, 0f, out hitInfo, distance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{ return CastFirst(ray.origin, ray.direction, 0f, out hitInfo, distance, layerMask); }

		public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{ return CastAll(ray.origin, ray.direction, 0f, distance, layerMask); }

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{ return CastFirst(ray.origin, ray.direction, radius, out hitInfo, distance, layerMask); }

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{ return CastAll(ray.origin, ray.direction, radius, distance, layerMask); }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{ return CastAll(origin, direction, radius, distance, layerMask); }

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			var list = new List<Collider>();
			foreach (Collider c in ActiveColliders(layerMask))
				if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
					list.Add(c);
			return list.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider c in ActiveColliders(layerMask))
				if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
					return true;
			return false;
		}

		// Ray against an oriented box (unit axes, half extents e): entry distance (0 from inside) and the entry face's outward normal.
		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Vector3 ax, Vector3 ay, Vector3 az, Vector3 e, out float dist, out Vector3 normal)
		{
			Vector3[] axes = { ax, ay, az };
			float[] ext = { e.x, e.y, e.z };
			float tmin = 0f, tmax = float.PositiveInfinity;
			normal = -d;
			Vector3 p = o - c;
			dist = 0f;
			for (int i = 0; i < 3; i++)
			{
				float po = Vector3.Dot(p, axes[i]), dd = Vector3.Dot(d, axes[i]);
				if (Mathf.Abs(dd) < 1e-8f)
				{
					if (po < -ext[i] || po > ext[i]) return false;
					continue;
				}
				float t1 = (-ext[i] - po) / dd, t2 = (ext[i] - po) / dd;
				Vector3 n = -axes[i];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; n = axes[i]; }
				if (t1 > tmin) { tmin = t1; normal = n; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			dist = tmin;
			return true;
		}

		// Ray against a sphere; distance 0 when the origin starts inside.
		internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float dist)
		{
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
			dist = 0f;
			if (cc <= 0f) return true;
			if (b > 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			dist = -b - Mathf.Sqrt(disc);
			return true;
		}

		// Ray against a capsule (segment a-b, radius r).
		internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float dist)
		{
			dist = float.PositiveInfinity;
			float t;
			if ((ClosestOnSegment(a, b, o, out t) - o).sqrMagnitude <= r * r) { dist = 0f; return true; }
			Vector3 axis = b - a;
			float len = axis.magnitude;
			bool hit = false;
			if (len > 1e-6f)
			{
				Vector3 u = axis / len;
				Vector3 m = o - a;
				Vector3 dp = d - u * Vector3.Dot(d, u), mp = m - u * Vector3.Dot(m, u);
				float A = Vector3.Dot(dp, dp), B = Vector3.Dot(dp, mp), C = Vector3.Dot(mp, mp) - r * r;
				float disc = B * B - A * C;
				if (A > 1e-12f && disc >= 0f)
				{
					float tc = (-B - Mathf.Sqrt(disc)) / A;
					float s = Vector3.Dot(m + d * tc, u);
					if (tc >= 0f && s >= 0f && s <= len) { dist = tc; hit = true; }
				}
			}
			float ts;
			if (RaySphere(o, d, a, r, out ts) && ts < dist) { dist = ts; hit = true; }
			if (RaySphere(o, d, b, r, out ts) && ts < dist) { dist = ts; hit = true; }
			return hit;
		}

		internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p, out float t)
		{
			Vector3 ab = b - a;
			float l = Vector3.Dot(ab, ab);
			t = l < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
			return a + ab * t;
		}

		// Whether two colliders overlap (spheres and capsules exactly against the other's closest point, two boxes as world boxes).
		internal static bool Overlaps(Collider a, Collider b)
		{
			if (!a.bounds.Intersects(b.bounds)) return false;
			Collider round = a is BoxCollider ? b : a, other = round == a ? b : a;
			if (round is BoxCollider) return true;
			Vector3 p0, p1; float r, t;
			round.Core(out p0, out p1, out r);
			Vector3 q = other.ClosestPoint((p0 + p1) * 0.5f);
			Vector3 s = ClosestOnSegment(p0, p1, q, out t);
			q = other.ClosestPoint(s);
			return (q - s).sqrMagnitude <= r * r;
		}

		// Each fixed step: move free rigidbodies, carry jointed ones along, then tell both sides of each touching pair (enter, stay, exit).
		static partial void OnStep(float dt)
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody)))
			{
				Rigidbody rb = (Rigidbody)o;
				if (rb != null && rb.gameObject.activeInHierarchy) rb.Integrate(dt);
			}
			foreach (Object o in Object.FindObjectsOfType(typeof(Joint)))
			{
				Joint j = (Joint)o;
				if (j != null && j.gameObject.activeInHierarchy) j.Follow(dt);
			}

			List<Collider> all = ActiveColliders(AllLayers);
			var now = new Dictionary<long, Contact>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if (ra != null && ra == rb) continue;
					if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
					long k = Key(a.GetInstanceID(), b.GetInstanceID());
					if (!Overlaps(a, b)) continue;
					now[k] = new Contact { a = a, b = b, trigger = trigger };
				}

			var previous = contacts;
			contacts = now;
			foreach (var kv in now)
			{
				Contact was;
				bool stay = previous.TryGetValue(kv.Key, out was) && was.trigger == kv.Value.trigger;
				Deliver(kv.Value, kv.Value.trigger ? (stay ? "OnTriggerStay" : "OnTriggerEnter") : (stay ? "OnCollisionStay" : "OnCollisionEnter"));
			}
			foreach (var kv in previous)
				if (!now.ContainsKey(kv.Key) && kv.Value.a != null && kv.Value.b != null)
					Deliver(kv.Value, kv.Value.trigger ? "OnTriggerExit" : "OnCollisionExit");
		}

		private static void Deliver(Contact c, string message)
		{
			Send(c.a, c.b, message, c.trigger);
			Send(c.b, c.a, message, c.trigger);
		}

		private static void Send(Collider self, Collider other, string message, bool trigger)
		{
			if (self == null || other == null) return;
			object arg = other;
			if (!trigger)
				arg = new Collision();
			GameObject go = self.gameObject;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = self.attachedRigidbody;
			if (body != null && body.gameObject != go)
				body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
