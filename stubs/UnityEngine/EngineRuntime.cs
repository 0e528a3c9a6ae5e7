// Part of the engine stand-in: what Unity's player does around the scripts. It keeps the live
// objects, loads scenes from the table that the host registers, fills a scene's unset
// serialized fields with blank placeholders, runs the frame loop (Start, FixedUpdate, Update,
// coroutines, Invoke, LateUpdate, end of frame, Destroy) and delivers input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class EngineRuntime
	{
		/// <summary>One frame's length in seconds: the loop does not read the wall clock.</summary>
		public const float FrameStep = 1f / 30f;

		class SceneDef
		{
			public string name;
			public int index;
			public Action build;
		}

		class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public float time;
		}

		class PendingDestroy
		{
			public Object target;
			public float time;
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
		static readonly List<SceneDef> scenes = new List<SceneDef>();
		static readonly List<Component> pendingAwake = new List<Component>();
		static readonly List<Component> tableComponents = new List<Component>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
		static SceneDef pendingScene;
		static SceneDef currentScene;
		static int deferDepth;
		static int frameCount;

		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

		/// <summary>What a prefab file holds, keyed by its Resources path: each wires the blank prefab that Resources.Load gives.</summary>
		public static readonly Dictionary<string, Action<GameObject>> Prefabs = new Dictionary<string, Action<GameObject>>();

		/// <summary>Lengths of placeholder arrays and lists, keyed "Type.field".</summary>
		public static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int>();

		/// <summary>Exceptions thrown by scripts: logged as Unity does, and kept here.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		/// <summary>Raised once a frame after Update, for libraries whose callbacks run on the loop.</summary>
		internal static event Action Tick;

		public static bool QuitRequested { get; internal set; }

		public static string SceneName { get { return currentScene?.name ?? string.Empty; } }

		public static int SceneIndex { get { return currentScene?.index ?? -1; } }

		// ---------------------------------------------------------------- scenes

		public static void RegisterScene(string name, int buildIndex, Action build)
		{
			scenes.RemoveAll(s => s.name == name || s.index == buildIndex);
			scenes.Add(new SceneDef { name = name, index = buildIndex, build = build });
		}

		/// <summary>Asks for a scene by name; it is loaded at the start of the next frame.</summary>
		public static void LoadScene(string name)
		{
			RequestScene(scenes.FirstOrDefault(s => s.name == name), name);
		}

		public static void LoadScene(int buildIndex)
		{
			RequestScene(scenes.FirstOrDefault(s => s.index == buildIndex), "#" + buildIndex);
		}

		static void RequestScene(SceneDef def, string asked)
		{
			if (def == null) {
				Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			pendingScene = def;
		}

		static void DoLoadScene(SceneDef def)
		{
			foreach (GameObject root in Roots().ToList()) {
				if (!root.keptOnLoad) DestroyNow(root);
			}
			currentScene = def;
			deferDepth++;
			int first = components.Count;
			def.build();
			tableComponents.Clear();
			tableComponents.AddRange(components.Skip(first));
			foreach (Component c in tableComponents.ToList()) FillSerializedFields(c, 0);
			deferDepth--;
			FlushAwake();
		}

		// ---------------------------------------------------------------- the frame loop

		public static void PressKey(KeyCode key)
		{
			nextKeys.Add(key);
		}

		/// <summary>Runs one frame, in Unity's order.</summary>
		public static void Frame()
		{
			if (frameCount > 0) Time.Advance();
			frameCount++;
			if (pendingScene != null) {
				SceneDef def = pendingScene;
				pendingScene = null;
				DoLoadScene(def);
			}
			keysUp.Clear();
			keysUp.UnionWith(nextKeys);
			nextKeys.Clear();

			foreach (MonoBehaviour b in Live()) {
				if (!b.started && b.awoken && b.isActiveAndEnabled) {
					b.started = true;
					if (Call(b, "Start") is IEnumerator routine) StartCoroutine(b, routine, null);
				}
			}
			// FixedUpdate runs exactly once per frame here, just before Update, while Unity runs
			// it on its own fixed timestep, so zero or several times in one frame.
			foreach (MonoBehaviour b in Live()) {
				if (b.started && b.isActiveAndEnabled) Call(b, "FixedUpdate");
			}
			foreach (MonoBehaviour b in Live()) {
				if (b.started && b.isActiveAndEnabled) Call(b, "Update");
			}
			try {
				Tick?.Invoke();
			} catch (Exception e) {
				Report(e);
			}
			RunInvocations();
			ResumeCoroutines(false);
			foreach (MonoBehaviour b in Live()) {
				if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
			}
			// Unity resumes WaitForEndOfFrame after the frame is rendered; nothing is drawn here,
			// so these coroutines resume right after LateUpdate, ahead of the frame's pending
			// destroys.
			ResumeCoroutines(true);
			RunDestroys();
			coroutines.RemoveAll(c => c.done);
			keysUp.Clear();
		}

		static List<MonoBehaviour> Live()
		{
			return components.OfType<MonoBehaviour>().ToList();
		}

		// ---------------------------------------------------------------- objects

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		public static IEnumerable<GameObject> Roots()
		{
			return objects.Where(g => !g.destroyed && g.transform.parent == null).ToList();
		}

		internal static IEnumerable<GameObject> AllObjects()
		{
			return objects.Where(g => !g.destroyed).ToList();
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (type == typeof(GameObject)) return AllObjects().Where(g => g.activeInHierarchy).Cast<Object>();
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).Cast<Object>().ToList();
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			Component c = CreateComponent(go, type);
			Awaken(c);
			return c;
		}

		static Component CreateComponent(GameObject go, Type type)
		{
			if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.Attach(go);
			go.components.Add(c);
			if (!go.isAsset) components.Add(c);
			return c;
		}

		internal static Component AddPlaceholderComponent(GameObject go, Type type)
		{
			deferDepth++;
			Component c = CreateComponent(go, type);
			FillSerializedFields(c, 0);
			deferDepth--;
			Awaken(c);
			FlushAwake();
			return c;
		}

		/// <summary>A blank GameObject standing for a prefab or scene object that is not written.</summary>
		internal static GameObject NewPlaceholder(string name, Transform parent)
		{
			GameObject go = new GameObject(name, parent != null && parent.gameObject.isAsset) { isPlaceholder = true };
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		/// <summary>A blank asset: a placeholder prefab outside the scene, or a Sprite, Texture...</summary>
		internal static Object BlankAsset(Type type, string name)
		{
			if (type == typeof(GameObject) || type == typeof(Object)) return new GameObject(name, true) { isPlaceholder = true };
			if (typeof(Component).IsAssignableFrom(type)) {
				GameObject go = new GameObject(name, true) { isPlaceholder = true };
				return go.GetComponent(type);
			}
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour b) || b.awoken) return;
			if (deferDepth > 0) {
				pendingAwake.Add(c);
				return;
			}
			if (b.destroyed || !b.gameObject.activeInHierarchy) return;
			b.awoken = true;
			Call(b, "Awake");
			if (b.enabledField && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		static void FlushAwake()
		{
			if (deferDepth > 0) return;
			List<Component> list = pendingAwake.ToList();
			pendingAwake.Clear();
			foreach (Component c in list) Awaken(c);
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (go.isAsset) return;
			if (nowActive) {
				foreach (GameObject g in Subtree(go, true)) {
					foreach (Component c in g.components.ToList()) {
						if (!(c is MonoBehaviour b)) continue;
						if (!b.awoken) Awaken(b);
						else if (b.enabledField && g.activeInHierarchy) Call(b, "OnEnable");
					}
				}
			} else {
				foreach (GameObject g in Subtree(go, true)) {
					foreach (Component c in g.components.ToList()) {
						if (!(c is MonoBehaviour b) || !b.awoken) continue;
						if (b.enabledField) Call(b, "OnDisable");
						StopCoroutines(b, co => true);
					}
				}
			}
		}

		/// <summary>The object and those below it whose own active flag is set.</summary>
		static List<GameObject> Subtree(GameObject go, bool activeSelfOnly)
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(go, activeSelfOnly, list);
			return list;
		}

		static void AddSubtree(GameObject go, bool activeSelfOnly, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform t in go.transform.children.ToList()) {
				if (!activeSelfOnly || t.gameObject.activeSelfField) AddSubtree(t.gameObject, activeSelfOnly, list);
			}
		}

		// ---------------------------------------------------------------- placeholders

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (IsSerialized(f)) yield return f;
				}
			}
		}

		static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		/// <summary>
		/// Gives a component what a scene's deserialization would: strings, lists and arrays that
		/// are unset become empty, and every engine object the scene left null a blank placeholder.
		/// </summary>
		static void FillSerializedFields(Component c, int depth)
		{
			// Unlike Unity, placeholders made for a component's fields are filled in turn, down to
			// six levels below the first, and engine components are never filled.
			if (IsEngineType(c.GetType()) || depth > 6) return;
			foreach (FieldInfo f in SerializedFields(c.GetType())) {
				if (f.IsDefined(typeof(HideInInspector), false)) continue;
				Type ft = f.FieldType;
				object value = f.GetValue(c);
				string key = c.GetType().Name + "." + f.Name;
				// Unity leaves a reference that the scene did not assign as null; here each null
				// or destroyed engine reference gets a blank placeholder instead, except an
				// abstract type, which stays null.
				if (typeof(Object).IsAssignableFrom(ft)) {
					if (value == null || (value is Object o && o.destroyed)) f.SetValue(c, Placeholder(ft, f.Name, c, depth));
				} else if (ft == typeof(string)) {
					if (value == null) f.SetValue(c, string.Empty);
				} else if (ft.IsArray) {
					Type et = ft.GetElementType();
					if (value == null || ((Array)value).Length == 0) {
						// Unity keeps a serialized array at the length the scene saved; here an
						// empty array of engine objects gets the count registered under
						// "Type.field" in ArrayLengths, so "Menu.icons" set to 3 gives three
						// placeholders, and any other empty array stays empty.
						int n = typeof(Object).IsAssignableFrom(et) && ArrayLengths.TryGetValue(key, out int len) ? len : 0;
						Array arr = Array.CreateInstance(et, n);
						for (int i = 0; i < n; i++) arr.SetValue(Placeholder(et, f.Name + "[" + i + "]", c, depth), i);
						f.SetValue(c, arr);
					}
				} else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
					Type et = ft.GetGenericArguments()[0];
					IList list = (IList)value;
					if (list == null) {
						list = (IList)Activator.CreateInstance(ft);
						f.SetValue(c, list);
					}
					if (list.Count == 0 && typeof(Object).IsAssignableFrom(et) && ArrayLengths.TryGetValue(key, out int len)) {
						for (int i = 0; i < len; i++) list.Add(Placeholder(et, f.Name + "[" + i + "]", c, depth));
					}
				} else if (value == null && ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false)
						&& ft.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(ft)) {
					f.SetValue(c, Activator.CreateInstance(ft));
				}
			}
		}

		static Object Placeholder(Type type, string name, Component owner, int depth)
		{
			if (type == typeof(GameObject)) return NewPlaceholder(name, owner.transform);
			if (typeof(Component).IsAssignableFrom(type)) {
				if (type.IsAbstract) return null;
				if (!IsEngineType(type)) {
					// A reference to a script type is pointed at a live component of that type
					// from the last loaded scene, where Unity would keep it null; a new
					// placeholder is made only when there is none.
					Component existing = tableComponents.FirstOrDefault(x => !x.destroyed && type.IsInstanceOfType(x));
					if (existing != null) return existing;
				}
				GameObject go = NewPlaceholder(name, owner.transform);
				Component c = CreateComponent(go, type);
				FillSerializedFields(c, depth + 1);
				Awaken(c);
				return c;
			}
			if (type.IsAbstract) return null;
			return BlankAsset(type, name);
		}

		// ---------------------------------------------------------------- Instantiate

		internal static Object Clone(Object original, Transform parent)
		{
			if (original is GameObject go) {
				deferDepth++;
				Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
				GameObject copy = CloneObject(go, parent, map);
				copy.name = go.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map.ToList()) {
					if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
				}
				deferDepth--;
				FlushAwake();
				return copy;
			}
			if (original is Component comp) {
				GameObject copy = (GameObject)Clone(comp.gameObject, parent);
				int index = comp.gameObject.components.IndexOf(comp);
				return copy.components[index];
			}
			return original.CloneAsset();
		}

		static GameObject CloneObject(GameObject from, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject to = new GameObject(from.name) { isPlaceholder = from.isPlaceholder, tag = from.tag };
			to.activeSelfField = from.activeSelfField;
			map[from] = to;
			map[from.transform] = to.transform;
			if (parent != null) to.transform.SetParent(parent, false);
			to.transform.localPosition = from.transform.localPosition;
			to.transform.localRotation = from.transform.localRotation;
			to.transform.localScale = from.transform.localScale;
			((RectTransform)to.transform).anchoredPosition = ((RectTransform)from.transform).anchoredPosition;
			foreach (Component c in from.components) {
				if (c is Transform || c.destroyed) continue;
				Component copy = CreateComponent(to, c.GetType());
				map[c] = copy;
				if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
				Awaken(copy);
			}
			foreach (Transform child in from.transform.children.ToList()) CloneObject(child.gameObject, to.transform, map);
			return to;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			bool engine = IsEngineType(from.GetType());
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || (!engine && !IsSerialized(f))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
				}
			}
		}

		static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (value is Events.UnityEventBase e) return e.CopyFor(v => v is Object x && map.TryGetValue(x, out Object m) ? m : v);
			if (value is Array arr) {
				Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), null, map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, null, map));
				return copy;
			}
			return value;
		}

		// ---------------------------------------------------------------- Destroy

		internal static void ScheduleDestroy(Object obj, float t)
		{
			destroys.Add(new PendingDestroy { target = obj, time = Time.time + t });
		}

		static void RunDestroys()
		{
			foreach (PendingDestroy d in destroys.ToList()) {
				if (d.time > Time.time + 0.0001f) continue;
				destroys.Remove(d);
				if (!d.target.destroyed) DestroyNow(d.target);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj is GameObject go) {
				if (go.activeInHierarchy) ActiveChanged(go, false);
				List<GameObject> all = Subtree(go, false);
				foreach (GameObject g in all) {
					foreach (Component c in g.components.ToList()) {
						if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
					}
				}
				go.transform.parent?.children.Remove(go.transform);
				foreach (GameObject g in all) {
					foreach (Component c in g.components) Forget(c);
					g.destroyed = true;
					objects.Remove(g);
				}
			} else if (obj is Component c) {
				// A Transform is left in place with no message, where Unity logs an error when
				// asked to destroy one.
				if (c is Transform) return;
				if (c is MonoBehaviour b && b.awoken) {
					if (b.enabledField && c.gameObject.activeInHierarchy) Call(b, "OnDisable");
					Call(b, "OnDestroy");
				}
				c.gameObject.components.Remove(c);
				Forget(c);
			} else {
				obj.destroyed = true;
			}
		}

		static void Forget(Component c)
		{
			c.destroyed = true;
			components.Remove(c);
			if (c is MonoBehaviour b) {
				StopCoroutines(b, co => true);
				invocations.RemoveAll(i => i.target == b);
			}
		}

		// ---------------------------------------------------------------- coroutines and Invoke

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			if (co.done) return;
			bool more;
			try {
				more = co.routine.MoveNext();
			} catch (Exception e) {
				Report(e);
				more = false;
			}
			if (!more) {
				co.done = true;
				return;
			}
			object y = co.routine.Current;
			co.waitSeconds = -1f;
			co.waitFor = null;
			co.endOfFrame = false;
			co.resumeFrame = frameCount + 1;
			if (y is WaitForSeconds ws) {
				co.waitSeconds = Time.time + ws.seconds;
			} else if (y is WaitForEndOfFrame) {
				co.endOfFrame = true;
			} else if (y is CustomYieldInstruction || y is Coroutine) {
				co.waitFor = y;
			} else if (y is IEnumerator nested) {
				co.waitFor = StartCoroutine(co.owner, nested, null);
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			if (co.endOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (co.waitSeconds >= 0f) return Time.time >= co.waitSeconds;
			switch (co.waitFor) {
				case Coroutine child: return child.done;
				case CustomYieldInstruction custom: return !custom.keepWaiting;
			}
			return frameCount >= co.resumeFrame;
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToList()) {
				if (co.done) continue;
				if (co.owner.destroyed) {
					co.done = true;
					continue;
				}
				if (Ready(co, endOfFrame)) Step(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in coroutines) {
				if (co.owner == owner && which(co)) co.done = true;
			}
		}

		internal static void ScheduleInvoke(MonoBehaviour target, string method, float time)
		{
			invocations.Add(new Invocation { target = target, method = method, time = Time.time + time });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invocations.RemoveAll(i => i.target == target && i.method == method);
		}

		static void RunInvocations()
		{
			foreach (Invocation i in invocations.ToList()) {
				if (i.time > Time.time + 0.0001f) continue;
				invocations.Remove(i);
				// Call skips a name with no parameterless method silently, so an Invoke of a
				// missing method does nothing here, where Unity logs that it couldn't be called.
				if (!i.target.destroyed) Call(i.target, i.method);
			}
		}

		// ---------------------------------------------------------------- calling scripts

		static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			if (methods.TryGetValue(key, out MethodInfo found)) return found;
			MethodInfo m = null;
			for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			methods[key] = m;
			return m;
		}

		/// <summary>Calls a parameterless method by name, logging what it throws as Unity does.</summary>
		internal static object Call(Behaviour target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			try {
				return m.Invoke(target, null);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
				return null;
			}
		}

		internal static T CallFor<T>(Behaviour target, string name) where T : class
		{
			return Call(target, name) as T;
		}

		/// <summary>Logs an exception that a script threw, and keeps it in Exceptions.</summary>
		public static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		// ---------------------------------------------------------------- input

		/// <summary>A tap on the object at this path: pointer down, up and click, as the EventSystem sends them.</summary>
		public static bool Click(string path)
		{
			GameObject go = FindForTouch(path);
			if (go == null) return false;
			PointerEventData data = new PointerEventData();
			bool handled = false;
			handled |= Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
			handled |= Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
			handled |= Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
			return handled;
		}

		/// <summary>
		/// A long press on the object at this path: pointer down, two seconds of frames, pointer
		/// up. What the press opened is under the finger when it lifts, so no click follows.
		/// </summary>
		public static bool LongPress(string path)
		{
			GameObject go = FindForTouch(path);
			if (go == null) return false;
			PointerEventData data = new PointerEventData();
			bool handled = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
			for (int i = 0; i < 2 / FrameStep; i++) Frame();
			return Send<IPointerUpHandler>(go, h => h.OnPointerUp(data)) | handled;
		}

		/// <summary>The object at a path, unless a canvas group over it blocks touches.</summary>
		static GameObject FindForTouch(string path)
		{
			// The target is found by its path, not by a raycast from a screen point as Unity's
			// EventSystem does, so an object hidden or covered by another still takes the tap;
			// only a CanvasGroup with blocksRaycasts off on it or a parent stops it.
			GameObject go = FindForClick(path);
			if (go == null) return null;
			for (Transform t = go.transform; t != null; t = t.parent) {
				if (t.gameObject.components.OfType<CanvasGroup>().Any(g => !g.blocksRaycasts)) return null;
			}
			return go;
		}

		/// <summary>
		/// The active object at a path. Of same-named siblings the first active one is taken, and
		/// "Name[n]" is the n-th active one (from 0), in the order `show` lists them.
		/// </summary>
		static GameObject FindForClick(string path)
		{
			GameObject found = null;
			IEnumerable<GameObject> level = Roots();
			foreach (string part in path.Trim('/').Split('/')) {
				List<GameObject> named = level.Where(g => g.name == part && g.activeInHierarchy).ToList();
				int index = 0;
				int open = part.LastIndexOf('[');
				if (named.Count == 0 && open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index)) {
					named = level.Where(g => g.name == part.Substring(0, open) && g.activeInHierarchy).ToList();
				}
				if (index < 0 || index >= named.Count) return null;
				found = named[index];
				level = found.transform.children.Select(t => t.gameObject);
			}
			return found;
		}

		static bool Send<T>(GameObject go, Action<T> action)
		{
			for (Transform t = go.transform; t != null; t = t.parent) {
				List<T> handlers = t.gameObject.components.Where(c => c is T && (!(c is Behaviour b) || b.enabledField)).Cast<T>().ToList();
				if (handlers.Count == 0) continue;
				foreach (T h in handlers) {
					try {
						action(h);
					} catch (Exception e) {
						Report(e);
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>Every active object's path, with the text of its Text component.</summary>
		public static List<string> Describe()
		{
			List<string> lines = new List<string>();
			foreach (GameObject root in Roots()) Describe(root, string.Empty, lines);
			return lines;
		}

		static void Describe(GameObject go, string prefix, List<string> lines)
		{
			if (!go.activeInHierarchy || go.components.OfType<CanvasGroup>().Any(g => g.alpha == 0f)) return;
			string path = prefix + go.name;
			UI.Text text = go.components.OfType<UI.Text>().FirstOrDefault();
			lines.Add(text != null && !string.IsNullOrEmpty(text.text) ? path + ": " + text.text : path);
			foreach (Transform child in go.transform.children.ToList()) Describe(child.gameObject, path + "/", lines);
		}

		// ---------------------------------------------------------------- tests

		/// <summary>Destroys every object and clears the loop, the time and the saved preferences.</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToList()) {
				g.destroyed = true;
				foreach (Component c in g.components) c.destroyed = true;
			}
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			invocations.Clear();
			destroys.Clear();
			pendingAwake.Clear();
			tableComponents.Clear();
			nextKeys.Clear();
			keysUp.Clear();
			Exceptions.Clear();
			pendingScene = null;
			currentScene = null;
			deferDepth = 0;
			frameCount = 0;
			QuitRequested = false;
			Time.Reset();
			PlayerPrefs.DeleteAllInMemory();
			Resources.ClearCache();
		}
	}
}
