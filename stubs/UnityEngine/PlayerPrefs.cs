// Stand-in for UnityEngine.PlayerPrefs: keys and values kept in PlayerPrefs.txt beside the data folder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object sync = new object();
		static readonly Dictionary<string, string> values = new Dictionary<string, string>();
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.GetFullPath(Path.Combine(Application.dataPath, "..", "PlayerPrefs.txt")); }
		}

		// One "key<TAB>value" a line, with \\, \t and \n escaped.
		static void Load()
		{
			string path = FilePath;
			if (path == loadedFrom)
				return;
			loadedFrom = path;
			values.Clear();
			if (!File.Exists(path))
				return;
			foreach (string line in File.ReadAllLines(path))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0)
					values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
			}
		}

		static void Set(string key, string value)
		{
			lock (sync)
			{
				Load();
				values[key] = value;
				// Every Set rewrites the whole file at once, while Unity keeps changes in memory
				// until PlayerPrefs.Save or quit.
				Write();
			}
		}

		static string Get(string key)
		{
			lock (sync)
			{
				Load();
				string v;
				return values.TryGetValue(key, out v) ? v : null;
			}
		}

		static void Write()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in values)
				sb.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
			Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
			File.WriteAllText(loadedFrom, sb.ToString());
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					i++;
					sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get(key) ?? defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float f;
			string v = Get(key);
			return v != null && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Get(key) != null;
		}
	}
}
