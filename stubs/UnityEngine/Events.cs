// Stand-in for UnityEngine.Events: events whose listeners a script adds at run time. A scene's
// persistent listeners are not written; the host's `call` command does what they did.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public abstract class UnityEventBase
	{
		protected readonly List<UnityAction> listeners = new List<UnityAction>();

		public void RemoveAllListeners()
		{
			listeners.Clear();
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
}
