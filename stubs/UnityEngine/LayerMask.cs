// Stand-in for UnityEngine.LayerMask's layer names: Unity's built-in layers by name, -1 for a
// name no layer has.
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			return System.Array.IndexOf(builtIn, layerName);
		}
	}
}
