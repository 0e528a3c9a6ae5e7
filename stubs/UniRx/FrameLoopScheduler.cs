// Stand-in for UniRx: its main-thread scheduler. Work is run from the engine stand-in's frame
// loop (EngineRuntime.Tick, once a frame after Update), so every callback a subscriber gets
// comes on the loop, never on another thread. Due times are in scaled game time (Time.time).
// When Time.time goes back (EngineRuntime.Reset), the work still pending from the old run is
// dropped. Internal: nothing of System.Reactive shows in the public surface.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
	internal sealed class FrameLoopScheduler : IScheduler
	{
		/// <summary>Slack for float game time, the same the engine uses for Invoke and Destroy.</summary>
		const float Slack = 0.0001f;

		static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

		public static readonly FrameLoopScheduler Instance = new FrameLoopScheduler();

		sealed class Work : IDisposable
		{
			public float due;
			public long order;
			public Func<bool> step;
			public volatile bool cancelled;
			public IDisposable inner;

			public void Dispose()
			{
				cancelled = true;
				IDisposable d;
				lock (this) {
					d = inner;
					inner = null;
				}
				d?.Dispose();
			}
		}

		readonly object gate = new object();
		readonly List<Work> timed = new List<Work>();
		readonly List<Work> everyFrame = new List<Work>();
		long nextOrder;
		float lastSeenTime;

		FrameLoopScheduler()
		{
			EngineRuntime.Tick += OnTick;
		}

		public DateTimeOffset Now
		{
			get { return Epoch + TimeSpan.FromSeconds(Time.time); }
		}

		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
		{
			return Schedule(state, TimeSpan.Zero, action);
		}

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			return Schedule(state, dueTime - Now, action);
		}

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			Work work = new Work();
			work.step = () => {
				IDisposable inner = action(this, state);
				bool dispose;
				lock (work) {
					dispose = work.cancelled;
					if (!dispose) work.inner = inner;
				}
				if (dispose) inner?.Dispose();
				return false;
			};
			lock (gate) {
				CheckReset();
				double seconds = dueTime < TimeSpan.Zero ? 0 : dueTime.TotalSeconds;
				work.due = Time.time + (float)seconds;
				work.order = nextOrder++;
				timed.Add(work);
			}
			return work;
		}

		/// <summary>Calls step on every frame's Tick, from the next one on, until it returns false or is disposed.</summary>
		public IDisposable EveryFrame(Func<bool> step)
		{
			Work work = new Work { step = step };
			lock (gate) {
				CheckReset();
				work.order = nextOrder++;
				everyFrame.Add(work);
			}
			return work;
		}

		/// <summary>Drops the work of a run that EngineRuntime.Reset ended (game time went back).</summary>
		void CheckReset()
		{
			if (Time.time < lastSeenTime) {
				foreach (Work w in timed) w.cancelled = true;
				foreach (Work w in everyFrame) w.cancelled = true;
				timed.Clear();
				everyFrame.Clear();
			}
			lastSeenTime = Time.time;
		}

		void OnTick()
		{
			List<Work> run = new List<Work>();
			lock (gate) {
				CheckReset();
				float now = Time.time + Slack;
				everyFrame.RemoveAll(w => w.cancelled);
				run.AddRange(everyFrame);
				List<Work> due = timed.FindAll(w => w.cancelled || w.due <= now);
				timed.RemoveAll(w => w.cancelled || w.due <= now);
				due.RemoveAll(w => w.cancelled);
				due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
				run.AddRange(due);
			}
			foreach (Work w in run) {
				if (w.cancelled) continue;
				bool again;
				try {
					again = w.step();
				} catch (Exception e) {
					again = false;
					EngineRuntime.Report(e);
				}
				if (!again) {
					w.cancelled = true;
				}
			}
			lock (gate) {
				everyFrame.RemoveAll(w => w.cancelled);
			}
		}
	}
}
