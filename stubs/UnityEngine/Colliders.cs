// Stand-in for the Unity engine: colliders (world-space shapes), rigidbodies and joints.
using System;

namespace UnityEngine
{
	public partial class Collider : Component
	{
		private bool _enabled = true;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		// A collider without a shape of its own is a point at its transform.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		internal virtual void Core(out Vector3 p0, out Vector3 p1, out float radius) { p0 = p1 = transform.position; radius = 0f; }

		internal virtual Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 p0, p1; float r, t;
			Core(out p0, out p1, out r);
			Vector3 s = Physics.ClosestOnSegment(p0, p1, p, out t);
			Vector3 d = p - s;
			return d.sqrMagnitude <= r * r ? p : s + d.normalized * r;
		}

		// Sweeps a sphere of the given radius (0 for a ray) along the unit direction d.
		internal virtual bool Cast(Vector3 o, Vector3 d, float radius, float maxDistance, out RaycastHit hit)
		{
			Vector3 p0, p1; float r, dist;
			Core(out p0, out p1, out r);
			hit = new RaycastHit();
			if (!Physics.RayCapsule(o, d, p0, p1, r + radius, out dist) || dist > maxDistance) return false;
			float t;
			Vector3 q = o + d * dist;
			Vector3 n = (q - Physics.ClosestOnSegment(p0, p1, q, out t)).normalized;
			return Fill(ref hit, o, d, dist, n, radius);
		}

		// A ray does not hit the collider it starts in; a swept sphere overlapping at the start hits at distance 0.
		internal bool Fill(ref RaycastHit hit, Vector3 o, Vector3 d, float dist, Vector3 normal, float radius)
		{
			if (dist <= 0f && radius <= 0f) return false;
			hit._collider = this;
			hit.distance = dist;
			if (dist <= 0f) { hit.point = ClosestPoint(o); hit.normal = -d; }
			else { hit.normal = normal; hit.point = o + d * dist - normal * radius; }
			return true;
		}

		internal static float MaxAbs(Vector3 s) { return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
	}

	public partial class SphereCollider : Collider
	{
		private float _radius = 0.5f;
		public Vector3 center { get; set; }
		public float radius { get { return _radius; } set { _radius = value; } }

		internal override void Core(out Vector3 p0, out Vector3 p1, out float r)
		{
			p0 = p1 = transform.TransformPoint(center);
			r = _radius * MaxAbs(transform.lossyScale);
		}

		public override Bounds bounds
		{
			get { Vector3 p0, p1; float r; Core(out p0, out p1, out r); return new Bounds(p0, new Vector3(r, r, r) * 2f); }
		}
	}

	public partial class CapsuleCollider : Collider
	{
		private float _radius = 0.5f, _height = 2f;
		private int _direction = 1;
		public Vector3 center { get; set; }

		internal override void Core(out Vector3 p0, out Vector3 p1, out float r)
		{
			Vector3 s = transform.lossyScale;
			float sa = Mathf.Abs(_direction == 0 ? s.x : _direction == 1 ? s.y : s.z);
			float sr = _direction == 0 ? Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)) : _direction == 1 ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)) : Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
			r = _radius * sr;
			Vector3 axis = transform.rotation * (_direction == 0 ? Vector3.right : _direction == 1 ? Vector3.up : Vector3.forward);
			float half = Mathf.Max(_height * sa * 0.5f - r, 0f);
			Vector3 c = transform.TransformPoint(center);
			p0 = c - axis * half;
			p1 = c + axis * half;
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 p0, p1; float r;
				Core(out p0, out p1, out r);
				Bounds b = new Bounds(p0, Vector3.zero);
				b.Encapsulate(p1);
				b.Expand(r * 2f);
				return b;
			}
		}
	}

	public partial class BoxCollider : Collider
	{
		private Vector3 _size = Vector3.one;
		public Vector3 center { get; set; }
		public Vector3 size { get { return _size; } set { _size = value; } }
		public Vector3 extents { get { return _size * 0.5f; } set { _size = value * 2f; } }

		private void Box(out Vector3 c, out Vector3 ax, out Vector3 ay, out Vector3 az, out Vector3 e)
		{
			Quaternion q = transform.rotation;
			Vector3 s = transform.lossyScale;
			c = transform.TransformPoint(center);
			ax = q * Vector3.right; ay = q * Vector3.up; az = q * Vector3.forward;
			e = new Vector3(Mathf.Abs(_size.x * s.x), Mathf.Abs(_size.y * s.y), Mathf.Abs(_size.z * s.z)) * 0.5f;
		}

		internal override void Core(out Vector3 p0, out Vector3 p1, out float radius) { p0 = p1 = transform.TransformPoint(center); radius = 0f; }

		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 c, ax, ay, az, e;
			Box(out c, out ax, out ay, out az, out e);
			Vector3 d = p - c;
			return c + ax * Mathf.Clamp(Vector3.Dot(d, ax), -e.x, e.x) + ay * Mathf.Clamp(Vector3.Dot(d, ay), -e.y, e.y) + az * Mathf.Clamp(Vector3.Dot(d, az), -e.z, e.z);
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 c, ax, ay, az, e;
				Box(out c, out ax, out ay, out az, out e);
				Vector3 w = new Vector3(
					Mathf.Abs(ax.x) * e.x + Mathf.Abs(ay.x) * e.y + Mathf.Abs(az.x) * e.z,
					Mathf.Abs(ax.y) * e.x + Mathf.Abs(ay.y) * e.y + Mathf.Abs(az.y) * e.z,
					Mathf.Abs(ax.z) * e.x + Mathf.Abs(ay.z) * e.y + Mathf.Abs(az.z) * e.z);
				return new Bounds(c, w * 2f);
			}
		}

		internal override bool Cast(Vector3 o, Vector3 d, float radius, float maxDistance, out RaycastHit hit)
		{
			Vector3 c, ax, ay, az, e, n;
			float dist;
			Box(out c, out ax, out ay, out az, out e);
			hit = new RaycastHit();
			if (!Physics.RayBox(o, d, c, ax, ay, az, e + new Vector3(radius, radius, radius), out dist, out n) || dist > maxDistance) return false;
			return Fill(ref hit, o, d, dist, n, radius);
		}
	}

	public partial class Rigidbody : Component
	{
		private bool _useGravity = true, _detectCollisions = true;
		private float _mass = 1f, _angularDrag = 0.05f;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get { return _useGravity; } set { _useGravity = value; } }
		public float mass { get { return _mass; } set { _mass = value; } }
		public float drag { get; set; }
		public float angularDrag { get { return _angularDrag; } set { _angularDrag = value; } }
		public RigidbodyConstraints constraints { get; set; }
		public bool detectCollisions { get { return _detectCollisions; } set { _detectCollisions = value; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		public void MovePosition(Vector3 p) { transform.position = p; }

		internal void Integrate(float dt)
		{
			if (isKinematic) return;
			Vector3 v = velocity;
			if (_useGravity) v += Physics.gravity * dt;
			v *= Mathf.Clamp01(1f - drag * dt);
			RigidbodyConstraints c = constraints;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
			if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
			velocity = v;
			transform.position += v * dt;
		}
	}

	[Serializable]
	public struct JointSpring { }

	[Serializable]
	public struct JointLimits { }

	public partial class Joint : Component
	{
		private Vector3 _axis = Vector3.right, _connectedAnchor;
		private Rigidbody _connectedBody;
		/// Setting it keeps the anchor where it is now on that body, as Unity's auto-configured connected anchor.
		public Rigidbody connectedBody
		{
			get { return _connectedBody; }
			set { _connectedBody = value; if (value != null) _connectedAnchor = value.transform.InverseTransformPoint(transform.TransformPoint(anchor)); }
		}
		public Vector3 axis { get { return _axis; } set { _axis = value; } }
		public Vector3 anchor { get; set; }

		// Each fixed step, after the bodies moved: the jointed body is moved so its anchor is back on the connected
		// body, and takes that move into its velocity (it is carried along). No solver beyond that.
		internal void Follow(float dt)
		{
			Rigidbody body = rigidbody;
			if (body == null || body.isKinematic || _connectedBody == null) return;
			Vector3 move = _connectedBody.transform.TransformPoint(_connectedAnchor) - transform.TransformPoint(anchor);
			transform.position += move;
			body.velocity += move / dt;
		}
	}

	public partial class HingeJoint : Joint
	{
		public bool useLimits { get; set; }
		public JointLimits limits { get; set; }
		public bool useSpring { get; set; }
		public JointSpring spring { get; set; }
	}
}
