// Stand-in for the game engine's PlayerPrefs: kept in <persistentDataPath>/PlayerPrefs.json, written on each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string error) : base(error) { }
	}

	public static class PlayerPrefs
	{
		static readonly object s_Lock = new object();
		static Dictionary<string, int> s_Ints;
		static Dictionary<string, float> s_Floats;
		static Dictionary<string, string> s_Strings;
		static string s_File;

		class Store
		{
			public Dictionary<string, int> ints { get; set; }
			public Dictionary<string, float> floats { get; set; }
			public Dictionary<string, string> strings { get; set; }
		}

		static void Load()
		{
			string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
			if (s_Ints != null && file == s_File) return;
			s_File = file;
			s_Ints = new Dictionary<string, int>();
			s_Floats = new Dictionary<string, float>();
			s_Strings = new Dictionary<string, string>();
			if (!File.Exists(file)) return;
			try
			{
				Store st = JsonSerializer.Deserialize<Store>(File.ReadAllText(file));
				if (st == null) return;
				if (st.ints != null) s_Ints = st.ints;
				if (st.floats != null) s_Floats = st.floats;
				if (st.strings != null) s_Strings = st.strings;
			}
			catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + file + ": " + e.Message); }
		}

		/// <summary>
		/// Every setter, DeleteKey and DeleteAll calls this, so the file is rewritten on each
		/// change and Save only repeats it, unlike Unity, which keeps changes in memory until Save
		/// or a normal quit.
		/// </summary>
		static void Write()
		{
			Store st = new Store { ints = s_Ints, floats = s_Floats, strings = s_Strings };
			File.WriteAllText(s_File, JsonSerializer.Serialize(st, new JsonSerializerOptions { WriteIndented = true }));
		}

		static void Remove(string key) { s_Ints.Remove(key); s_Floats.Remove(key); s_Strings.Remove(key); }

		public static void SetInt(string key, int value) { lock (s_Lock) { Load(); Remove(key); s_Ints[key] = value; Write(); } }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { lock (s_Lock) { Load(); int v; return s_Ints.TryGetValue(key, out v) ? v : defaultValue; } }
		public static void SetFloat(string key, float value) { lock (s_Lock) { Load(); Remove(key); s_Floats[key] = value; Write(); } }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { lock (s_Lock) { Load(); float v; return s_Floats.TryGetValue(key, out v) ? v : defaultValue; } }
		public static void SetString(string key, string value) { lock (s_Lock) { Load(); Remove(key); s_Strings[key] = value ?? ""; Write(); } }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { lock (s_Lock) { Load(); string v; return s_Strings.TryGetValue(key, out v) ? v : defaultValue; } }
		public static bool HasKey(string key) { lock (s_Lock) { Load(); return s_Ints.ContainsKey(key) || s_Floats.ContainsKey(key) || s_Strings.ContainsKey(key); } }
		public static void DeleteKey(string key) { lock (s_Lock) { Load(); Remove(key); Write(); } }
		public static void DeleteAll() { lock (s_Lock) { Load(); s_Ints.Clear(); s_Floats.Clear(); s_Strings.Clear(); Write(); } }
		public static void Save() { lock (s_Lock) { Load(); Write(); } }
	}
}
