// Stand-in for UnityEngine.Rect: the scripts only construct one, for Texture2D.ReadPixels and
// Sprite.Create, which draw nothing here.
namespace UnityEngine
{
	public struct Rect
	{
		public Rect(float x, float y, float width, float height)
		{
		}
	}
}
