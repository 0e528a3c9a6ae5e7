/// <summary>
/// Translation helpers for names that are not part of a config entry.
/// </summary>
public static class TranslateUtils
{
	/// <summary>A resource's display name ("Credit", "Mineral", "Gas", "Unobtainium"...), from the Game Terms sheet.</summary>
	public static string GetTranslatedResourceName(string resourceName)
	{
		return LocalizationPackage.Language.Get(resourceName.ToUpper(), Constants.TRANSLATION_SHEET_GAME_TERMS, resourceName);
	}
}
