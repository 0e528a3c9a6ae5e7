// Stand-in for UnityEngine.GameObject: holds components and a Transform, has an active state.
// A placeholder (standing for a prefab or scene object that is not written) adds a component
// that GetComponent asks for and lacks, as the real prefab would have had it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;
		internal bool isPlaceholder;
		internal bool isAsset;
		internal bool keptOnLoad;
		Transform transformField;

		public string tag = "Untagged";

		/// <summary>The rendering layer; cameras draw nothing here, so it is only kept.</summary>
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			transformField = new RectTransform();
			transformField.Attach(this);
			components.Add(transformField);
			if (!asset) EngineRuntime.Register(this);
		}

		public Transform transform { get { return transformField; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfField; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset || !activeSelfField) return false;
				Transform p = transformField.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfField == value) return;
			bool wasActive = activeInHierarchy;
			activeSelfField = value;
			bool isActive = activeInHierarchy;
			if (wasActive != isActive) EngineRuntime.ActiveChanged(this, isActive);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			return EngineRuntime.AddComponent(this, type);
		}

		/// <summary>Calls the method of that name on each script of the object, as Unity's SendMessage does.</summary>
		public void SendMessage(string methodName)
		{
			foreach (Behaviour b in components.OfType<Behaviour>().ToList()) EngineRuntime.Call(b, methodName);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			Component c = components.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.destroyed);
			if (c == null && isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) {
				c = EngineRuntime.AddPlaceholderComponent(this, type);
			}
			return c;
		}

		/// <summary>
		/// The first such component on the object or below it. When none has it, the first
		/// placeholder among them (the object itself first) stands for the prefab that had it.
		/// </summary>
		public T GetComponentInChildren<T>()
		{
			T found = GetComponentsInChildren<T>(false).FirstOrDefault();
			if (found != null) return found;
			GameObject placeholder = FirstPlaceholder(this);
			return placeholder != null ? placeholder.GetComponent<T>() : found;
		}

		static GameObject FirstPlaceholder(GameObject go)
		{
			if (!go.activeInHierarchy && !go.isAsset) return null;
			if (go.isPlaceholder) return go;
			foreach (Transform child in go.transform) {
				GameObject p = FirstPlaceholder(child.gameObject);
				if (p != null) return p;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy && !go.isAsset) return;
			foreach (Component c in go.components) {
				if (c is T t && !c.destroyed) list.Add(t);
			}
			foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, list);
		}

		/// <summary>Finds an active object by name, or by a path such as "Canvas/Panel".</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains('/')) {
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject root in EngineRuntime.Roots()) {
					if (root.name != parts[0] || !root.activeInHierarchy) continue;
					Transform t = root.transform;
					for (int i = 1; i < parts.Length && t != null; i++) t = t.FindDirect(parts[i]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return EngineRuntime.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
	}
}
