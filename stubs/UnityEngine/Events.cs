// Stand-in for UnityEngine.Events: events whose listeners a script adds at run time, and those
// the host's scene table adds where a scene or prefab has them. A copy made by Instantiate keeps
// the listeners, pointed at the copy's own objects.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		protected readonly List<UnityAction> listeners = new List<UnityAction>();

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		/// <summary>A copy whose listeners call the objects that the map gives in place of theirs.</summary>
		internal UnityEventBase CopyFor(Func<object, object> remap)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (UnityAction a in listeners) {
				object target = a.Target;
				if (target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) {
					// A lambda's captured objects: the copy captures the clone's.
					target = RuntimeHelpers.GetUninitializedObject(target.GetType());
					foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) f.SetValue(target, remap(f.GetValue(a.Target)));
				} else if (target != null) {
					target = remap(target);
				}
				copy.listeners.Add(target == null ? a : (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, a.Method));
			}
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			listeners.Remove(call);
		}

		public void Invoke()
		{
			foreach (UnityAction a in listeners.ToArray()) a();
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
		}
	}
}
