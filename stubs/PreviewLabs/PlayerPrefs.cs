// Replacement for PreviewLabs.PlayerPrefs (public-domain fast PlayerPrefs): a key/value file PlayerPrefs.txt in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PreviewLabs
{
	/// <summary>
	/// Keeps the values in memory, loaded lazily from the file of the current persistentDataPath (re-read when that
	/// folder changes); Flush writes them back. One line an entry: key TAB type TAB value, with \\, \t, \n, \r escaped.
	/// </summary>
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";

		static readonly object Sync = new object();
		static Dictionary<string, object> _values;
		static string _folder;

		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static bool GetBool(string key, bool defaultValue) { return Get(key, defaultValue); }
		public static T GetValue<T>(string key, T defaultValue) { return Get(key, defaultValue); }

		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetBool(string key, bool value) { Set(key, value); }
		public static void SetValue<T>(string key, T value) { Set(key, value); }

		/// <summary>Writes every value to the file (through a temporary file, then a rename).</summary>
		public static void Flush()
		{
			lock (Sync)
			{
				Dictionary<string, object> values = Values();
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, object> pair in values)
				{
					TypeCode code = pair.Value == null ? TypeCode.String : Type.GetTypeCode(pair.Value.GetType());
					string text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture) ?? string.Empty;
					sb.Append(Escape(pair.Key)).Append('\t').Append(code).Append('\t').Append(Escape(text)).Append('\n');
				}
				Directory.CreateDirectory(_folder);
				string path = Path.Combine(_folder, FileName);
				string temp = path + ".tmp";
				File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
				File.Move(temp, path, true);
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (Sync)
			{
				object value;
				if (key == null || !Values().TryGetValue(key, out value) || value == null)
				{
					return defaultValue;
				}
				if (value is T)
				{
					return (T)value;
				}
				try
				{
					return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					return defaultValue;
				}
			}
		}

		static void Set(string key, object value)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			lock (Sync)
			{
				Values()[key] = value;
			}
		}

		/// <summary>The cache of the current persistentDataPath, read from its file on first use.</summary>
		static Dictionary<string, object> Values()
		{
			string folder = UnityEngine.Application.persistentDataPath;
			// The cache is re-read whenever persistentDataPath changes, which drops values not yet
			// flushed. PreviewLabs reads its file once, when the class is first used.
			if (_values != null && folder == _folder)
			{
				return _values;
			}
			_folder = folder;
			_values = new Dictionary<string, object>();
			string path = Path.Combine(folder, FileName);
			if (!File.Exists(path))
			{
				return _values;
			}
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				TypeCode code;
				if (parts.Length != 3 || !Enum.TryParse(parts[1], out code))
				{
					continue;
				}
				try
				{
					_values[Unescape(parts[0])] = Convert.ChangeType(Unescape(parts[2]), code, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					UnityEngine.Debug.LogWarning("PlayerPrefs: skipped a bad line in " + path + ": " + line);
				}
			}
			return _values;
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c != '\\' || i + 1 == s.Length)
				{
					sb.Append(c);
					continue;
				}
				c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}
}
