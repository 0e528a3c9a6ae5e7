// Stand-in for Unity's coroutine types: what a coroutine may yield, and the handle that
// StartCoroutine returns. EngineRuntime resumes them on the frame loop.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal float waitSeconds = -1f;
		internal object waitFor;
		internal bool endOfFrame;
		internal int resumeFrame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>A yield that holds the coroutine while keepWaiting is true.</summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}
}
