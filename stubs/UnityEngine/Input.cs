// Stand-in for UnityEngine.Input: the host's `key NAME` command presses a key for one frame;
// there is no touch screen, so no touches.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		G = 103,
		M = 109,
		V = 118,
	}

	public struct Touch
	{
		public Vector2 position;
		public Vector2 deltaPosition;
	}

	public static class Input
	{
		public static bool GetKeyUp(KeyCode key) { return EngineRuntime.keysUp.Contains(key); }

		public static int touchCount { get { return 0; } }

		public static Touch GetTouch(int index)
		{
			throw new System.ArgumentException("Index out of bounds.");
		}
	}
}
