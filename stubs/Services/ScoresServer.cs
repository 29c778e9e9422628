// Stand-in for the high-score server scores.example (HSController's PHP endpoints): answered in process, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Stubs
{
	/// <summary>
	/// The five endpoints HSController calls. WWW hands each request for the host scores.example to Answer (form is null
	/// for a GET) and turns a null reply into an error. Hashes are MD5Core (upper-case hex) of the fields + SecretKey.
	/// </summary>
	public static class ScoresServer
	{
		const string SecretKey = "YOUR_SECRET_KEY";
		const string WrongHash = "ERROR: wrong hash";

		class Record
		{
			public string Name, Level;
			public int Score, Time;
		}

		static readonly object Sync = new object();
		static readonly Dictionary<string, Record> Records = new Dictionary<string, Record>();
		static readonly Dictionary<string, string> DeviceByName = new Dictionary<string, string>();

		/// <summary>Forgets every score and time stamp.</summary>
		public static void Reset()
		{
			lock (Sync)
			{
				Records.Clear();
				DeviceByName.Clear();
			}
		}

		/// <summary>The reply text to a request, or null for an unknown path.</summary>
		public static string Answer(string url, Dictionary<string, string> form)
		{
			Dictionary<string, string> f = new Dictionary<string, string>();
			int q = url.IndexOf('?');
			foreach (string pair in (q < 0 ? string.Empty : url.Substring(q + 1)).Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				f[Decode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : Decode(pair.Substring(eq + 1));
			}
			if (form != null)
			{
				foreach (KeyValuePair<string, string> pair in form)
				{
					f[pair.Key] = pair.Value;
				}
			}
			string path = new Uri(q < 0 ? url : url.Substring(0, q)).AbsolutePath.Trim('/');
			lock (Sync)
			{
				switch (path)
				{
					case "addscore.php": return AddScore(f);
					case "addscores.php": return AddScores(f);
					case "getScoresByLevel.php": return GetScores(f);
					case "checkTimeStamps.php": return CheckTimeStamp(f);
					case "addTimeStamps.php": return AddTimeStamp(f);
					default: return null;
				}
			}
		}

		/// <summary>name, level, score, time, hash = MD5(name level score time secret). Keeps the better record.</summary>
		static string AddScore(Dictionary<string, string> f)
		{
			string name = Field(f, "name"), level = Field(f, "level"), score = Field(f, "score"), time = Field(f, "time");
			if (!HashIs(f, name + level + score + time))
			{
				return WrongHash;
			}
			return Store(name, level, score, time) ? "OK" : "ERROR: bad record";
		}

		/// <summary>name, hash = MD5(name secret), json = a JSON array of "level,score,time" strings.</summary>
		static string AddScores(Dictionary<string, string> f)
		{
			string name = Field(f, "name");
			if (!HashIs(f, name))
			{
				return WrongHash;
			}
			int stored = 0;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(Field(f, "json")))
				{
					foreach (JsonElement item in doc.RootElement.EnumerateArray())
					{
						string[] parts = (item.GetString() ?? string.Empty).Split(',');
						if (parts.Length == 3 && Store(name, parts[0], parts[1], parts[2]))
						{
							stored++;
						}
					}
				}
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException)
			{
				return "ERROR: bad json";
			}
			return "OK " + stored;
		}

		/// <summary>
		/// Optional name (one or a comma-separated list), level, limit. One line a record: name TAB level TAB score TAB time,
		/// best first (higher score, then shorter time).
		/// </summary>
		static string GetScores(Dictionary<string, string> f)
		{
			string names = Field(f, "name"), level = Field(f, "level");
			HashSet<string> nameSet = new HashSet<string>(names.Split(',', StringSplitOptions.RemoveEmptyEntries));
			int limit;
			if (!int.TryParse(Field(f, "limit"), NumberStyles.Integer, CultureInfo.InvariantCulture, out limit) || limit <= 0)
			{
				limit = int.MaxValue;
			}
			StringBuilder sb = new StringBuilder();
			foreach (Record r in Records.Values
				.Where(r => (nameSet.Count == 0 || nameSet.Contains(r.Name)) && (level.Length == 0 || r.Level == level))
				.OrderByDescending(r => r.Score).ThenBy(r => r.Time).Take(limit))
			{
				sb.Append(r.Name).Append('\t').Append(r.Level).Append('\t').Append(r.Score.ToString(CultureInfo.InvariantCulture))
					.Append('\t').Append(r.Time.ToString(CultureInfo.InvariantCulture)).Append('\n');
			}
			return sb.ToString();
		}

		/// <summary>
		/// name, uuid (the device), hash = MD5(name uuid secret). Replies 0: no uuid (or no name); 1: the server knows no
		/// device for this player, the device's own scores are newer; 2: the player last synced from another device, the
		/// server's scores are newer; 3: same device as last time. After 1 or 2 the device becomes the player's last one.
		/// </summary>
		static string CheckTimeStamp(Dictionary<string, string> f)
		{
			string name = Field(f, "name"), uuid = Field(f, "uuid");
			if (!HashIs(f, name + uuid))
			{
				return WrongHash;
			}
			if (name.Length == 0 || uuid.Length == 0)
			{
				return "0";
			}
			string last;
			string state = !DeviceByName.TryGetValue(name, out last) ? "1" : last == uuid ? "3" : "2";
			DeviceByName[name] = uuid;
			return state;
		}

		/// <summary>name, uuid: records the device as the player's last one. Replies 1.</summary>
		static string AddTimeStamp(Dictionary<string, string> f)
		{
			string name = Field(f, "name"), uuid = Field(f, "uuid");
			if (name.Length == 0 || uuid.Length == 0)
			{
				return "0";
			}
			DeviceByName[name] = uuid;
			return "1";
		}

		static bool Store(string name, string level, string scoreText, string timeText)
		{
			int score, time;
			if (name.Length == 0 || level.Length == 0
				|| !int.TryParse(scoreText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out score)
				|| !int.TryParse(timeText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out time))
			{
				return false;
			}
			string key = name + "\n" + level;
			Record old;
			if (!Records.TryGetValue(key, out old) || score > old.Score || (score == old.Score && time < old.Time))
			{
				Records[key] = new Record { Name = name, Level = level, Score = score, Time = time };
			}
			return true;
		}

		static bool HashIs(Dictionary<string, string> f, string fields)
		{
			return string.Equals(Field(f, "hash"), MD5Core.GetHashString(fields + SecretKey), StringComparison.OrdinalIgnoreCase);
		}

		static string Field(Dictionary<string, string> f, string key)
		{
			string value;
			return f.TryGetValue(key, out value) && value != null ? value : string.Empty;
		}

		static string Decode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}
}
