/*
 * Collects the program's fixed settings in one static class: build and platform tags, server and
 * bundle locations, resource regeneration and cap values, translation sheet names, threat-level
 * weights, resource type ids, a number-formatting culture, and the table that maps device
 * languages to language codes for GameState. Members marked const are fixed when compiled, while
 * the static fields can be reassigned while the game runs.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;

public static class Constants
{
    public const bool IsTestBuild = false;
    public const string GameTitle = "Star Battleships";
    public const string SupportEmail = "support@studio.example";
    public const string AndroidDownloadURL = "market://details?id=APP_PACKAGE_ID";
    public const string IOSDownloadURL = "https://itunes.apple.com/app/idAPP_STORE_ID";

    public const int PackageVersion = 163;
    public const string AppURL = "https://web.studio.example/";
    public const string BundlesPath = "bundles/u5/android/";
    public const string StaticServerURL = "http://static.studio.example/bg/";
    public const string BundlesExt = ".android.class";

    public const string PLATFORM_FB = "FB";
    public const string PLATFORM_GB = "GB";
    public const string PLATFORM_DEVICE = "DEV";

    /// <summary>
    /// Each VIP value equals its normal counterpart (300 and 300, 1800 and 1800), so choosing
    /// between them yields the same number.
    /// </summary>
    public const int FUEL_REGEN = 300;
    public const int FUEL_REGEN_VIP = 300;
    public const int ENERGY_REGEN = 1800;
    public const int ENERGY_REGEN_VIP = 1800;

    /// <summary>
    /// Sheet names are kept exactly as written, spaces and case included (for example "Game
    /// Terms"), so editing one changes the key that every caller passes.
    /// </summary>
    public const string TRANSLATION_SHEET_GENERAL = "General";
    public const string TRANSLATION_SHEET_GAME_TERMS = "Game Terms";
    public const string TRANSLATION_SHEET_WEAPONS = "Weapons";
    public const string TRANSLATION_SHEET_PARTS = "Parts";
    public const string TRANSLATION_SHEET_CREW = "Crew";
    public const string TRANSLATION_SHEET_CREW_SKILLS = "Crew Skills";
    public const string TRANSLATION_SHEET_GACHA = "Gacha";
    public const string TRANSLATION_SHEET_RESOURCE_SHOP = "ResourceShop";
    public const string TRANSLATION_SHEET_STAGES = "Stages";
    public const string TRANSLATION_SHEET_SHIPS_N_SPECIALS = "Ships and Specials";

    /// <summary>
    /// Unlike the const values above, these static fields can be reassigned at run time. A const is
    /// copied into the code that uses it, so changing one requires recompiling that code.
    /// </summary>
    public static int FUEL_CAP = 120;
    public static int PVP_FUEL_CAP = 10;

    public const bool PROMOTION_ACTIVE = true;
    public const int PURCHASED_GACHA_ITEM_ACHIEVEMENT_ID = 2;
    public const int PURCHASED_GACHA_CREW_ACHIEVEMENT_ID = 3;
    public const int PURCHASED_GACHA_GUARANTEE_MAX_QTY = 10;
    public static float THREAT_LEVEL_INFAMY_MULTIPLIER = 1;
    public static float THREAT_LEVEL_PLAYER_LEVEL_MULTIPLIER = 5;
    public static float THREAT_LEVEL_SHIP_COUNT_MULTIPLIER = 500;
    public static float THREAT_LEVEL_SHIP_LEVEL_MULTIPLIER = 1;
    public static float THREAT_LEVEL_ITEM_LEVEL_MULTIPLIER = 0.5f;

    /// <summary>
    /// CREDITS starts at 1 and each later member counts up from it, giving EXPLORE_FUEL 2, PVP_FUEL
    /// 3, MINERAL 4, UNOBTAINIUM 5 and GAS 6. No member is 0, so a default RESOURCE_TYPE value has
    /// no name.
    /// </summary>
    public enum RESOURCE_TYPE
    {
        CREDITS = 1,
        EXPLORE_FUEL,
        PVP_FUEL,
        MINERAL,
        UNOBTAINIUM,
        GAS,

    }

    /// <summary>
    /// Passing true lets the device user's overrides to this culture's settings apply when
    /// formatting.
    /// </summary>
    public static IFormatProvider CULTURE = new CultureInfo("fr-FR", true); //Defaulting to French culture as it is similar to other cultures ISO-8610:2004 date formatting and thousands + digits separator

    /// <summary>
    /// Both Chinese and ChineseSimplified map to "ZH_CN". Languages not listed fall back to "EN" in
    /// GameState.selectedLangId. Each code must equal a GnLanguageId member name for
    /// GameState.selectedCalbeviaLangId to find it.
    /// </summary>
    public static Dictionary<SystemLanguage, string> SupportedLanguages = new Dictionary<SystemLanguage, string>()
    {
        {SystemLanguage.English, "EN"},
        {SystemLanguage.Chinese, "ZH_CN"},
        {SystemLanguage.ChineseTraditional, "ZH_TW"},  
        {SystemLanguage.ChineseSimplified, "ZH_CN"},
        {SystemLanguage.Japanese, "JA"},
        {SystemLanguage.Korean, "KO"},
        {SystemLanguage.Indonesian, "ID"},
        {SystemLanguage.German, "DE"},
        {SystemLanguage.French, "FR"},
        {SystemLanguage.Italian, "IT"},
        {SystemLanguage.Spanish, "ES"},
        {SystemLanguage.Thai, "TH"},
        {SystemLanguage.Russian, "RU"},
        {SystemLanguage.Polish, "PL"},
    };

	public static int CHAT_MIN_LEVEL = 2;
	public static int CHAT_HISTORY = 25;

	public static int[] ITEM_PARTS_TYPES = { 2, 4, 3, 1 };
}
