/*
 * Holds process-wide client state in static fields: login tokens, the current player, loaded
 * configs, session values, scene flow and server time. It turns the selected system language into
 * a code through Constants.SupportedLanguages, then matches that code to a GnLanguageId by member
 * name. SetQuality applies graphics settings and records the chosen level. SetEnergyRegenRate
 * reads me, so a player must be set before calling it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class GameState
{
	public enum GameQuality
	{
		Low = 0,
		Medium,
		High,
	}

	public static bool useFacebookLogin = true;
	public static SystemLanguage selectedLang = SystemLanguage.English;

    /// <summary>
    /// Example: Chinese and ChineseSimplified both give "ZH_CN", and a language missing from the
    /// table gives "EN".
    /// </summary>
    public static string selectedLangId
    {
        get
        {
            if (Constants.SupportedLanguages.ContainsKey(selectedLang))
                return Constants.SupportedLanguages[selectedLang];
            else 
                return Constants.SupportedLanguages[SystemLanguage.English];
        }
    }

    public static GnLanguageId selectedCalbeviaLangId
    {
        get
        {
            // The enum is searched on every read. A code maps only to a member with exactly that
            // name, and anything else returns EN.
            Array langIds = Enum.GetValues(typeof(GnLanguageId));
           
            foreach (GnLanguageId i in langIds)
            {
                string iString = i.ToString();
                if (iString == selectedLangId)
                {
                    return i;
                }
            }
            return GnLanguageId.EN;
        }
    }

	public static List<PlayerPortal> portals = new List<PlayerPortal>();

	public static string token = null;
	public static string fbtoken = null;
	public static string calbeviaToken = null;
	public static Player me = null;
	public static PlayerPortal mePortalFb = null;
	public static PlayerPortal mePortalCalbevia = null;
    public static string deviceId = string.Empty;

	public static int version = 0;
	public static Dictionary<string, int> versions = new Dictionary<string, int>();
	public static Dictionary<string, bool> configloaded = new Dictionary<string, bool>();
	public static Hashtable configs = new Hashtable();
	private static Hashtable session = new Hashtable();

	public static string state = "init";
	public static bool callPreload = false;
	public static string nextScene;
	public static DateTime serverTime = new DateTime(0);
    public static double serverTimeStamp = 0;
	public static bool waitingServerResponse = false;
    public static double energyCountdown = (10000 + 1);
    public static double energyCountdownPvp = (10000 + 1);

    public static int fuelRegenRate;
    public static int energyRegenRate;
    
    /// <summary>
    /// Both branches assign the same constants, so any memberLevel ends with 300 and 1800. A null
    /// me throws before either branch runs.
    /// </summary>
    public static void SetEnergyRegenRate()
    {
        if (me.memberLevel > 0)
        {
            fuelRegenRate = Constants.FUEL_REGEN;
            energyRegenRate = Constants.ENERGY_REGEN;
        }
        else
        {
            fuelRegenRate = Constants.FUEL_REGEN;
            energyRegenRate = Constants.ENERGY_REGEN;
        }
    }

	public static bool googlePlayServiceInitialized = false;
    public static GameQuality quality = GameQuality.Low;
    public static bool isPaused = false;

	/// <summary>
	/// The three levels differ only in antiAliasing, which is 0, 1 or 2. A value outside the enum
	/// changes no setting but is still stored in quality.
	/// </summary>
	public static void SetQuality(GameQuality q)
	{
		switch (q)
		{
		case GameState.GameQuality.Low:
			UnityEngine.QualitySettings.pixelLightCount = 1;
			UnityEngine.QualitySettings.vSyncCount = 0;
			UnityEngine.QualitySettings.antiAliasing = 0;
			break;
		case GameState.GameQuality.Medium:
			UnityEngine.QualitySettings.pixelLightCount = 1;
			UnityEngine.QualitySettings.vSyncCount = 0;
			UnityEngine.QualitySettings.antiAliasing = 1;
			break;
		case GameState.GameQuality.High:
			UnityEngine.QualitySettings.pixelLightCount = 1;
			UnityEngine.QualitySettings.vSyncCount = 0;
			UnityEngine.QualitySettings.antiAliasing = 2;
			break;
		default:
			break;
		}
		quality = q;
	}
	
	
	public static void SetSession(string k, string v)
	{
		session[k] = v;
	}
	
	/// <summary>
	/// A missing key gives null from the Hashtable, and so does a stored value that is not a
	/// string.
	/// </summary>
	public static string GetSession(string k)
	{
		return session[k] as string;
	}
}
