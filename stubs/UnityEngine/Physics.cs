// Stand-in for Unity's physics: bodies move by velocity with gravity to y = 0 and drag, colliders are world-aligned boxes, overlaps that begin send the messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		static readonly HashSet<long> ignored = new HashSet<long>();
		static HashSet<long> contacts = new HashSet<long>();

		static long Key(Collider a, Collider b)
		{
			int x = Math.Min(a.id, b.id), y = Math.Max(a.id, b.id);
			return ((long)x << 32) | (uint)y;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore) ignored.Add(Key(collider1, collider2));
			else ignored.Remove(Key(collider1, collider2));
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		// The nearest box the ray enters (a box holding the origin is not hit), as Unity does.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			Vector3 d = direction.normalized;
			if (d.sqrMagnitude == 0f) return false;
			bool found = false;
			foreach (Collider c in Colliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float t;
				Vector3 n;
				if (!Enter(origin, d, c.bounds, out t, out n) || t > maxDistance) continue;
				maxDistance = t;
				found = true;
				hitInfo.collider = c;
				hitInfo.distance = t;
				hitInfo.point = origin + d * t;
				hitInfo.normal = n;
			}
			return found;
		}

		static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		static bool Enter(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 normal)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			int axis = -1;
			normal = Vector3.zero;
			t = 0f;
			for (int i = 0; i < 3; i++) {
				float oi = Axis(o, i), di = Axis(d, i), lo = Axis(b.min, i), hi = Axis(b.max, i);
				if (Math.Abs(di) < 1e-9f) {
					if (oi < lo || oi > hi) return false;
					continue;
				}
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > near) { near = t1; axis = i; }
				far = Math.Min(far, t2);
			}
			if (axis < 0 || near < 0f || near > far) return false;
			t = near;
			float sign = Axis(d, axis) > 0f ? -1f : 1f;
			normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
			return true;
		}

		static List<Collider> Colliders()
		{
			List<Collider> list = Engine.SceneComponents<Collider>();
			list.RemoveAll(c => !c.enabled || c is WheelCollider);
			return list;
		}

		// The velocity a body moves with: its own, or its parent body's while it is carried.
		internal static Vector3 Velocity(Rigidbody body)
		{
			if (body == null) return Vector3.zero;
			Rigidbody carrier = body.Carrier();
			return carrier != null ? Velocity(carrier) : body.velocity;
		}

		internal static void Simulate(float dt)
		{
			foreach (SpringJoint j in Engine.SceneComponents<SpringJoint>()) j.Pull(dt);
			foreach (Rigidbody b in Engine.SceneComponents<Rigidbody>()) b.Integrate(dt);

			List<Collider> cols = Colliders();
			int n = cols.Count;
			var boxes = new Bounds[n];
			var bodies = new Rigidbody[n];
			for (int i = 0; i < n; i++) {
				boxes[i] = cols[i].bounds;
				bodies[i] = cols[i].attachedRigidbody;
			}
			var now = new HashSet<long>();
			var begun = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < n; i++) {
				for (int j = i + 1; j < n; j++) {
					Rigidbody a = bodies[i], b = bodies[j];
					if (a == b || !Overlap(boxes[i], boxes[j])) continue;
					bool trigger = cols[i].isTrigger || cols[j].isTrigger;
					// Unlike Unity, where a trigger fires only if one of the two has a Rigidbody,
					// a trigger overlapping a collider with no body still gets OnTriggerEnter
					// here; non-trigger pairs need a body that moves.
					if (!trigger && !Moves(a) && !Moves(b)) continue;
					if (Together(a, b)) continue;
					long key = Key(cols[i], cols[j]);
					if (ignored.Contains(key)) continue;
					now.Add(key);
					if (!contacts.Contains(key)) begun.Add(new KeyValuePair<Collider, Collider>(cols[i], cols[j]));
				}
			}
			// Only the start of an overlap is reported: there are no Stay or Exit messages, and
			// overlapping bodies are never pushed apart, unlike Unity.
			contacts = now;
			foreach (var p in begun) Begin(p.Key, p.Value);
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 al = a.min, ah = a.max, bl = b.min, bh = b.max;
			return al.x < bh.x && ah.x > bl.x && al.y < bh.y && ah.y > bl.y && al.z < bh.z && ah.z > bl.z;
		}

		static bool Moves(Rigidbody b) { return b != null && !b.isKinematic; }

		// Bodies joined by a joint, or one carried by the other, do not collide.
		static bool Together(Rigidbody a, Rigidbody b)
		{
			if (a == null || b == null) return false;
			foreach (Joint j in a.GetComponents<Joint>()) if (!j.broken && j.connectedBody == b) return true;
			foreach (Joint j in b.GetComponents<Joint>()) if (!j.broken && j.connectedBody == a) return true;
			for (Rigidbody c = a.Carrier(); c != null; c = c.Carrier()) if (c == b) return true;
			for (Rigidbody c = b.Carrier(); c != null; c = c.Carrier()) if (c == a) return true;
			return false;
		}

		static void Begin(Collider a, Collider b)
		{
			Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
			if (a.isTrigger || b.isTrigger) {
				Tell(a, "OnTriggerEnter", b);
				Tell(b, "OnTriggerEnter", a);
				return;
			}
			Vector3 rel = Velocity(ra) - Velocity(rb);
			Tell(a, "OnCollisionEnter", new Collision(b, rel));
			Tell(b, "OnCollisionEnter", new Collision(a, rel * -1f));
			Break(ra, rel);
			Break(rb, rel);
		}

		static void Tell(Collider self, string message, object arg)
		{
			Engine.Send(self.gameObject, message, arg, true, false);
			Rigidbody body = self.attachedRigidbody;
			if (body != null && body.gameObject != self.gameObject) Engine.Send(body.gameObject, message, arg, true, false);
		}

		/// <summary>
		/// A joint breaks only when a collision begins, taking relative speed times this body's
		/// mass as the force, and OnJointBreak gets the breakForce threshold; Unity breaks a joint
		/// whenever the force it carries exceeds breakForce and passes the force that broke it.
		/// </summary>
		static void Break(Rigidbody body, Vector3 rel)
		{
			if (body == null) return;
			float force = rel.magnitude * body.mass;
			foreach (Joint j in body.GetComponents<Joint>()) {
				if (j.broken || j.breakForce >= force) continue;
				j.broken = true;
				Engine.Send(body.gameObject, "OnJointBreak", j.breakForce, true, false);
				Object.Destroy(j);
			}
		}

		internal static void ClearContacts() { contacts.Clear(); }

		internal static void Reset()
		{
			gravity = new Vector3(0f, -9.81f, 0f);
			ignored.Clear();
			contacts.Clear();
		}
	}

	public class Collision
	{
		internal Collision(Collider other, Vector3 relativeVelocity)
		{
			collider = other;
			this.relativeVelocity = relativeVelocity;
		}

		public Collider collider { get; private set; }
		public Vector3 relativeVelocity { get; private set; }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
		public Transform transform { get { return gameObject.transform; } }
	}

	public class Rigidbody : Component
	{
		[NonSerialized] Vector3 force;

		public Vector3 velocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool freezeRotation { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 centerOfMass { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			switch (mode) {
				case ForceMode.Force: this.force += force; break;
				case ForceMode.Acceleration: this.force += force * mass; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		// The nearest body above this one: while there is one, this body moves with it.
		internal Rigidbody Carrier()
		{
			Transform t = transform;
			for (t = t != null ? t.parentRaw : null; t != null; t = t.parentRaw) {
				Rigidbody b = t.GetComponent<Rigidbody>();
				if (b != null) return b;
			}
			return null;
		}

		internal bool Free { get { return !isKinematic && gameObject != null && Carrier() == null; } }

		/// <summary>
		/// Rotation is never integrated: there is no angular velocity, so angularDrag,
		/// freezeRotation, centerOfMass and the rotation constraints have no effect, unlike in
		/// Unity.
		/// </summary>
		internal void Integrate(float dt)
		{
			Vector3 f = force;
			force = Vector3.zero;
			if (!Free) return;
			Vector3 v = velocity + f * (dt / mass);
			if (useGravity) v += Physics.gravity * dt;
			v *= Math.Max(0f, 1f - drag * dt);
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
			Vector3 p = transform.position;
			float floor = Math.Min(p.y, 0f);
			p += v * dt;
			if (useGravity && p.y < floor) {
				p.y = floor;
				if (v.y < 0f) v.y = 0f;
			}
			velocity = v;
			transform.position = p;
		}
	}

	public class PhysicMaterial : Object
	{
		public float dynamicFriction { get; set; } = 0.6f;
		public float staticFriction { get; set; } = 0.6f;

		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	public class Collider : Component
	{
		PhysicMaterial m_Material;
		[NonSerialized] bool instanced;

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// As in Unity, material gives this collider its own copy of the shared one.
		public PhysicMaterial material {
			get {
				if (!instanced) {
					PhysicMaterial m = new PhysicMaterial(m_Material != null ? m_Material.name + " (Instance)" : "Default (Instance)");
					if (m_Material != null) { m.dynamicFriction = m_Material.dynamicFriction; m.staticFriction = m_Material.staticFriction; }
					m_Material = m;
					instanced = true;
				}
				return m_Material;
			}
			set { m_Material = value; instanced = true; }
		}

		public Bounds bounds { get { return Box(); } }

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parentRaw) {
					Rigidbody b = t.GetComponent<Rigidbody>();
					if (b != null) return b;
				}
				return null;
			}
		}

		// Any collider but a box takes its renderer's box.
		internal virtual Bounds Box()
		{
			Renderer r = GetComponent<Renderer>();
			return r != null ? r.bounds : new Bounds(transform.position, Vector3.zero);
		}

		// A box of local center and size, turned and scaled by the transform, then made world-aligned.
		internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 s = t.lossyScale;
			Quaternion r = t.rotation;
			Vector3 ax = r * new Vector3(size.x * s.x * 0.5f, 0f, 0f), ay = r * new Vector3(0f, size.y * s.y * 0.5f, 0f), az = r * new Vector3(0f, 0f, size.z * s.z * 0.5f);
			var e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(t.TransformPoint(center), e * 2f);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// As in Unity, a box added at run time fits the mesh.
		internal override void Added()
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf != null && mf.mesh != null) {
				center = mf.mesh.bounds.center;
				size = mf.mesh.bounds.size;
			}
		}

		internal override Bounds Box() { return WorldBox(transform, center, size); }
	}

	public class MeshCollider : Collider { }

	// Not a box: a wheel is on the ground when the plane y = 0 is within its radius and suspension.
	public class WheelCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public float suspensionDistance { get; set; } = 0.3f;
		public float steerAngle { get; set; }

		// sidewaysSlip: the body's speed across the wheel, in m/s.
		public bool GetGroundHit(out WheelHit hit)
		{
			hit = new WheelHit();
			Rigidbody body = attachedRigidbody;
			if (!enabled || body == null || transform.position.y > radius + suspensionDistance) return false;
			Vector3 across = transform.rotation * (Quaternion.Euler(0f, steerAngle, 0f) * Vector3.right);
			Vector3 v = Physics.Velocity(body);
			hit.sidewaysSlip = Vector3.Dot(v, across);
			return true;
		}
	}

	[RequireComponent(typeof(Rigidbody))]
	public class Joint : Component
	{
		[NonSerialized] internal bool broken;

		public Rigidbody connectedBody { get; set; }
		public Vector3 anchor { get; set; }
		public Vector3 connectedAnchor { get; set; }
		public Vector3 axis { get; set; } = Vector3.right;
		public float breakForce { get; set; } = float.PositiveInfinity;
		public float breakTorque { get; set; } = float.PositiveInfinity;
	}

	/// <summary>
	/// FixedJoint, HingeJoint and ConfigurableJoint hold nothing together here: their limits, drive
	/// and motion settings are ignored, and they only keep the two bodies from colliding and can
	/// break; in Unity they constrain the bodies.
	/// </summary>
	public class FixedJoint : Joint { }

	public class HingeJoint : Joint
	{
		public JointLimits limits { get; set; }
	}

	public class ConfigurableJoint : Joint
	{
		public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
		public JointDrive zDrive { get; set; }
		public SoftJointLimit linearLimit { get; set; }
	}

	public class SpringJoint : Joint
	{
		public float spring { get; set; } = 2f;
		public float damper { get; set; } = 0.2f;

		// Pulls the connected body toward this joint's body (or this body toward it when the connected one cannot move);
		// the damper acts on their relative velocity, taken implicitly so that a stiff damper stays stable.
		internal void Pull(float dt)
		{
			Rigidbody own = GetComponent<Rigidbody>(), other = connectedBody;
			if (broken || own == null || other == null || other.gameObject == null || !other.gameObject.activeInHierarchy) return;
			Rigidbody mover = other.Free ? other : own.Free ? own : null;
			if (mover == null) return;
			Rigidbody anchorBody = mover == other ? own : other;
			Vector3 d = anchorBody.transform.position - mover.transform.position;
			Vector3 va = Physics.Velocity(anchorBody);
			Vector3 rel = (mover.velocity - va + d * (spring / mover.mass * dt)) / (1f + damper / mover.mass * dt);
			mover.velocity = va + rel;
		}
	}
}
