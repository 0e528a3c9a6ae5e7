// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour. The frame loop in
// EngineRuntime calls the lifecycle methods (Awake, OnEnable, Start, Update, ...) by reflection,
// as Unity does; coroutines and Invoke run on the same loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject owner;

		internal void Attach(GameObject go) { owner = go; }

		public GameObject gameObject { get { return owner; } }

		public Transform transform { get { return owner?.transform; } }

		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set { if (owner != null) owner.name = value; else base.name = value; }
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }

		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;
		internal bool awoken;
		internal bool started;

		public bool enabled
		{
			get { return enabledField; }
			set
			{
				if (enabledField == value) return;
				enabledField = value;
				if (awoken && gameObject != null && gameObject.activeInHierarchy) {
					EngineRuntime.Call(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		/// <summary>
		/// Internal in this stub, though Unity's isActiveAndEnabled is public.
		/// </summary>
		internal bool isActiveAndEnabled
		{
			get { return enabledField && gameObject != null && gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineRuntime.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			IEnumerator routine = EngineRuntime.CallFor<IEnumerator>(this, methodName);
			// A name that finds no parameterless method returning an IEnumerator gives null here
			// without a message, where Unity logs that the coroutine couldn't be started.
			return routine == null ? null : EngineRuntime.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			EngineRuntime.StopCoroutines(this, c => c.methodName == methodName);
		}

		public void Invoke(string methodName, float time)
		{
			EngineRuntime.ScheduleInvoke(this, methodName, time);
		}

		public void CancelInvoke(string methodName)
		{
			EngineRuntime.CancelInvoke(this, methodName);
		}
	}
}
