// Stand-in for Svelto.Tasks: SerialTaskCollection runs its tasks one after another; a task that
// ends hands over to the next in the same frame.
using System.Collections.Generic;

namespace Svelto.Tasks
{
	public class SerialTaskCollection : TaskCollection
	{
		int index;
		Task running;

		protected override void Begin()
		{
			index = 0;
		}

		protected override bool Advance()
		{
			while (true) {
				if (running == null) {
					if (index >= tasks.Count) return false;
					running = new Task(tasks[index++]);
				}
				if (running.Step()) return true;
				running = null;
			}
		}
	}
}
