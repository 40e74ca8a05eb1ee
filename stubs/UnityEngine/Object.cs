// Stand-in for Unity's Object: null semantics of destroyed objects, Destroy at the end of the frame, Instantiate as a copy of what Unity serializes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal int id = ++nextId;
		internal bool destroyed, destroyQueued;
		string m_Name = "";

		public string name {
			get { Component c = this as Component; return c != null ? (c.gameObject != null ? c.gameObject.name : "") : m_Name; }
			set { Component c = this as Component; if (c != null) { if (c.gameObject != null) c.gameObject.name = value; } else m_Name = value; }
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			return xn || yn ? xn && yn : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static void Destroy(Object obj)
		{
			// There is no overload with a delay; Unity's Destroy can also take a time to wait
			// before destroying.
			if (IsNull(obj) || obj.destroyQueued) return;
			obj.destroyQueued = true;
			Engine.pendingDestroy.Add(obj);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (!go.InScene || !go.activeInHierarchy) continue;
				if (go is T) found.Add(go as T);
				foreach (Component c in go.components) if (c is T && !c.destroyed) found.Add(c as T);
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return Clone(original, null, false, null, Quaternion.identity); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Clone(original, parent, true, null, Quaternion.identity); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Clone(original, null, false, position, rotation); }

		static T Clone<T>(T original, Transform parent, bool setParent, Vector3? position, Quaternion rotation) where T : Object
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original is GameObject ? original as GameObject : original is Component ? (original as Component).gameObject : null;
			if (src == null) {
				// An object with no GameObject is copied shallowly: arrays, lists and other
				// references in its fields are shared with the original, while Unity's Instantiate
				// copies their serialized data.
				Object copy = (Object)original.MemberwiseClone();
				copy.id = ++nextId;
				copy.destroyQueued = false;
				copy.name = original.name + "(Clone)";
				return (T)copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CopyTree(src, map, pairs);
			root.name = src.name + "(Clone)";
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			if (setParent) root.transform.SetParent(parent, false);
			if (position.HasValue) {
				root.transform.position = position.Value;
				root.transform.rotation = rotation;
			}
			foreach (var p in pairs) Engine.QueueAwake(p.Value);
			Engine.FlushAwake();
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(src.name);
			if (src.transform is RectTransform) go.AddComponent<RectTransform>();
			go.tag = src.tag;
			go.layer = src.layer;
			go.active = src.activeSelf;
			Transform st = src.transform, t = go.transform;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			map[src] = go;
			map[st] = t;
			pairs.Add(new KeyValuePair<Component, Component>(st, t));
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObject = go;
				go.components.Add(nc);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in st.children.ToArray()) {
				if (child.gameObject.destroyed) continue;
				GameObject cc = CopyTree(child.gameObject, map, pairs);
				cc.transform.parentRaw = t;
				t.children.Add(cc.transform);
			}
			return go;
		}

		// Engine components keep all their state; game scripts copy what Unity serializes (public or [SerializeField] fields of serializable types).
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Transform) && t != typeof(object); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
					if (!engine && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !Serialized(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
				}
			}
		}

		static bool Serialized(Type t)
		{
			// A jagged array or a list of lists counts as serialized here, though Unity does not
			// serialize nested collections.
			if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType || t.Assembly == typeof(object).Assembly) return false;
			return t.Assembly == typeof(Object).Assembly ? t.IsValueType : t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			Type t = v.GetType();
			if (t.IsArray) {
				var a = (Array)v;
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth));
				return nl;
			}
			// A null field of a [Serializable] class stays null here, and values past depth 7 are
			// shared rather than copied; Unity gives such a null field a new instance and stops at
			// its own depth limit.
			if (t.Assembly == typeof(Object).Assembly || t.Assembly == typeof(object).Assembly || depth > 7 || !t.IsDefined(typeof(SerializableAttribute), false)) return v;
			object n = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (f.IsDefined(typeof(NonSerializedAttribute), false) || !Serialized(f.FieldType)) continue;
				f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
			}
			return n;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
