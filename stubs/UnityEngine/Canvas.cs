// Stand-in for UnityEngine.Canvas and CanvasGroup: they keep their values and draw nothing.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}
}
