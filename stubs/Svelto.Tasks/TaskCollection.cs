// Stand-in for Svelto.Tasks: the task collections. A collection is itself an enumerator that the
// TaskRunner (or another collection) steps once a frame. Each task it holds is an IEnumerator
// (or an IEnumerable, stepped through its enumerator); a task that yields another enumerator
// runs that one to its end first, as a nested coroutine does. A yielded WaitForSeconds waits that
// long in scaled game time; any other yield (null) waits for the next frame. onComplete runs
// when the collection has finished all its tasks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Svelto.Tasks
{
	public abstract class TaskCollection : IEnumerator, IEnumerable
	{
		/// <summary>One registered task: the stack of enumerators it is running, innermost on top.</summary>
		protected sealed class Task
		{
			readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

			public Task(IEnumerator e)
			{
				stack.Push(e);
			}

			/// <summary>Runs the task until it waits; false once it has ended.</summary>
			public bool Step()
			{
				while (stack.Count > 0) {
					IEnumerator top = stack.Peek();
					if (!top.MoveNext()) {
						stack.Pop();
						continue;
					}
					object y = top.Current;
					if (y is IEnumerator nested) {
						stack.Push(nested);
						continue;
					}
					if (y is IEnumerable collection && !(y is string)) {
						stack.Push(collection.GetEnumerator());
						continue;
					}
					if (y is WaitForSeconds wait) {
						stack.Push(Wait(wait));
					}
					return true;
				}
				return false;
			}

			static IEnumerator Wait(WaitForSeconds wait)
			{
				float end = Time.time + wait.seconds;
				while (Time.time < end) yield return null;
			}
		}

		protected readonly List<IEnumerator> tasks = new List<IEnumerator>();
		bool started;
		bool completed;

		/// <summary>Called once, when every task of the collection has ended.</summary>
		public Action onComplete;

		/// <summary>
		/// The number of tasks added, counting those inside added collections rather than the
		/// collections themselves, so a collection holding only empty collections has none.
		/// </summary>
		public int registeredTasks
		{
			get
			{
				int n = 0;
				foreach (IEnumerator t in tasks) n += t is TaskCollection c ? c.registeredTasks : 1;
				return n;
			}
		}

		public void Add(IEnumerator task)
		{
			if (task == null) return;
			tasks.Add(task);
		}

		public void Add(IEnumerable task)
		{
			if (task == null) return;
			tasks.Add(task as IEnumerator ?? task.GetEnumerator());
		}

		public void Add(TaskCollection task)
		{
			Add((IEnumerator)task);
		}

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			if (completed) return false;
			if (!started) {
				started = true;
				Begin();
			}
			if (Advance()) return true;
			completed = true;
			onComplete?.Invoke();
			return false;
		}

		/// <summary>Called before the first step, when the tasks added until then are taken.</summary>
		protected abstract void Begin();

		/// <summary>Steps the running tasks once; false when all have ended.</summary>
		protected abstract bool Advance();

		public void Reset()
		{
			throw new NotSupportedException("A task collection runs once.");
		}

		public IEnumerator GetEnumerator()
		{
			return this;
		}
	}
}
