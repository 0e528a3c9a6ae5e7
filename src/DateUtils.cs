using System;
using System.Xml;
using System.Globalization;
using UnityEngine;
using LocalizationPackage;

public static class DateUtils
{
	/// <summary>
	/// Converts a server date string to a display date string.
	/// </summary>
	/// <returns>The date as "yyyy-MM-dd HH:mm:ss", or the input if it cannot be parsed.</returns>
	/// <param name="dateString">Date string.</param>
	public static string ConvertGoDate(string dateString)
	{
		// Parse "2016-02-23T03:17:40Z"
		// convert to date: 	http://stackoverflow.com/questions/21501561/convert-javascript-timestamp-to-c-sharp-compatible

		DateTime result;
		// Only the exact form with a literal T and Z parses, e.g. "2016-02-23T03:17:40Z" gives
		// "2016-02-23 03:17:40"; no time-zone conversion is applied.
		if (!DateTime.TryParseExact(dateString, "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
		{
			Debug.LogWarning(dateString + "is not in an acceptable format.");
			return dateString;
		}

		return result.ToString("yyyy-MM-dd HH:mm:ss");
	}

	/// <summary>
	/// Converts the go date to remaining date.
	/// </summary>
	/// <returns>The go date to remaining date.</returns>
	/// <param name="dateString">Date string.</param>
	public static string ConvertGoDateToRemainingDate(string dateString)
	{
		// Parse "2016-02-23T03:17:40Z"
		// convert to date: 	http://stackoverflow.com/questions/21501561/convert-javascript-timestamp-to-c-sharp-compatible

		var past = XmlConvert.ToDateTime(dateString, XmlDateTimeSerializationMode.Utc);
		// Unlike the other converters, a string that is not a valid XML dateTime throws here
		// instead of returning a fallback.
		var now = GameState.serverTime;

		TimeSpan result = now.Subtract(past);

		// Strictly more than one day, so exactly 24h shows as "24 hours"; 45 days shows the "more
		// than 30" text; under an hour or a future time shows online.
		if (result.TotalDays > 1)
		{
			int value = (int)result.TotalDays;
			if (value > 30)
			{
				return string.Format(Language.Get("MORE_THAN_X_DAYS_AGO", "General"), 30);
			}

			return string.Format(Language.Get("X_DAYS_AGO", "General"), value);
		}
		else if (result.TotalHours > 1)
		{
			int value = (int)result.TotalHours;
			return string.Format(Language.Get("X_HOURS_AGO", "General"), value);
		}
		else
		{
			return "<color=lime>" + Language.Get("NOW_ONLINE", "General") + "</color>";
		}

	}

	// Converts Base Go time string to Chat Time
	public static string ConvertDateTimeToChatTime(string dateString)
	{
		// Parse "2016-02-23T03:17:40Z"
		// convert to date: 	http://stackoverflow.com/questions/21501561/convert-javascript-timestamp-to-c-sharp-compatible

		DateTime past = DateTime.Now;
		try
		{
			past = XmlConvert.ToDateTime(dateString, XmlDateTimeSerializationMode.Utc);
		}
		catch 
		{
			return string.Empty;
		}

		var now = GameState.serverTime;

		TimeSpan result = now.Subtract(past);

		// One day or more: 1.5 days gives "1d", 2 days gives ">1d". Under a minute or a future
		// time gives "0s".
		if (result.TotalDays >= 1)
		{
			int value = (int)result.TotalDays;
			if (value > 1)
			{
				return ">1d";
			}

			return "1d";
		}
		else if (result.TotalHours > 1)
		{
			int value = (int)result.TotalHours;
			return value + "h";
		}
		else if (result.TotalMinutes > 1)
		{
			int value = (int)result.TotalMinutes;
			return value + "m";
		}
		else
		{
			return "0s";
		}

	}

	/// <summary>
	///  Takes in a time string and convets it to countdown time.
	/// </summary>
	/// <param name="laterDateString">Later date string.</param>
	/// <returns>Minutes and seconds as "MM:SS", e.g. 45:32, 02:31</returns>
	public static string ConvertDateTimeToCountdownTime(string laterDateString)
	{
		DateTime later;
		try
		{
			later = XmlConvert.ToDateTime(laterDateString, XmlDateTimeSerializationMode.Utc);
		}
		catch (Exception)
		{
			return string.Empty;
		}

		var now = GameState.serverTime;

		TimeSpan result = later.Subtract(now);

		// Fractions of a second are dropped and minutes are not capped at 59: 2731 s gives
		// "45:31", 90 minutes gives "90:00".
		int totalSeconds = (int) result.TotalSeconds;
		int mins = Mathf.FloorToInt(totalSeconds / 60);
		int secs = totalSeconds % 60;

		// To accoutn for negative total time
		if (totalSeconds <= 0)
		{
			return "00:00";
		}

		return mins.ToString("D2") + ":" + secs.ToString("D2");
	}

	public static int GetDaysDifferenceFromToday(string startString)
	{
		DateTime past;
		if (!DateTime.TryParseExact(startString, "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.None, out past))
		{
			return 0;
		}

		// Today is local midnight while past keeps its written clock time; ToInt32 rounds, so 2.25
		// days gives 2. Unparseable input also gives 0.
		var now = DateTime.Today;

		return System.Convert.ToInt32((now - past).TotalDays);
	}
}
