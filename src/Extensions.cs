/// <summary>
/// Small helpers on arrays.
/// </summary>
public static class Extensions
{
	public static bool Contains<T>(T[] array, T value)
	{
		return System.Array.IndexOf(array, value) >= 0;
	}
}
