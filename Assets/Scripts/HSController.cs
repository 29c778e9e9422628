/*
 * Synchronises per-level best scores with a remote score server over HTTP, using Unity coroutines.
 * When the player profile arrives through the GetMe event, CheckUUIDInBase asks the server to
 * compare timestamps for the player id and this device's identifier. The integer reply lands in
 * the shared static lastStateOfTimeStampCheck and decides whether local bests are uploaded
 * (PostLocalScores) or downloaded into Levels (GetScoresLocal, then Config.Save). Requests carry
 * an MD5 hash of their fields plus secretKey. The score upload and download calls retry up to ten
 * times, two seconds apart, until the request reports no error.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;





#region HSController -------------------------------------------------------
public class HSController : MonoBehaviour 
{
	/// <summary>
	/// Appended as the last part of every MD5 input built in this class.
	/// </summary>
	const string secretKey = "YOUR_SECRET_KEY"; // Make sure it's the same as the one stored on the server
	const string siteURL = "http://scores.example/";
	
	/// <summary>
	/// Endpoints that take query strings end in '?' so parameters can be concatenated directly;
	/// addScoresURL and checkTimeStampURL are posted as forms instead.
	/// </summary>
	static string addScoreURL = siteURL + "addscore.php?"; //be sure to add a ? to your url
	static string addScoresURL = siteURL + "addscores.php?"; //be sure to add a ? to your url
	static string highScoreByLevelURL = siteURL + "getScoresByLevel.php?"; 
	static string checkTimeStampURL = siteURL + "checkTimeStamps.php?";
	static string addTimeStampURL = siteURL + "addTimeStamps.php?";
	public static string lastUUID = ""; 
	public static System.DateTime lastTIME = System.DateTime.Now; 
	/// <summary>
	/// Written by CheckTimeStamp and read by CheckUUIDInBase as soon as that coroutine completes.
	/// </summary>
	public static int lastStateOfTimeStampCheck = -1; //1 - local timestamp is more uptodate than remote one, so local scores record needed to update remote, 2 - remote more uptodate than local one, need to update local, 3 - timestamps are equal, 0 - null player uuid

	/// <summary>
	/// Hooks the static login events; GetMe is the one that starts the score sync.
	/// </summary>
	void Awake()
	{
		FacebookUIManagerSkyCups.OnLogin += FacebookUIManager_OnLogin;
		FacebookUIManagerSkyCups.GetMe += FacebookUIManager_GetMe;
	}

	void Start () 
	{			
		if (Config.IsInternetReachable)
		{
		}	
	}

	void FacebookUIManager_OnLogin()
	{

	}

	/// <summary>
	/// Runs when the player profile has been fetched. Without a profile (Me null) no sync starts,
	/// and the profile id is the name used in every server call below.
	/// </summary>
	void FacebookUIManager_GetMe()
	{
		if (FacebookUIManagerSkyCups.Me != null)
			StartCoroutine(CheckUUIDInBase(FacebookUIManagerSkyCups.Me.id));
	}

	/// <summary>
	/// Waits for the timestamp check to finish before reading its result, because the state is only
	/// set when that coroutine completes. State 1 starts the upload without waiting for it. State 2
	/// waits for the download so that Config.Save persists the scores written into Levels. Zero or
	/// -1 does nothing.
	/// </summary>
	IEnumerator CheckUUIDInBase(string name)
	{
		yield return StartCoroutine(CheckTimeStamp(name, SystemInfo.deviceUniqueIdentifier)); 
		
		if (lastStateOfTimeStampCheck > 0)
		{
			if (lastStateOfTimeStampCheck == 1) //свои записи чтоли новее? надо обновить базу
            {
                StartCoroutine(PostLocalScores(name));
            }
			else if (lastStateOfTimeStampCheck == 2 ) //записи в базе свежее, надо обновить локально
			{
                Debug.Log("Logged with new device.");
				yield return StartCoroutine(GetScoresLocal(name));
				Config.Save();
            }
            else if (lastStateOfTimeStampCheck == 3)
            {
                Debug.Log("Logged with same device.");
            }
        }
	}
	
	/// <summary>
	/// Static, so callers can start it on any MonoBehaviour. Negative score or time is raised to 0
	/// before hashing, so the hash and the URL carry the same values. Fields are joined without
	/// separators before hashing: name "p1", level "L2", score 120 and time 45 give "p1L212045"
	/// followed by the key, and the server must rebuild the same string. Values enter the URL as
	/// is, so they must not contain '&amp;' or '='.
	/// </summary>
	public static IEnumerator PostScore(string name, string level, int score, int time)
	{
		if (score < 0) score = 0;
		if (time < 0) time = 0;

		string hash = HelpMethods.GetMd5Hash(name + level + score + time + secretKey);
		string post_url = addScoreURL + "name=" + name + "&level=" + level + "&score=" + score + "&time=" + time + "&hash=" + hash;

		// At most 10 attempts: the first runs at once and each retry waits 2 seconds. A request
		// counts as done once WWW reports no error, whatever the response text says.
		bool mustRepeat = true;
		byte repeats = 0;
		do
		{
			if (repeats > 0) yield return new WaitForSeconds(2);
			repeats++;
			WWW hs_post = new WWW(post_url);
			yield return hs_post;
			if(hs_post.error != null)
			{
				Debug.LogWarning("There was an error posting the high score: " + hs_post.error);
			}
			else
			{
				mustRepeat = false;
			}
		}
		while(mustRepeat && repeats < 10);
	}

    /// <summary>
    /// Collects the best score and time of each level in currently opened worlds as
    /// "NameInDB,score,time" strings, e.g. "L2,120,45". It posts them JSON-encoded in a form
    /// together with the name and a hash of the name only.
    /// </summary>
    IEnumerator PostLocalScores(string name)
    {
        ArrayList localScores = new ArrayList();

        foreach (Levels.World set in Levels.Worlds)
        {
            if (set.OpenedCurr && set.LevelsInWorld.Count > 0)
            {
                foreach (Levels.Level level in set.LevelsInWorld)
                {
                    int score = level.ScoreBest;
                    int time = level.TimeBest;

                    // A level counts as played only when both its score and its time differ from
                    // their defaults.
                    if( score != Levels.Level.DEFAULTSCORE && time != Levels.Level.DEFAULTTIME )
                        localScores.Add(level.NameInDB + "," + score + "," + time);
                }
            }
        }
        
        // Produces a JSON array of the collected strings, which the server receives as the "json"
        // field.
        string JSONstr = Procurios.Public.JSON.JsonEncode(localScores);
        
        string hash = HelpMethods.GetMd5Hash(name + secretKey);
        string post_url = addScoresURL;

        WWWForm form = new WWWForm();
        form.AddField("json", JSONstr);
        form.AddField("name", name);
        form.AddField("hash", hash);

        // Same retry scheme as PostScore: up to 10 attempts, 2 seconds apart.
        bool mustRepeat = true;
        int repeats = 0;
        do
        {
            if (repeats > 0) yield return new WaitForSeconds(2);
            repeats++;
            WWW hs_post = new WWW(post_url, form);

            yield return hs_post;
            if (hs_post.error != null)
            {
                Debug.LogWarning("There was an error posting the high scores: " + hs_post.error);
            }
            else
            {
                mustRepeat = false;
            }
        }
        while (mustRepeat && repeats < 10);
    }
 
	/// <summary>
	/// Builds an optional filter query: each given parameter is appended with a trailing '&amp;',
	/// and null or empty ones are left out, so with no filters the bare endpoint is requested. The
	/// reply is read as lines of tab-separated fields. When given, the callback runs once at the
	/// end with the parsed rows (possibly empty), or with null if all 10 attempts fail.
	/// </summary>
	public static IEnumerator GetScoresByFBIDandLevel(System.Action<List<string[]>> onGetScores, string name = null, string level = null, string limit = null)
	{
		string url = highScoreByLevelURL;
		if (!string.IsNullOrEmpty(name)) url = url + "name=" + name + '&'; 
		if (!string.IsNullOrEmpty(level)) url = url + "level=" + level + '&'; 
		if (!string.IsNullOrEmpty(limit)) url = url + "limit=" + limit + '&'; 

		List<string []> data = null;

		bool mustRepeat = true;
		int repeats = 0;
		do
		{
			if (repeats > 0) yield return new WaitForSeconds(2);
			repeats++;
			WWW hs_get = new WWW(url);
			yield return hs_get;
			
			if(hs_get.error != null)
			{
				Debug.LogWarning("There was an error getting the high score: " + hs_get.error);
			}
			else
			{
				mustRepeat = false;

				data = new List<string[]>();
				
				string[] lines = hs_get.text.Split(new string[] { "\n", "\n\r" }, System.StringSplitOptions.RemoveEmptyEntries);
				foreach (string line in lines) 
				{
					if (string.IsNullOrEmpty(line)) continue;
					// Empty fields are dropped by the split, so only rows with exactly four
					// non-empty fields are kept; consumers read fields 1 to 3 as level name, score
					// and time.
					string[] strlines = line.Split(new char[]{'\t'}, System.StringSplitOptions.RemoveEmptyEntries);
					if(strlines.Length == 4)
						data.Add(strlines);
				}     
			}
		}
		while(mustRepeat && repeats < 10);

		if (onGetScores != null) onGetScores(data);

	}

    /// <summary>
    /// Downloads up to 100 rows for this player and applies them to local levels through
    /// _onGetScoresLocal.
    /// </summary>
    public IEnumerator GetScoresLocal(string name)
    {
		yield return StartCoroutine(GetScoresByFBIDandLevel(_onGetScoresLocal, name, null, "100"));
	}

	/// <summary>
	/// Field 1 of a row is "&lt;world&gt;_&lt;index&gt;", so "W1_3" selects world "W1" and
	/// LevelsInWorld[3]. For each row with a known world, an integer index, and parseable score and
	/// time, the level's best values are replaced outright (no comparison with local values) and
	/// saved. Levels.Check runs once after the loop, even when the list is empty.
	/// </summary>
	static void _onGetScoresLocal(List<string[]> lines)
	{
		if (lines == null)
		{
			Debug.LogWarning("HSController._onGetScoresLocal : lines == null");
			return;
		}

		foreach (string[] line in lines)
		{
			int score = -1;
			int time = -1;
			
			string[] names = line[1].Split(new char[] { '_' });

			Levels.World set = Levels.GetWorldByName(names[0]);

			if (set != null)
			{
				int iLevel;
				if (int.TryParse(names[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out iLevel))
				{
					Levels.Level level = set.LevelsInWorld[iLevel];
					
					if (level != null)
					{
						bool scoreParsed = int.TryParse(line[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out score);
						bool timeParsed = int.TryParse(line[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out time);
						
						if (scoreParsed && timeParsed)
						{
							level.ScoreBest = score;
							level.TimeBest = time;
							level.SavePrefs();
						}
					}
				}
			}
		}
		
		Levels.Check();
	}
 
	/// <summary>
	/// Posts name, device uuid and their hash, then parses the reply text as a signed integer into
	/// lastStateOfTimeStampCheck. A request error leaves the field untouched; unparsable text makes
	/// TryParse write 0, which CheckUUIDInBase treats as no action.
	/// </summary>
	IEnumerator CheckTimeStamp(string name, string uuid)
	{		
        WWWForm form = new WWWForm();
        form.AddField("name", name);
        form.AddField("uuid", uuid);
        form.AddField("hash", HelpMethods.GetMd5Hash(name + uuid + secretKey));
        
        WWW hs_get = new WWW(checkTimeStampURL, form);
        
        yield return hs_get;
        if(hs_get.error != null)
        {
            Debug.LogWarning("There was an error getting the time stamps: " + hs_get.error);
        }
        else
        {
            int.TryParse(hs_get.text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out lastStateOfTimeStampCheck);    
        }
    }

    /// <summary>
    /// Sends name and uuid as a GET query without a hash; the reply is only checked for request
    /// errors.
    /// </summary>
    IEnumerator SetTimeStamp(string name, string uuid)
    {
		WWW hs_get = new WWW(addTimeStampURL + "name=" + name + "&uuid=" + uuid);
        yield return hs_get;
        if(hs_get.error != null)
        {
			Debug.LogWarning("There was an error getting the high score: " + hs_get.error);
		}
		else if (hs_get.text == "1")
		{
		}
	}
	
	/// <summary>
	/// Posts the given fields plus a hash of name and secretKey in a single attempt. The name
	/// itself is not added as a field; only its hash is sent.
	/// </summary>
	IEnumerator PostStuff(string url, string name, Dictionary<string, string> data)
    {
		string hash = HelpMethods.GetMd5Hash(name + secretKey);

		WWWForm form = new WWWForm();
		form.AddField("hash", hash);
		foreach(KeyValuePair<string, string> pair in data)
		{
			form.AddField(pair.Key, pair.Value);
		}
        
        WWW hs_post = new WWW(url, form);
        yield return hs_post;
        if(hs_post.error != null)
        {
			Debug.LogWarning("There was an error posting the high score: " + hs_post.error);
		}
	}
	
	/// <summary>
	/// Posts only the hash, then parses the reply as "key=value" lines into a dictionary handed to
	/// onGetStuff along with the name. Every line must contain '=' with text on both sides, and
	/// keys must be unique, because values are read by position and added with Dictionary.Add. The
	/// callback runs only on success.
	/// </summary>
	IEnumerator GetStuff(string url, string name, System.Action<string, Dictionary<string, string>> onGetStuff)
	{
		string hash = HelpMethods.GetMd5Hash(name + secretKey);
		
		WWWForm form = new WWWForm();
		form.AddField("hash", hash);
		
		WWW hs_post = new WWW(url, form);
		yield return hs_post;
		if(hs_post.error != null)
		{
			Debug.LogWarning("There was an error posting the high score: " + hs_post.error);
		}
		else
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			string[] splitByLine = hs_post.text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
			char[] splitByEqual = new char[] { '=' };
			foreach(string pairs in splitByLine)
			{
				string[] splitByPair = pairs.Split(splitByEqual, System.StringSplitOptions.RemoveEmptyEntries);
				data.Add(splitByPair[0], splitByPair[1]);
			}

			if (onGetStuff != null) onGetStuff(name, data);
		}
	}
}
#endregion HSController -----------------------------------------------------
