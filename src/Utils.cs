/// <summary>
/// Game-wide helpers. This part holds only the texture kinds that select which asset bundle an
/// icon name is loaded from; the other parts of the class add the helpers themselves.
/// </summary>
public static partial class Utils
{
	public enum TextureType
	{
		Skill,
		Equipment,
		Crew,
		Ship,
		Standard
	}
}
