// Stand-in-only driver (no Unity counterpart): the host and the tests run frames, scenes, assets and input through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		internal static int pendingLoad = -1;
		internal static int frameCount;
		static readonly List<Component> pendingAwake = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Timer> invokes = new List<Timer>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static bool live;
		static int building;

		class Timer { public MonoBehaviour owner; public string name; public float due; }

		public static bool QuitRequested { get; internal set; }

		public static void Reset()
		{
			objects.Clear(); pendingDestroy.Clear(); assets.Clear(); pendingAwake.Clear();
			coroutines.Clear(); invokes.Clear(); scenes.Clear();
			pendingLoad = -1;
			frameCount = 0;
			QuitRequested = false;
			Time.Reset(); Input.Reset(); Application.Reset(); Screen.Reset(); SystemInfo.Reset();
			PlayerPrefs.Reset(); Resources.Reset(); Physics.Reset(); RenderSettings.Reset();
			AudioListener.pause = false;
			RenderTexture.active = null;
			Social.ResetState();
			Random.InitState(new System.Random().Next());
		}

		public static void RegisterScene(int buildIndex, Action builder) { scenes[buildIndex] = builder; }

		public static void RegisterAsset(string resourcesPath, Object asset)
		{
			assets[resourcesPath] = asset;
			if (asset is GameObject) MakeAsset((GameObject)asset);
		}

		public static GameObject MakeAsset(GameObject go)
		{
			go.asset = true;
			return go;
		}

		public static void LoadScene(int index) { Load(index); }

		public static void KeyDown(string unityKeyName) { Input.keysDown.Add(unityKeyName.ToLowerInvariant()); }
		public static void KeyHeld(string unityKeyName) { Input.keysHeld.Add(unityKeyName.ToLowerInvariant()); }
		public static void Click(Vector2 screenPoint) { Input.click = screenPoint; }
		public static void Tap(Vector2 screenPoint) { Input.taps.Add(screenPoint); Input.click = screenPoint; }

		// One frame of 1/60 s in the order DESIGN.md gives.
		public static void Frame()
		{
			bool was = live;
			live = true;
			try {
				frameCount++;
				// Time moves by exactly 1/60 s each frame whatever the wall clock or
				// Application.targetFrameRate, whereas Unity measures the real time between
				// frames.
				Time.Advance(1f / 60f);
				Input.BeginFrame();
				FlushAwake();
				RunStarts();
				FixedSteps();
				Broadcast("Update");
				RunInvokes();
				RunCoroutines(false);
				RunStarts();
				Broadcast("LateUpdate");
				foreach (AudioSource a in SceneComponents<AudioSource>()) a.Tick(Time.unscaledDeltaTime);
				// OnGUI is sent once per frame here; Unity sends it at least twice per frame, once
				// for layout and once for repaint, plus once per input event.
				Broadcast("OnGUI");
				RunCoroutines(true);
				ProcessDestroys();
				if (pendingLoad >= 0) {
					int i = pendingLoad;
					pendingLoad = -1;
					Load(i);
				}
			} finally {
				live = was;
				Time.inFixed = false;
			}
		}

		// While physics is paused (fixedDeltaTime = float.MaxValue) fixed time keeps up with time, so no burst of steps follows.
		static void FixedSteps()
		{
			float dt = Time.fixedDeltaTime;
			if (Time.fixedTimeRaw + dt > Time.time + 1f) Time.fixedTimeRaw = Time.time;
			while (dt > 0f && Time.fixedTimeRaw + dt <= Time.time) {
				Time.fixedTimeRaw += dt;
				Time.inFixed = true;
				Broadcast("FixedUpdate");
				Physics.Simulate(dt);
				Time.inFixed = false;
				RunStarts();
				dt = Time.fixedDeltaTime;
			}
		}

		static void Load(int index)
		{
			Action builder;
			if (!scenes.TryGetValue(index, out builder)) {
				Debug.LogError("Scene " + index + " couldn't be loaded: no builder is registered for it.");
				return;
			}
			foreach (GameObject go in objects.ToArray())
				if (go.InScene && go.transform.parentRaw == null) DestroyNow(go);
			objects.RemoveAll(g => g.destroyed);
			pendingDestroy.RemoveAll(o => o.destroyed);
			// Every coroutine and pending Invoke is dropped at a scene load, even those of objects
			// that survive it, whereas in Unity they keep running on objects that outlive the
			// load.
			coroutines.Clear();
			invokes.Clear();
			Physics.ClearContacts();
			Application.loadedLevel = index;
			bool was = live;
			building++;
			try {
				builder();
			} finally {
				building--;
			}
			live = true;
			try {
				FlushAwake();
			} finally {
				live = was;
			}
		}

		// Awake runs at once for objects made while the engine runs, and waits for the end of a scene builder
		// (or for the next frame, for objects the host or a test makes) so that their fields are wired first.
		internal static void QueueAwake(Component c) { pendingAwake.Add(c); }

		internal static void FlushAwake()
		{
			if (!live || building > 0) return;
			for (int i = 0; i < pendingAwake.Count;) {
				Component c = pendingAwake[i];
				GameObject go = c.gameObject;
				if (c.destroyed || c.awoken || go == null || !go.InScene) {
					pendingAwake.RemoveAt(i);
					continue;
				}
				if (!go.activeInHierarchy) {
					i++;
					continue;
				}
				pendingAwake.RemoveAt(i);
				c.awoken = true;
				c.Awoken();
				// Only Awake is sent; Unity follows the Awake of an enabled behaviour with
				// OnEnable, which this loop never calls.
				if (c is MonoBehaviour) Call((MonoBehaviour)c, "Awake", null, false);
				i = 0;
			}
		}

		internal static List<T> SceneComponents<T>() where T : Component
		{
			var list = new List<T>();
			foreach (GameObject go in objects)
				if (go.InScene && go.activeInHierarchy)
					foreach (Component c in go.components) if (c is T && !c.destroyed) list.Add((T)c);
			return list;
		}

		// As in Unity, a component already given to Destroy (itself or an object above it) gets no Start.
		static void RunStarts()
		{
			foreach (MonoBehaviour mb in SceneComponents<MonoBehaviour>())
				if (mb.awoken && !mb.started && mb.isActiveAndEnabled && !Doomed(mb)) {
					mb.started = true;
					Call(mb, "Start", null, false);
				}
		}

		static bool Doomed(Component c)
		{
			if (c.destroyed || c.destroyQueued) return true;
			for (Transform t = c.transform; t != null; t = t.parentRaw) if (t.gameObject.destroyQueued) return true;
			return false;
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in SceneComponents<MonoBehaviour>())
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, message, null, false);
		}

		// Messages to the MonoBehaviours of one object (all of them for SendMessage, enabled ones for engine messages).
		internal static bool Send(GameObject go, string message, object arg, bool hasArg, bool evenDisabled)
		{
			if (go == null || !go.InScene || !go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && (evenDisabled || mb.enabled) && Call(mb, message, arg, hasArg)) any = true;
			}
			return any;
		}

		internal static bool Call(MonoBehaviour mb, string name, object arg, bool hasArg)
		{
			MethodInfo m = Method(mb.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1) {
				Type pt = ps[0].ParameterType;
				args = new[] { hasArg ? arg : pt.IsValueType ? Activator.CreateInstance(pt) : null };
			}
			try {
				var routine = m.Invoke(mb, args) as IEnumerator;
				if (routine != null) mb.StartCoroutine(routine);
			} catch (TargetInvocationException e) {
				Report(e.InnerException, mb, name);
			} catch (ArgumentException e) {
				Report(e, mb, name);
			}
			return true;
		}

		static MethodInfo Method(Type type, string name)
		{
			MethodInfo found;
			if (methods.TryGetValue((type, name), out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) {
						found = mi;
						break;
					}
			methods[(type, name)] = found;
			return found;
		}

		// As in Unity, an exception in a script is logged and the frame goes on.
		static void Report(Exception e, MonoBehaviour mb, string where)
		{
			Console.Error.WriteLine("Exception in " + mb.GetType().Name + "." + where + ": " + e);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == owner && co.stack.Contains(routine)) co.done = true;
		}

		static void Step(Coroutine co)
		{
			co.steppedFrame = frameCount;
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Report(e, co.owner, "coroutine");
					co.done = true;
					return;
				}
				if (!more) {
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) {
					co.stack.Push((IEnumerator)y);
					continue;
				}
				co.wait = y;
				if (y is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				GameObject go = co.owner.gameObject;
				if (co.owner.destroyed || go == null || !go.activeInHierarchy) {
					co.done = true;
					continue;
				}
				bool ready;
				if (endOfFrame || co.wait is WaitForEndOfFrame) ready = endOfFrame && co.wait is WaitForEndOfFrame;
				else if (co.steppedFrame == frameCount) ready = false;
				else if (co.wait is WaitForSeconds) ready = Time.time >= co.resumeAt;
				else if (co.wait is Coroutine) ready = ((Coroutine)co.wait).done;
				else ready = true;
				if (ready) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void Invoke(MonoBehaviour owner, string name, float delay)
		{
			invokes.Add(new Timer { owner = owner, name = name, due = Time.time + delay });
		}

		static void RunInvokes()
		{
			foreach (Timer t in invokes.ToArray()) {
				if (t.owner.destroyed) invokes.Remove(t);
				else if (Time.time >= t.due) {
					invokes.Remove(t);
					if (!Call(t.owner, t.name, null, false)) Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.name + " couldn't be called.");
				}
			}
		}

		static void ProcessDestroys()
		{
			while (pendingDestroy.Count > 0) {
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			objects.RemoveAll(g => g.destroyed);
		}

		// OnDestroy goes to the MonoBehaviours that had their Awake.
		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			var go = o as GameObject;
			var c = o as Component;
			if (go != null) {
				foreach (Component k in go.components.ToArray()) if (!(k is Transform)) DestroyNow(k);
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				go.destroyed = go.transform.destroyed = true;
				Transform p = go.transform.parentRaw;
				if (p != null) p.children.Remove(go.transform);
			} else if (c != null) {
				if (c is Transform) return;
				var mb = c as MonoBehaviour;
				// Only OnDestroy is sent; Unity first sends OnDisable to a behaviour that is
				// enabled and active when it is destroyed.
				if (mb != null && mb.awoken) Call(mb, "OnDestroy", null, false);
				c.destroyed = true;
				if (c.gameObject != null) c.gameObject.components.Remove(c);
			} else {
				o.destroyed = true;
			}
		}
	}
}
