// Stand-in for UniRx.Triggers: components that turn a MonoBehaviour message into a stream.
// The engine stand-in calls their private FixedUpdate and OnDestroy by reflection, as Unity
// does; destroying a trigger completes its stream.
using System;
using System.Reactive.Subjects;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx.Triggers
{
	/// <summary>Emits once each FixedUpdate of its GameObject.</summary>
	public class ObservableFixedUpdateTrigger : MonoBehaviour
	{
		// readonly: the engine's Instantiate copies other fields of its own types, and a clone
		// must not share its subscribers.
		readonly Subject<Unit> fixedUpdate = new Subject<Unit>();

		void FixedUpdate()
		{
			fixedUpdate.OnNext(Unit.Default);
		}

		void OnDestroy()
		{
			fixedUpdate.OnCompleted();
		}

		public IObservable<Unit> FixedUpdateAsObservable()
		{
			if (this == null) return Rx.Empty<Unit>();
			return Rx.AsObservable(fixedUpdate);
		}
	}

	/// <summary>
	/// Unity's renderer visibility (OnBecameVisible) is not simulated: the game only adds this
	/// component, finds it and destroys it, so here it is a plain component with no stream.
	/// </summary>
	public class ObservableVisibleTrigger : MonoBehaviour
	{
	}

	public static class ObservableTriggerExtensions
	{
		/// <summary>FixedUpdate of the component's GameObject, through an ObservableFixedUpdateTrigger it adds there or finds.</summary>
		public static IObservable<Unit> FixedUpdateAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) return Rx.Empty<Unit>();
			GameObject go = component.gameObject;
			ObservableFixedUpdateTrigger trigger = go.GetComponent<ObservableFixedUpdateTrigger>();
			if (trigger == null) trigger = go.AddComponent<ObservableFixedUpdateTrigger>();
			return trigger.FixedUpdateAsObservable();
		}
	}
}
