/// <summary>
/// Translation helpers for names that are not part of a config entry.
/// </summary>
public static class TranslateUtils
{
	public static string GetTranslatedResourceName(string resourceName)
	{
		return LocalizationPackage.Language.Get(resourceName.ToUpper(), Constants.TRANSLATION_SHEET_GAME_TERMS, resourceName);
	}
}
