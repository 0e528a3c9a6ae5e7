// Stand-in for the localization package's section names: the sheet titles a lookup can name.
public static class LocalizationSection
{
	public const string General = "General";
}
