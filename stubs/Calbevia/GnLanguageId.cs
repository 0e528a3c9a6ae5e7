// Stand-in for the Calbevia publisher SDK's language ids (only the one the game names).
public enum GnLanguageId
{
	EN,
}
