// Stand-in for the localization package. The game's translation sheets are not in the first
// commit, so a lookup gives back the fallback text the caller passed, else the key itself.
using System;

namespace LocalizationPackage
{
	public enum LanguageCode
	{
		EN,
		ZH_CN,
		ZH_TW,
		JA,
		KO,
		ID,
		DE,
		FR,
		IT,
		ES,
		TH,
		RU,
		PL,
	}

	public static class Language
	{
		static LanguageCode current = LanguageCode.EN;

		public static LanguageCode CurrentLanguage()
		{
			return current;
		}

		/// <summary>Selects a language by its code ("EN", "JA", ...); an unknown code is ignored.</summary>
		public static void SwitchLanguage(string languageCode)
		{
			if (Enum.TryParse(languageCode, out LanguageCode code)) current = code;
		}

		public static string Get(string key, string sheetTitle)
		{
			return Get(key, sheetTitle, key);
		}

		public static string Get(string key, string sheetTitle, string fallback)
		{
			return fallback;
		}
	}
}
