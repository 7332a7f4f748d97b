// Stand-in for UnityEngine.PlayerPrefs, kept in a file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
  public static class PlayerPrefs {
    static Dictionary<string, string> values;

    static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

    static Dictionary<string, string> prefs {
      get {
        if (values != null) return values;
        values = new Dictionary<string, string>();
        if (File.Exists(file))
          foreach (var line in File.ReadAllLines(file)) {
            var kv = line.Split('\t');
            if (kv.Length == 2) values[decode(kv[0])] = decode(kv[1]);
          }
        return values;
      }
    }

    static string encode(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
    static string decode(string s) => Encoding.UTF8.GetString(Convert.FromBase64String(s));

    public static void Save() =>
      File.WriteAllLines(file, prefs.Select(kv => encode(kv.Key) + "\t" + encode(kv.Value)));

    /// <summary>
    /// Writes the whole file on every set; Unity keeps changes in memory until Save or quit.
    /// </summary>
    static void set(string key, string value) { prefs[key] = value; Save(); }
    /// <summary>
    /// All keys share one string store, so GetInt reads a SetString value that parses; Unity
    /// returns the default for a key of another type.
    /// </summary>
    static string get(string key) { string v; return prefs.TryGetValue(key, out v) ? v : null; }

    public static bool HasKey(string key) => prefs.ContainsKey(key);
    public static void DeleteAll() { prefs.Clear(); Save(); }

    public static void SetString(string key, string value) => set(key, value);
    public static string GetString(string key) => GetString(key, "");
    public static string GetString(string key, string defaultValue) => get(key) ?? defaultValue;
    public static void SetInt(string key, int value) => set(key, value.ToString(CultureInfo.InvariantCulture));
    public static int GetInt(string key) => GetInt(key, 0);
    public static int GetInt(string key, int defaultValue) {
      int v;
      return int.TryParse(get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
    }
    public static void SetFloat(string key, float value) => set(key, value.ToString("R", CultureInfo.InvariantCulture));
    public static float GetFloat(string key, float defaultValue) {
      float v;
      return float.TryParse(get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
    }
  }
}
