// Stand-in for Svelto.Tasks: ParallelTaskCollection steps all its tasks together each frame and
// ends when the last of them ends.
using System.Collections.Generic;

namespace Svelto.Tasks
{
	public class ParallelTaskCollection : TaskCollection
	{
		readonly List<Task> running = new List<Task>();

		protected override void Begin()
		{
			foreach (System.Collections.IEnumerator t in tasks) running.Add(new Task(t));
		}

		protected override bool Advance()
		{
			for (int i = running.Count - 1; i >= 0; i--) {
				if (!running[i].Step()) running.RemoveAt(i);
			}
			return running.Count > 0;
		}
	}
}
