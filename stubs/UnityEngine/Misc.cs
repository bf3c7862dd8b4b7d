// Stands in for the Unity engine: Debug (prints), Application (scene loads and URLs are recorded), PlayerPrefs (a key=value file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { Console.WriteLine("Error: " + message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { Console.WriteLine("Warning: " + message); }
	}

	public static class Application
	{
		public static void LoadLevel(string name) { Host.Record("scene " + name); }
		public static void OpenURL(string url) { Host.Record("url " + url); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_values;
		static string s_path;

		static Dictionary<string, string> Values()
		{
			if (s_values != null && s_path == Host.PlayerPrefsPath) return s_values;
			s_path = Host.PlayerPrefsPath;
			s_values = new Dictionary<string, string>();
			if (File.Exists(s_path))
				foreach (string line in File.ReadAllLines(s_path))
				{
					int i = line.IndexOf('=');
					if (i > 0) s_values[line.Substring(0, i)] = line.Substring(i + 1);
				}
			return s_values;
		}

		internal static void Reload() { s_values = null; }
		static string Get(string key) { string v; return Values().TryGetValue(key, out v) ? v : null; }
		static void Set(string key, string value) { Values()[key] = value; }

		public static int GetInt(string key, int defaultValue = 0) { int v; return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Get(key) ?? defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values()) lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(Host.PlayerPrefsPath, lines);
		}
	}
}
