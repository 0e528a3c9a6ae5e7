// Stand-in for UnityEngine.Application, Screen, QualitySettings and SystemInfo: a phone with
// nothing installed. Scenes load through EngineRuntime; OpenURL and Quit print what was asked.
using System;

namespace UnityEngine
{
	public static class Application
	{
		public static int loadedLevel { get { return EngineRuntime.SceneIndex; } }

		public static string loadedLevelName { get { return EngineRuntime.SceneName; } }

		public static void LoadLevel(int index) { EngineRuntime.LoadScene(index); }

		public static void LoadLevel(string name) { EngineRuntime.LoadScene(name); }

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>
		/// Here Quit only logs and sets QuitRequested for the host to read, where Unity's Quit
		/// closes the player.
		/// </summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineRuntime.QuitRequested = true;
		}
	}

	public static class Screen
	{
		public static bool fullScreen { get; set; }
		/// <summary>
		/// The size is fixed at 1280 by 720 here, where Unity gives the real screen's size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class QualitySettings
	{
		public static int pixelLightCount { get; set; }
		public static int vSyncCount { get; set; }
		public static int antiAliasing { get; set; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return Environment.GetEnvironmentVariable("DEVICE_MODEL") ?? "Generic Device"; } }

		/// <summary>This device's id: the DEVICE_ID setting, else one derived from the machine's name.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = Environment.GetEnvironmentVariable("DEVICE_ID");
				if (!string.IsNullOrEmpty(id)) return id;
				byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}

	public enum SystemLanguage
	{
		Chinese = 6,
		English = 10,
		French = 14,
		German = 15,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Polish = 27,
		Russian = 30,
		Spanish = 34,
		Thai = 36,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
	}
}
