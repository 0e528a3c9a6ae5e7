/*
 * Keeps a list of blocked chat names that survives restarts by storing it in PlayerPrefs as a JSON
 * array of strings. Each public method loads the saved list on first use, and each change rewrites
 * the whole list at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatBlockController
{
	/// <summary>
	/// Set before anything is read, so Init runs only once, even when nothing is stored or the
	/// stored text does not parse.
	/// </summary>
	private static bool initialized = false;
	
	public static List<string> BlockedList = new List<string>();

	private static string SAVE_KEY = "ChatBlockedList";


	public static bool IsBlocked(string chatName)
	{
		if (!initialized)
			Init();
		return BlockedList.Contains(chatName);
	}

	private static void Init()
	{
		initialized = true;
		string s = PlayerPrefs.GetString(SAVE_KEY, string.Empty);
		if (s == string.Empty)
			return;
		JSONObject j = new JSONObject(s);
		if (j == JSONObject.nullJO)
			return;
		for (int i = 0; i < j.Count; i++)
		{
			JSONObject jj = j[i];
			BlockedList.Add(jj.str);
		}
		
	}

	private static void Save()
	{
		string s = string.Empty;
		JSONObject j = new JSONObject(JSONObject.Type.ARRAY);
		foreach (string blockedUser in BlockedList)
		{
			j.Add(blockedUser);
		}
		s = j.ToString();
		PlayerPrefs.SetString(SAVE_KEY, s);
		
	}

	public static void BlockUser(string chatName)
	{
		if (!initialized)
			Init();
		// Checking first keeps names unique in the list, so a single Remove in UnBlockUser clears
		// a name completely.
		if (IsBlocked(chatName))
			return;
		BlockedList.Add(chatName);
		Save();
	}

	public static void UnBlockUser(string chatName)
	{
		if (!initialized)
			Init();
		if (!IsBlocked(chatName))
			return;
		BlockedList.Remove(chatName);
		Save();
	}
}
