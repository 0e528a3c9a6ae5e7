// Stand-in for UnityEngine.PlayerPrefs: a dictionary of ints, floats and strings. When FilePath
// is set (the host sets it from the PLAYERPREFS_FILE setting; tests leave it unset) it is read
// from that JSON file at once and written back by Save().
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Setting FilePath first discards every value held in memory, saved or not, then loads entries
	/// in the shape Save writes, each key mapping to {"t": "i", "f" or "s", "v": value}; a getter
	/// whose stored value has another type returns its default.
	/// </summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static string filePath;

		public static string FilePath
		{
			get { return filePath; }
			set
			{
				filePath = value;
				values.Clear();
				if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;
				using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(filePath));
				foreach (JsonProperty p in doc.RootElement.EnumerateObject()) {
					JsonElement v = p.Value.GetProperty("v");
					switch (p.Value.GetProperty("t").GetString()) {
						case "i": values[p.Name] = v.GetInt32(); break;
						case "f": values[p.Name] = v.GetSingle(); break;
						default: values[p.Name] = v.GetString(); break;
					}
				}
			}
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }

		public static int GetInt(string key, int defaultValue)
		{
			return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static float GetFloat(string key)
		{
			return values.TryGetValue(key, out object v) && v is float f ? f : 0f;
		}

		public static string GetString(string key, string defaultValue)
		{
			return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static void SetInt(string key, int value) { values[key] = value; }

		public static void SetFloat(string key, float value) { values[key] = value; }

		public static void SetString(string key, string value) { values[key] = value; }

		public static void Save()
		{
			if (string.IsNullOrEmpty(filePath)) return;
			Dictionary<string, object> doc = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> p in values) {
				string t = p.Value is int ? "i" : p.Value is float ? "f" : "s";
				doc[p.Key] = new Dictionary<string, object> { { "t", t }, { "v", p.Value } };
			}
			File.WriteAllText(filePath, JsonSerializer.Serialize(doc));
		}

		internal static void DeleteAllInMemory()
		{
			values.Clear();
			filePath = null;
		}
	}
}
