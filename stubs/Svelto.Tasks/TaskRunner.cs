// Stand-in for Svelto.Tasks: TaskRunner runs enumerators (task collections, coroutines) on the
// engine stand-in's frame loop: a task takes its first step at once, as StartCoroutine does, then
// one step each frame after Update. Stop ends every task running. A restarted engine (its clock
// going back) drops the tasks of the old run.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Svelto.Tasks
{
	public class TaskRunner
	{
		static TaskRunner instance;

		public static TaskRunner Instance
		{
			get
			{
				if (instance == null) instance = new TaskRunner();
				return instance;
			}
		}

		/// <summary>The tasks running, with the frame (its real-time stamp) each was started in.</summary>
		readonly List<KeyValuePair<IEnumerator, float>> running = new List<KeyValuePair<IEnumerator, float>>();
		float lastSeenTime;

		TaskRunner()
		{
			EngineRuntime.Tick += OnTick;
		}

		public void Run(IEnumerator task)
		{
			Start(task);
		}

		/// <summary>Runs a task the runner keeps and steps; here the same as Run.</summary>
		public void RunManaged(IEnumerator task)
		{
			Start(task);
		}

		public void Stop()
		{
			running.Clear();
		}

		void Start(IEnumerator task)
		{
			if (task == null) return;
			CheckReset();
			if (Step(task)) running.Add(new KeyValuePair<IEnumerator, float>(task, Time.realtimeSinceStartup));
		}

		void CheckReset()
		{
			if (Time.realtimeSinceStartup < lastSeenTime) running.Clear();
			lastSeenTime = Time.realtimeSinceStartup;
		}

		static bool Step(IEnumerator task)
		{
			try {
				return task.MoveNext();
			} catch (Exception e) {
				EngineRuntime.Report(e);
				return false;
			}
		}

		void OnTick()
		{
			CheckReset();
			foreach (KeyValuePair<IEnumerator, float> task in running.ToArray()) {
				// A task started this frame took its step already.
				if (task.Value == Time.realtimeSinceStartup || !running.Contains(task)) continue;
				if (!Step(task.Key)) running.Remove(task);
			}
		}
	}
}
