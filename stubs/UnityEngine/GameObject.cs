// Stand-in for Unity's GameObject: components, activity through the hierarchy, tags, lookup by name or tag, and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, asset;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.gameObject = this;
			this.components.Add(m_Transform);
			Engine.objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy {
			get {
				for (Transform t = m_Transform; t != null; t = t.parentRaw) if (!t.gameObject.active) return false;
				return true;
			}
		}

		// Out of the scene: a prefab asset or anything under one.
		internal bool InScene {
			get {
				if (destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.parentRaw) if (t.gameObject.asset) return false;
				return true;
			}
		}

		/// <summary>
		/// Turning an object off only clears its flag: no OnDisable reaches its components, where
		/// Unity sends one.
		/// </summary>
		public void SetActive(bool value)
		{
			active = value;
			if (value) Engine.FlushAwake();
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in rc.types)
					if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
			if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) UseRectTransform();
			if (typeof(Transform).IsAssignableFrom(type)) return m_Transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			c.Added();
			Engine.QueueAwake(c);
			Engine.FlushAwake();
			return c;
		}

		// As in Unity, a RectTransform takes the place of the Transform.
		void UseRectTransform()
		{
			Transform old = m_Transform;
			var rt = new RectTransform();
			rt.gameObject = this;
			rt.lp = old.lp; rt.lr = old.lr; rt.ls = old.ls;
			rt.parentRaw = old.parentRaw;
			if (rt.parentRaw != null) rt.parentRaw.children[rt.parentRaw.children.IndexOf(old)] = rt;
			foreach (Transform c in old.children) { c.parentRaw = rt; rt.children.Add(c); }
			components[components.IndexOf(old)] = rt;
			m_Transform = rt;
			old.destroyed = true;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components) if (!c.destroyed && c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		// Includes this object; descendants that are inactive are skipped unless includeInactive.
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, list, includeInactive, true);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> list, bool includeInactive, bool root)
		{
			if (go.destroyed || (!root && !includeInactive && !go.active)) return;
			foreach (Component c in go.components) if (!c.destroyed && c is T) list.Add((T)(object)c);
			foreach (Transform child in go.m_Transform.children) Collect(child.gameObject, list, includeInactive, false);
		}

		/// <summary>
		/// Only an exact whole-name match counts; Unity also reads a name containing '/' as a path
		/// through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) { return First(go => go.name == name); }
		public static GameObject FindWithTag(string tag) { return First(go => go.tag == tag); }

		static GameObject First(Predicate<GameObject> match)
		{
			foreach (GameObject go in Engine.objects) if (go.InScene && go.activeInHierarchy && match(go)) return go;
			return null;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver, false); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver, true); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value, options, true); }

		void SendMessage(string methodName, object value, SendMessageOptions options, bool hasValue)
		{
			if (!Engine.Send(this, methodName, value, hasValue, true) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
