/*
 * Loads the world and level definitions from an XML description and keeps them in static state
 * that the rest of the game reads. Initialize chooses the description text and passes it to
 * SmallXmlParser with LevelsHandler. The handler builds World objects in Worlds and attaches
 * LevelDestroyAll, LevelNoFail or LevelTwoCollumns levels to them, along with their cup options
 * and cup groups. Initialize then sorts the worlds, numbers them and runs Check to settle which
 * ones are open. Each level starts with a copy of CupOptsGeneric that Cup elements override, and
 * its CupsGroups hold text lists that only become usable after Update runs. Best score and time
 * per level are read from and written to a PlayerPrefs store keyed by world name and level number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Xml;
using UnityEngine;

/// <summary>
/// A static registry of the loaded worlds, the current world and level, and the shared generic cup
/// table; nested types reach these members without the Levels prefix.
/// </summary>
public sealed class Levels
{
    /// <summary>
    /// Filled only by LevelsHandler during Initialize, which clears it first; once Initialize
    /// finishes, the list is sorted by World.N and each World.I equals its index.
    /// </summary>
    public static List<World> Worlds = new List<World>(); 
    /// <summary>
    /// Read by Level.CheckStarsByVals, which gives three stars whenever this world holds exactly
    /// one level.
    /// </summary>
    public static World WorldCurrent;
    public static World WorldCurrentLast;
    /// <summary>
    /// When set, CupOption lookups search this level's Cups instead of CupOptsGeneric.
    /// </summary>
    public static Level LevelCurrent;
    /// <summary>
    /// Indexed by cup type number: entry i is a CupOption built from i, so CupOptsGeneric[(int)t]
    /// is the option for type t.
    /// </summary>
    public static CupOption[] CupOptsGeneric;

    /// <summary>
    /// Runs once before the first use of Levels, so CupOptsGeneric exists before any Level
    /// constructor copies it.
    /// </summary>
    static Levels()
    {
        GenerateCupOptsGeneric();
    }

    /// <summary>
    /// Builds one option per CupTypes value below CupTypes.Count, each taking N, type and type
    /// string from its index. Calling it again replaces the array, but levels created earlier keep
    /// the option objects they already copied.
    /// </summary>
    public static void GenerateCupOptsGeneric()
    {
        CupOptsGeneric = new CupOption[(int)CupTypes.Count];
        for (int i = 0; i < (int)CupTypes.Count; i++)
            CupOptsGeneric[i] = new CupOption(i);

        // Only the Hippo entry gets a prefab name from CupChar; every other entry falls back to
        // the name PrefabName derives from its type.
        CupOptsGeneric[(int)CupTypes.Hippo].PrefabName = CupChar.GetCharPrefabName();
    }

    /// <summary>
    /// Returns true when at least one world became open during this call.
    /// </summary>
    public static bool Check()
    {
        // Config.CheckStars runs before any world compares its Stars against
        // Config.StatTotalStars.
        Config.CheckStars();
        bool need = false;
        foreach (World set in Worlds)
        {
            // The loop does not stop at the first true, so every world gets to update OpenedCurr
            // and WasViewed.
            if (set.Check()) need = true;
        }

        return need;
    }

    public static void Initialize()
    {
        // Clearing first lets Initialize run again without duplicating worlds.
        Worlds.Clear();
        StringReader reader = null;
        // A Descriptions.xml in the persistent data folder takes priority over the copy bundled in
        // Resources.
        string path = Application.persistentDataPath + "/Descriptions.xml";

        if (File.Exists(path))
        {
            StreamReader strRdr = null;
            try
            {
                strRdr = new StreamReader(path);
                // The whole file is read into memory, so the stream can be closed in finally
                // before parsing starts.
                reader = new StringReader(strRdr.ReadToEnd());
            }
            catch (Exception e)
            {
                // A read failure is logged and leaves reader null, which makes the bundled
                // resource the fallback.
                Debug.LogError("error loading file " + path + "\n" + e.Message);
            }
            finally
            {
                if (strRdr != null) strRdr.Close();
            }
        }
        if (reader == null)
        {
            // Resources.Load returns null when no TextAsset named Descriptions exists, so the
            // bundled file must be present whenever the persistent one is missing or unreadable.
            TextAsset textXml = Resources.Load<TextAsset>("Descriptions");
            reader = new StringReader(textXml.text);
            
        }

        var parser = new SmallXmlParser();
        var handler = new LevelsHandler();
        // The handler adds to Worlds while parsing, and the order of elements in the file decides
        // which world a level joins and which level a cup or group joins.
        parser.Parse(reader, handler);
        reader.Close();

        // Sorts ascending by the n attribute, so file order does not matter for worlds; a world
        // without n keeps N of -1 and sorts before every world with n of zero or more.
        Worlds.Sort(WorldSorter);
        for (byte i = 0; i < Worlds.Count; i++)
        {
            Worlds[i].I = i;
        }

        // Opening state is settled right after loading, so worlds locked by stars or tags start
        // closed.
        Check();

        Debug.Log("Loaded worlds: " + Worlds.Count.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Orders by N ascending: it returns 1 when the first world's N is larger, -1 when it is
    /// smaller, and 0 on equal N. List.Sort does not keep the file order of equal entries.
    /// </summary>
    public static int WorldSorter(World wrldNext, World wrldPrev)
    {
        return wrldNext.N > wrldPrev.N ? 1 : wrldNext.N < wrldPrev.N ? -1 : 0;
    }

    /// <summary>
    /// Expands a run-length list into a flat array of cup numbers. Each token is either type or
    /// type:count, so the tokens 3:2 and 5 give [3, 3, 5]. j is the next free slot, and an empty
    /// string yields an empty array.
    /// </summary>
    public static void UpdateLists(out int[] array, string str)
    {
        // Empty entries are dropped, so repeated separators do not produce empty tokens that
        // int.Parse would reject.
        string[] s = str.Split(HelpMethods.SEPARATOR_SPACE, StringSplitOptions.RemoveEmptyEntries);
        array = new int[0];
        int j = 0;

        foreach (string item in s)
        {
            string[] cs = item.Split(new[]{':'});
            if (cs.Length <= 0) continue;

            int type = int.Parse(cs[0], CultureInfo.InvariantCulture);
            int count = 1;

            // Only a type:count pair reads a count; a token with more than two colon parts repeats
            // its type once.
            if (cs.Length == 2)
                count = int.Parse(cs[1], CultureInfo.InvariantCulture);

            // The array grows to exactly the size needed: after 3:2 it has length 2, and 5 grows
            // it to 3.
            if (array.Length < j + count)
                Array.Resize(ref array, j + count);

            for (int i = 0; i < count; i++) array[j++] = type;
        }
    }

    /// <summary>
    /// Matches when the world's lowercased name equals name exactly, so callers must pass a
    /// lowercase name; returns null when no world matches.
    /// </summary>
    public static World GetWorldByName(string name)
    {
        return Worlds.FirstOrDefault(world => world.Name.ToLowerInvariant() == name);
    }

    #region CLASSES

    /// <summary>
    /// One world from a World element: display and path data, its levels in file order, and the
    /// lock state that Check keeps up to date.
    /// </summary>
    public class World
    {
        /// <summary>
        /// Level numbers below this count are story levels and the rest are quick levels, unless a
        /// lvls attribute changes TotalStoryLevelsInWorld.
        /// </summary>
        public const int Totalstorylevelsdefault = 18;
        
        /// <summary>
        /// Index in the sorted Worlds list, set by Initialize; as a byte it holds values from 0 to
        /// 255.
        /// </summary>
        public byte I;
        /// <summary>
        /// Sort key from the n attribute; -1 marks a world whose element had no n.
        /// </summary>
        public int N = -1;
        public string Name = "New World";

        /// <summary>
        /// Set from the path attribute, or derived as worlds/&lt;name&gt;/ when name is read while
        /// no path is set.
        /// </summary>
        public string Path;

        public Color TrailClr = Color.white;
        /// <summary>
        /// Eight colours, all set to white after the World attributes are read and then overridden
        /// one by one by Cclr elements.
        /// </summary>
        public Color[] ExplColor = new Color[8];

        /// <summary>
        /// Levels add themselves here in their constructor, so a level's N is its index in this
        /// list.
        /// </summary>
        public List<Level> LevelsInWorld = new List<Level>();
        public bool IsMultilevel = true;

        /// <summary>
        /// Total star count needed to open this world; zero or less means stars never lock it.
        /// </summary>
        public int Stars;
        public int Price;

        public List<string> Tags = new List<string>();
        public int TotalStoryLevelsInWorld = Totalstorylevelsdefault;

        public bool OpenedCurr = true; //param that sets true when world Open in normal game
        /// <summary>
        /// Check clears this whenever the world is locked and never sets it back; SetViewed does.
        /// </summary>
        public bool WasViewed = true;

        public World()
        {
        }

        public void SetViewed()
        {
            WasViewed = true;
        }

        /// <summary>
        /// Recomputes whether the world is open and returns true only on the step from closed to
        /// open. With Stars 20, the world is locked at 15 total stars and opens at 20. A full or
        /// sams tag keeps it locked for as long as Config.Tags lacks the same tag.
        /// </summary>
        public bool Check()
        {
            bool lsb;

            var tagConditionsSucceeded = false;
            // A world with no tags skips the tag checks, so only stars can lock it.
            if (Tags.Count > 0)
            {
               tagConditionsSucceeded |= Tags.Contains("full") && !Config.Tags.Contains("full");
               tagConditionsSucceeded |= Tags.Contains("sams") && !Config.Tags.Contains("sams");
            }
           
            // && binds tighter than ||, so the tag result locks the world even when Stars is zero.
            if (Stars > 0 && Stars > Config.StatTotalStars || tagConditionsSucceeded)
            {
                OpenedCurr = false;
                WasViewed = false;
                lsb = false;
            }
            else if (!OpenedCurr)
            {
                // Reached only when the world was closed before; since OpenedCurr starts true, a
                // world that was never locked never reports an opening.
                OpenedCurr = true;
                lsb = true;

                // The lowercased name is handed to TryPostOpenedWorld once per change from closed
                // to open, not on every Check.
                FacebookUIManagerSkyCups.TryPostOpenedWorld(Name.ToLower());
            }
            else lsb = false;

            return lsb;
        }

        #region EVENTS

        /// <summary>
        /// Formats N with at least two digits: N 3 and name Forest give 03 Forest.
        /// </summary>
        public override string ToString()
        {
            return N.ToString("D2") + " " + Name;
        }

        #endregion
    }

    /// <summary>
    /// Base level data: parsed attributes, best results kept in PlayerPrefs, the per-level cup
    /// table and the cup groups. Subclasses decide how many group slots CupGroups has and which
    /// attributes fill them.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// Stored best values of -1 mean no result yet; CheckStarsByVals gives no stars to any time
        /// at or below DEFAULTTIME.
        /// </summary>
        public const int DEFAULTSCORE = -1;
        public const int DEFAULTTIME = -1;

        public byte N;
        /// <summary>
        /// The PlayerPrefs key, made of the world name and a two-digit level number, for example
        /// Forest_03.
        /// </summary>
        public string NameInDB = string.Empty;
        public string Name = string.Empty;
        public string Text = string.Empty;

        /// <summary>
        /// True for levels whose number is at or past the world's story level count.
        /// </summary>
        public bool IsQuick;

        /// <summary>
        /// Indexed by cup number; it starts as the generic table, and Cup elements replace or
        /// append entries.
        /// </summary>
        public List<CupOption> Cups = new List<CupOption>();

        public World Setting;

        public int CountCupStart;
        public float NewCupTimerDelay;
        /// <summary>
        /// Stays at 10 unless a keyTTL attribute is given.
        /// </summary>
        public float KeyTtl = 10f;
        public int CountCupMax;

        public float TimeWave;
        public float BonusTimeDec;

        public int ScoreBronze;
        public int ScoreSilver;
        public int ScoreGolden;

        public int TimeBronze;
        public int TimeSilver;
        public int TimeGold;

        public int ScoreBest = DEFAULTSCORE;
        public int TimeBest = DEFAULTTIME;

        /// <summary>
        /// One slot per mode; GetCupFromListForMode and ReinitializeAvailibleCups index this array
        /// by mode. Several slots may share the same CupsGroups object.
        /// </summary>
        public CupsGroups[] CupGroups;
        /// <summary>
        /// Default record text, -1_-1, used when no PlayerPrefs entry exists.
        /// </summary>
        private readonly string _DEFAULT_SCORETIME = DEFAULTSCORE + "_" + DEFAULTTIME;

        /// <summary>
        /// Rebuilt by ReinitializeAvailibleCups: the options the current mode may create right now.
        /// </summary>
        public List<CupOption> CurrentCupsForCreate = new List<CupOption>();
        /// <summary>
        /// Every distinct group created for this level, in creation order; a Grp element's N is its
        /// index here.
        /// </summary>
        public List<CupsGroups> CupGroupsSource = new List<CupsGroups>();
        /// <summary>
        /// Scratch list of options that pass the points, time and count filters, refilled on each
        /// ReinitializeAvailibleCups.
        /// </summary>
        protected List<CupOption> CurrentAvailableCups = new List<CupOption>();

        /// <summary>
        /// Registers the level in its world before anything else, so N is the level's position. The
        /// world must already have its lvls attribute applied before its levels are built.
        /// </summary>
        public Level(World set)
        {
            Setting = set;
            N = (byte) Setting.LevelsInWorld.Count;
            Setting.LevelsInWorld.Insert(N, this);
            NameInDB = Setting.Name + '_' + N.ToString("D2");

            // The record is stored as score_time; the default -1_-1 gives ScoreBest and TimeBest
            // of -1.
            var scoreAndTime = PreviewLabs.PlayerPrefs.GetString(NameInDB, _DEFAULT_SCORETIME).Split(new[] {'_'},
                StringSplitOptions.RemoveEmptyEntries);

            // TryParse writes 0 into the field when the text is not a number, so an unreadable
            // stored value reads as 0, not -1.
            int.TryParse(scoreAndTime[0], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out ScoreBest);
            int.TryParse(scoreAndTime[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out TimeBest);

            // With the default of 18 story levels, levels 0 to 17 are story levels and 18 onward
            // are quick.
            IsQuick = N >= set.TotalStoryLevelsInWorld;

            // ToList makes a new list holding the same CupOption objects as CupOptsGeneric. Cup
            // elements can therefore replace entries without touching the generic array, but
            // changing a shared option object changes it in both places.
            Cups = CupOptsGeneric.ToList();
        }

        /// <summary>
        /// Base levels have no behaviour type; each subclass returns the behaviour class that plays
        /// it.
        /// </summary>
        public virtual Type BehaviorType
        {
            get { return null; }
        }

        /// <summary>
        /// Applies one XML attribute of a level element and ignores unknown names; subclasses
        /// handle their own keys before falling back to this.
        /// </summary>
        public virtual void LoadAttr(string attrName, string attrValue)
        {
            switch (attrName)
            {
                case "tt":
                    Name = attrValue;
                    break;
                case "ts":
                    // Turns the two-character sequence backslash n in the attribute into a real
                    // line break.
                    Text = attrValue.Replace("\\n", Environment.NewLine);
                    break;
                case "tnc":
                    NewCupTimerDelay = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                case "ch":
                    CountCupStart = int.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                case "chm":
                    CountCupMax = int.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                case "keyTTL":
                    KeyTtl = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                case "tw":
                    TimeWave = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                case "bonusTimeDec":
                    BonusTimeDec = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                case "lt":
                    // lt takes bronze,silver,gold times or a single time for all three; any other
                    // number of parts leaves the times unchanged.
                    string[] s = attrValue.Split(',');
                    if (s.Length == 3)
                    {
                        TimeBronze = int.Parse(s[0], CultureInfo.InvariantCulture);
                        TimeSilver = int.Parse(s[1], CultureInfo.InvariantCulture);
                        TimeGold = int.Parse(s[2], CultureInfo.InvariantCulture);
                    }
                    else if (s.Length == 1)
                    {
                        TimeBronze = TimeSilver = TimeGold = int.Parse(s[0], CultureInfo.InvariantCulture);
                    }
                    break;

                // ls follows the same one-or-three rule for scores.
                case "ls":
                    s = attrValue.Split(',');
                    if (s.Length == 3)
                    {
                        ScoreBronze = int.Parse(s[0], CultureInfo.InvariantCulture);
                        ScoreSilver = int.Parse(s[1], CultureInfo.InvariantCulture);
                        ScoreGolden = int.Parse(s[2], CultureInfo.InvariantCulture);
                    }
                    else if (s.Length == 1)
                    {
                        ScoreBronze = ScoreSilver = ScoreGolden = int.Parse(s[0], CultureInfo.InvariantCulture);
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves the r and n cup types; subclasses also reparse their group strings after this.
        /// </summary>
        public virtual void Update()
        {
            UpdateCups();
        }

        /// <summary>
        /// Deals start cups in rotation: it takes the first type in the mode's StartCups, moves it
        /// to the end and returns that option. StartCups [2, 5] therefore returns Cups[2], then
        /// Cups[5], then Cups[2] again. Returns null when the mode has no slot, no group or an
        /// empty list.
        /// </summary>
        public virtual CupOption GetCupFromListForMode(int mode)
        {
            if (CupGroups.Length <= mode || CupGroups[mode] == null || CupGroups[mode].StartCups.Count <= 0)
                return null;

            int type = CupGroups[mode].StartCups[0];

            // A negative type ends the sequence: the list is cleared, so this call and all later
            // ones return null until CupsGroups.Update reparses StartCupsS.
            if (type >= 0)
            {
                CupGroups[mode].StartCups.RemoveAt(0);
                CupGroups[mode].StartCups.Add(type);
                // type is used as an index into Cups, so it must be below Cups.Count.
                return Cups[type];
            }
            CupGroups[mode].StartCups.Clear();
            return null; //none
        }

        /// <summary>
        /// Gives a concrete type to options whose type string is not a number. Numeric options are
        /// collected first so that r can pick a type not already in use.
        /// </summary>
        private void UpdateCups()
        {
            List<int> types = new List<int>();
            List<CupOption> temp = new List<CupOption>();
            foreach (CupOption cupOption in Cups)
            {
                int outInt;
                // outInt only tests the string; the type recorded is CupTypeInt, which matches it
                // for options built from a number.
                if (int.TryParse(cupOption.CupTypeStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out outInt))
                {
                    if (!types.Contains(cupOption.CupTypeInt)) types.Add(cupOption.CupTypeInt);
                }
                else temp.Add(cupOption);
            }

            foreach (CupOption cupOption in temp)
            {
                // Only the first character is checked, so any string starting with r is random and
                // any starting with n is none; other strings keep their type.
                switch (cupOption.CupTypeStr[0])
                {
                    // Picks among the basic types 0 to DEFAULTSCPECIALCUPLASTNUM that no numeric
                    // option already uses: with numeric types 0, 1 and 2, the pick is one of 3 to
                    // 7. The choice is made again on every Update.
                    case 'r':
                        List<int> allNums = new List<int>();

                        for (int i = 0; i <= CupOption.DEFAULTSCPECIALCUPLASTNUM; i++)
                            allNums.Add(i);

                        // tempList keeps the full 0 to 7 range from before used types are removed,
                        // for the fallback pick when all eight are taken.
                        int[] tempList = new int[allNums.Count];
                        allNums.CopyTo(tempList);

                        foreach (int type in types)
                        {
                            if (allNums.Contains(type))
                                allNums.Remove(type);
                        }

                        // Random.Range with int arguments excludes the upper bound, so the index
                        // stays inside the list.
                        if (allNums.Count > 0)
                            cupOption.CupTypeInt = allNums[UnityEngine.Random.Range(0, allNums.Count)];
                        else cupOption.CupTypeInt = tempList[UnityEngine.Random.Range(0, tempList.Length)];

                        cupOption.CupType = (CupTypes) cupOption.CupTypeInt;
                        break;

                    case 'n':
                        cupOption.CupType = CupTypes.None;
                        cupOption.CupTypeInt = (int)CupTypes.None;
                        break;
                }
            }
        }

        /// <summary>
        /// Works in two stages: it filters Cups by points, time on level and how many of each type
        /// were already thrown, then keeps the options whose N appears in the mode's AllowedCups.
        /// mode must be a valid index into CupGroups, and AllowedCups is only filled once
        /// CupsGroups.Update has run.
        /// </summary>
        public virtual void ReinitializeAvailibleCups(int points, int allCups, int mode)
        {
            CurrentAvailableCups.Clear();

            foreach (CupOption cupOption in Cups)
            {
                // A zero PointsMax, CountSameMax or TimeMax means no upper limit, while the
                // minimums always apply. With PointsMin 10 and PointsMax 0, the option is
                // available from 10 points on.
                if (cupOption.PointsMin <= points)
                {
                    if (cupOption.PointsMax == 0 || cupOption.PointsMax >= points)
                    {
                        // Config.ThrowedCupsByType is indexed by CupTypeInt, so it needs an entry
                        // for every type whose option has a non-zero CountSameMax.
                        if (cupOption.CountSameMax == 0 ||
                            cupOption.CountSameMax >= Config.ThrowedCupsByType[cupOption.CupTypeInt])
                        {
                            if (cupOption.TimeMin <= Config.TimeOnLevel)
                            {
                                if (cupOption.TimeMax == 0 || cupOption.TimeMax >= Config.TimeOnLevel)
                                {
                                    CurrentAvailableCups.Add(cupOption);
                                }

                            }
                        }
                    }
                }
            }

            CurrentCupsForCreate.Clear();

            // A mode with no group or no allowed list leaves CurrentCupsForCreate empty.
            if (CupGroups[mode] != null && CupGroups[mode].AllowedCups != null)
            {
                // The result follows AllowedCups order, repeats included: AllowedCups [3, 3, 5]
                // with options 3 and 5 available gives option 3 twice, then option 5.
                foreach (int i in CupGroups[mode].AllowedCups)
                {
                    foreach (CupOption cupOption in CurrentAvailableCups)
                    {
                        if (i == cupOption.N) CurrentCupsForCreate.Add(cupOption);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the record in the score_time form that the constructor reads back.
        /// </summary>
        public void SavePrefs()
        {
            PreviewLabs.PlayerPrefs.SetString(NameInDB, ScoreBest + "_" + TimeBest);
        }

        /// <summary>
        /// Stars earned by the stored best time, through CheckStarsByVals.
        /// </summary>
        public int CheckStars()
        {
            return CheckStarsByVals(ScoreBest, TimeBest);
        }

        /// <summary>
        /// Awards stars by time alone, with lower being better. With bronze 60, silver 45 and gold
        /// 30: 50 earns 1, 40 earns 2, 30 or less earns 3, and anything over 60 earns 0. A time of
        /// -1 or below means no result and earns 0.
        /// </summary>
        public byte CheckStarsByVals(int scores, float time)
        {
            // A current world with exactly one level always yields three stars, before the time is
            // checked.
            if (Levels.WorldCurrent != null && Levels.WorldCurrent.LevelsInWorld.Count == 1) return 3;
            if (time <= DEFAULTTIME) return 0;
            // All three thresholds at zero means the level has no time targets, so any recorded
            // time earns three stars.
            if (TimeBronze == TimeSilver && TimeSilver == TimeGold && TimeGold == 0) return 3;
            if (time > TimeBronze) return 0;
            if (time > TimeSilver) return 1;
            return time <= TimeGold ? (byte) 3 : (byte) 2;
        }
        #region EVENTS

        public override string ToString()
        {
            return NameInDB + ":" + Name;
        }

        #endregion
    }

    /// <summary>
    /// Level with five group slots: startCups and cupsCollumn fill slot 0, cupsTimer fills slot 1,
    /// the cupsLeft attributes fill slot 2, the cupsRight attributes fill slot 3, and cupsHelp
    /// fills slot 4.
    /// </summary>
    public class LevelDestroyAll : Level
    {
        public bool FixedCupSetPosition;
        public int TotalCupsForThrow = -1;

        public LevelDestroyAll(World set): base(set)
        {
            // Slot 4 exists from the start with AllowedCupsS 8, so cupsHelp can write to it
            // without a null check. This group is always the first in CupGroupsSource, with N 0.
            CupGroups = new CupsGroups[5];
            CupGroups[4] = new CupsGroups {N = CupGroupsSource.Count, AllowedCupsS = "8"};
            CupGroupsSource.Add(CupGroups[4]);
        }

        public override Type BehaviorType
        {
            get { return typeof (LevelBehaviourDestroyAll); }
        }

        public override void LoadAttr(string attrName, string attrValue)
        {
            switch (attrName)
            {
                case "startCups":
                    // The first of startCups or cupsCollumn creates slot 0 and points every
                    // still-empty slot at it; slot 4 is already set, so only slots 1 to 3 can be
                    // aliased. Later attributes for those slots detect the alias and replace it.
                    if (CupGroups[0] == null)
                    {
                        CupGroups[0] = new CupsGroups();
                        CupGroupsSource.Add(CupGroups[0]);
                        for (int i = 1; i < CupGroups.Length; i++)
                            if (CupGroups[i] == null) CupGroups[i] = CupGroups[0];
                    }
                    CupGroups[0].StartCupsS = attrValue;
                    break;
                case "cupsCollumn":
                    if (CupGroups[0] == null)
                    {
                        CupGroups[0] = new CupsGroups();
                        CupGroupsSource.Add(CupGroups[0]);
                        for (int i = 1; i < CupGroups.Length; i++)
                            if (CupGroups[i] == null) CupGroups[i] = CupGroups[0];
                    }
                    CupGroups[0].AllowedCupsS = attrValue;
                    break;
                case "cupsTimer":
                    // A new group takes the slot when it is empty or only shares slot 0, so
                    // cupsTimer works whether it comes before or after startCups. The new group's
                    // N is its slot number, not its position in CupGroupsSource.
                    if (CupGroups[1] == null || CupGroups[1] == CupGroups[0])
                    {
                        CupGroups[1] = new CupsGroups { N = 1 };
                        CupGroupsSource.Add(CupGroups[1]);
                    }
                    CupGroups[1].AllowedCupsS = attrValue;
                    break;
                case "cupsLeftStart":
                    // cupsLeftStart and cupsLeft both target slot 2, so whichever comes second
                    // reuses the group the first one created.
                    if (CupGroups[2] == null || CupGroups[2] == CupGroups[0])
                    {
                        CupGroups[2] = new CupsGroups { N = 2 };
                        CupGroupsSource.Add(CupGroups[2]);
                    }
                    CupGroups[2].StartCupsS = attrValue;
                    break;
                case "cupsLeft":
                    if (CupGroups[2] == null || CupGroups[2] == CupGroups[0])
                    {
                        CupGroups[2] = new CupsGroups { N = 2 };
                        CupGroupsSource.Add(CupGroups[2]);
                    }
                    CupGroups[2].AllowedCupsS = attrValue;
                    break;

                case "cupsRightStart":
                    // The same rule applies to slot 3 for the two right-side attributes.
                    if (CupGroups[3] == null || CupGroups[3] == CupGroups[0])
                        {
                            CupGroups[3] = new CupsGroups { N = 3 };
                            CupGroupsSource.Add(CupGroups[3]);
                        }
                    CupGroups[3].StartCupsS = attrValue;
                    break;
                case "cupsRight":
                    if (CupGroups[3] == null || CupGroups[3] == CupGroups[0])
                        {
                            CupGroups[3] = new CupsGroups { N = 3 };
                            CupGroupsSource.Add(CupGroups[3]);
                        }
                    CupGroups[3].AllowedCupsS = attrValue;
                    break;
                case "cupsHelp":
                    CupGroups[4].AllowedCupsS = attrValue;
                    break;

                case "totalCupsForThrow":
                    TotalCupsForThrow = int.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;
                case "isFixedPosition":
                    FixedCupSetPosition = Boolean.Parse(attrValue);
                    break;
                
                case "chanceSpecialCollumn":
                    // These chance attributes only reach slots that exist when they are read, so
                    // they must follow the attributes that create the groups. While slots 2 and 3
                    // still share slot 0, chanceSpecial changes slot 0's chance.
                    if(CupGroups[0] != null) CupGroups[0].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture); 
                    break;
                
                case "chanceSpecialTimer":
                    if(CupGroups[1] != null) CupGroups[1].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture); 
                    break;
                
                case "chanceSpecial":
                    if (CupGroups[2] != null) CupGroups[2].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    if (CupGroups[3] != null) CupGroups[3].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                default:
                    // Keys not handled here fall through to the base level attributes.
                    base.LoadAttr(attrName, attrValue);
                    break;
            }
        }

        /// <summary>
        /// Reparses every filled slot; a group shared by several slots is reparsed once per slot,
        /// with the same result each time.
        /// </summary>
        public override void Update()
        {
            base.Update();
            for (int i = 0; i < 5; i++)
            {
                if (CupGroups[i] != null) CupGroups[i].Update();
            }
        }

        public override void ReinitializeAvailibleCups(int points, int allCups, int mode)
        {
            base.ReinitializeAvailibleCups(points, allCups, mode);
        }
    }

    /// <summary>
    /// Level with two group slots, both created in the constructor, so its attributes write to them
    /// without null checks: slot 0 takes the column and start attributes, slot 1 the timer
    /// attributes.
    /// </summary>
    public class LevelNoFail : Level
    {
        public bool FixedCupSetPosition;
        public int TotalCupsForThrow = -1;

        public LevelNoFail(World set): base(set)
        {
            CupGroups = new CupsGroups[2];
            for (int i = 0; i < 2; i++)
                CupGroups[i] = new CupsGroups();
        }

        public override Type BehaviorType
        {
            get { return typeof (LevelBehaviourNoFail); }
        }

        public override void LoadAttr(string attrName, string attrValue)
        {
            switch (attrName)
            {
                case "startCups":
                    CupGroups[0].StartCupsS = attrValue;
                    break;
                case "cupsCollumn":
                    CupGroups[0].AllowedCupsS = attrValue;
                    break;
                case "cupsTimer":
                    CupGroups[1].AllowedCupsS = attrValue;
                    break;

                case "totalCupsForThrow":
                    TotalCupsForThrow = int.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;
                case "isFixedPosition":
                    FixedCupSetPosition = Boolean.Parse(attrValue);
                    break;

                case "chanceSpecialCollumn":
                    CupGroups[0].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;
                case "chanceSpecialTimer":
                    CupGroups[1].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                // chanceSpecial sets the same chance on both slots.
                case "chanceSpecial":
                    CupGroups[0].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    CupGroups[1].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                default:
                    base.LoadAttr(attrName, attrValue);
                    break;
            }
        }

        public override void Update()
        {
            base.Update();
            CupGroups[0].Update();
            CupGroups[1].Update();
        }

        public override void ReinitializeAvailibleCups(int points, int allCups, int mode)
        {
            base.ReinitializeAvailibleCups(points, allCups, mode);
        }
    }

    /// <summary>
    /// Level with four group slots: the left group in 0, the right group in 1, and timer groups in
    /// 2 and 3. The left and right groups also fill slots 2 and 3 while those are still empty.
    /// </summary>
    public class LevelTwoCollumns : Level
    {
        public bool FixedCupSetPosition;
        public int TotalCupsForThrow = -1;

        /// <summary>
        /// Heights from c1h and c2h; they stay zero when the attributes are missing.
        /// </summary>
        public int Collumn1Height;
        public int Collumn2Height;

        public LevelTwoCollumns(World set): base(set)
        {
            // All four slots start empty and are only filled by attributes or Grp elements; Update
            // calls every slot, so each one must be filled by then.
            CupGroups = new CupsGroups[4];
        }

        public override Type BehaviorType
        {
            get { return typeof (LevelBehaviourTwoCollumns); }
        }

        public override void LoadAttr(string attrName, string attrValue)
        {
            switch (attrName)
            {
                case "c1h":
                    Collumn1Height = int.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;
                case "c2h":
                    Collumn2Height = int.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;
                case "cupsLeft":
                    if (CupGroups[0] == null)
                    {
                        CupGroups[0] = new CupsGroups();
                        CupGroupsSource.Add(CupGroups[0]);
                        // Slot 2 borrows the left group until a cupsTimer attribute gives it its
                        // own.
                        if (CupGroups[2] == null) CupGroups[2] = CupGroups[0];
                    }
                    CupGroups[0].AllowedCupsS = attrValue;
                    break;
                case "cupsLeftStart":
                    if (CupGroups[0] == null)
                    {
                        CupGroups[0] = new CupsGroups();
                        CupGroupsSource.Add(CupGroups[0]);
                        if (CupGroups[2] == null) CupGroups[2] = CupGroups[0];
                    }
                    CupGroups[0].StartCupsS = attrValue;
                    break;
                case "cupsRight":
                    if (CupGroups[1] == null || CupGroups[1] == CupGroups[0])
                    {
                        CupGroups[1] = new CupsGroups { N = 1 };
                        CupGroupsSource.Add(CupGroups[1]);
                        // Slot 3 borrows the right group until cupsTimer replaces it.
                        if (CupGroups[3] == null) CupGroups[3] = CupGroups[1];
                    }
                    CupGroups[1].AllowedCupsS = attrValue;
                    break;
                case "cupsRightStart":
                    if (CupGroups[1] == null || CupGroups[1] == CupGroups[0])
                    {
                        CupGroups[1] = new CupsGroups { N = 1 };
                        CupGroupsSource.Add(CupGroups[1]);
                        if (CupGroups[3] == null) CupGroups[3] = CupGroups[1];
                    }
                    CupGroups[1].StartCupsS = attrValue;
                    break;
                case "cupsTimer":
                    // When slot 2 is empty or still shares slot 0, a new group goes into slot 2
                    // and slot 3 is pointed at the same object, replacing any right-group alias.
                    // If slot 2 already had its own group, slot 3 keeps what it held and also gets
                    // the allowed list.
                    if (CupGroups[2] == null || CupGroups[2] == CupGroups[0])
                    {
                        CupGroups[2] = new CupsGroups { N = 2 };
                        CupGroupsSource.Add(CupGroups[2]);
                        CupGroups[3] = CupGroups[2];
                    }
                    CupGroups[2].AllowedCupsS = attrValue;
                    CupGroups[3].AllowedCupsS = attrValue;
                    break;

                case "chanceSpecialCollumn":
                    // Both column slots must exist before this attribute is read.
                    CupGroups[0].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    CupGroups[1].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;
                
                case "chanceSpecialTimer":
                    CupGroups[2].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    CupGroups[3].ChanceSpecial = float.Parse(attrValue, CultureInfo.InvariantCulture);
                    break;

                default:
                    base.LoadAttr(attrName, attrValue);
                    break;
            }
        }

        public override void Update()
        {
            base.Update();
            CupGroups[0].Update();
            CupGroups[1].Update();
            CupGroups[2].Update();
            CupGroups[3].Update();
        }
    }

    /// <summary>
    /// Holds the cup lists for one mode as text, in StartCupsS and AllowedCupsS, and in parsed
    /// form, in StartCups and AllowedCups; the parsed forms only change when Update runs.
    /// </summary>
    public class CupsGroups
    {
        /// <summary>
        /// Position in the level's CupGroupsSource for groups from Grp elements, or the slot number
        /// for groups created by attributes.
        /// </summary>
        public int N;

        public int[] AllowedCups;
        public string AllowedCupsS;
        /// <summary>
        /// The order in which GetCupFromListForMode deals start cups; that method rotates the list
        /// in place.
        /// </summary>
        public List<int> StartCups = new List<int>();
        public string StartCupsS;

        /// <summary>
        /// Set from chc on Grp elements or from the chanceSpecial attributes.
        /// </summary>
        public float ChanceSpecial;

        public CupsGroups()
        {
        }

        /// <summary>
        /// Rebuilds both parsed lists from their strings. Each regex match in StartCupsS is type or
        /// type:count and adds count copies, so 2:3 gives [2, 2, 2]. Rebuilding undoes any rotation
        /// or clearing done by GetCupFromListForMode, and empty strings leave the existing lists as
        /// they are.
        /// </summary>
        public void Update()
        {
            if (!string.IsNullOrEmpty(StartCupsS))
            {
                StartCups.Clear();
                foreach (Match m in HelpMethods.Regex.Matches(StartCupsS))
                {
                    string[] cs = m.Value.Split(new[] {':'});
                    if (cs.Length <= 0) continue;

                    int type = int.Parse(cs[0], CultureInfo.InvariantCulture);
                    int count = 1;

                    // Unlike UpdateLists, any match with a second part reads a count.
                    if (cs.Length > 1)
                        count = int.Parse(cs[1], CultureInfo.InvariantCulture);

                    for (int i = 0; i < count; i++) StartCups.Add(type);
                }
            }

            if (!string.IsNullOrEmpty(AllowedCupsS))
            {
                // AllowedCups is replaced with a fresh array each time.
                UpdateLists(out AllowedCups, AllowedCupsS);
            }
        }

        /// <summary>
        /// Writes the group back in Grp attribute form: N 2 with StartCupsS 1 2 and AllowedCupsS 3
        /// gives 2 ord="1 2" rnd="3".
        /// </summary>
        public override string ToString()
        {
            string g = N.ToString(CultureInfo.InvariantCulture);
            string o = string.IsNullOrEmpty(StartCupsS) ? string.Empty : " ord=\"" + StartCupsS + '"';
            string r = string.IsNullOrEmpty(AllowedCupsS) ? string.Empty : " rnd=\"" + AllowedCupsS + '"';

            return g + o + r;
        }
    }

    /// <summary>
    /// Spawn rules for one cup type in a level: selection weight, point and time windows, count
    /// limits, prefab and size multiplier.
    /// </summary>
    public class CupOption
    {
        /// <summary>
        /// Types 0 to 7 are basic; a higher type number marks an option as special, and the r type
        /// picks only from 0 to 7.
        /// </summary>
        public const int DEFAULTSCPECIALCUPLASTNUM = 7;
        /// <summary>
        /// Index of the option in the level's Cups list, and the number that AllowedCups refers to.
        /// </summary>
        public int N;
        public float Chance = 1;
        public int CountSameMax;
        public int CountAllMin;
        public int CountAllMax;

        /// <summary>
        /// Window compared with Config.TimeOnLevel; a TimeMax of 0 means no upper bound.
        /// </summary>
        public float TimeMin;
        public float TimeMax;

        /// <summary>
        /// Window compared with the current points in ReinitializeAvailibleCups; a PointsMax of 0
        /// means no upper bound.
        /// </summary>
        public int PointsMin;
        public int PointsMax;

        public CupTypes CupType = CupTypes.None;
        /// <summary>
        /// The type as written in the file: either a number or a word handled by UpdateCups, such
        /// as r or n.
        /// </summary>
        public string CupTypeStr;
        /// <summary>
        /// The numeric type; for r it is set by UpdateCups, and for a non-numeric string it starts
        /// as 0.
        /// </summary>
        public int CupTypeInt;

        public bool IsSpecial;

        private string _prefabName;

        public float RadiusMul = 1;

        public CupOption()
        {
        }

        /// <summary>
        /// N, type and type string all come from the same number, so generic option i describes
        /// type i.
        /// </summary>
        public CupOption(int cupTypeInt)
        {
            N = cupTypeInt;
            CupType = (CupTypes) cupTypeInt;
            CupTypeInt = cupTypeInt;
            CupTypeStr = cupTypeInt.ToString(CultureInfo.InvariantCulture);
            IsSpecial = cupTypeInt > DEFAULTSCPECIALCUPLASTNUM;
        }

        public CupOption(CupTypes cupType)
        {
            CupType = cupType;
            CupTypeInt = (int) cupType;
            N = CupTypeInt;
            CupTypeStr = CupTypeInt.ToString(CultureInfo.InvariantCulture);
            IsSpecial = CupTypeInt > DEFAULTSCPECIALCUPLASTNUM;
        }

        /// <summary>
        /// Falls back to Cup followed by the CupType value as text when no prefab name was set or
        /// an empty one was.
        /// </summary>
        public string PrefabName
        {
            get
            {
                return string.IsNullOrEmpty(_prefabName) ? "Cup" + CupType : _prefabName;
            }
            set { _prefabName = value; }
        }

        /// <summary>
        /// Searches the current level's options for the first one with this type number and returns
        /// null if none matches. With no current level, it indexes the generic table, which needs
        /// the number to be below CupTypes.Count.
        /// </summary>
        public static CupOption ReturnCupOptionByCupTypeInt(int cupTypeInt)
        {
            return LevelCurrent != null
                ? LevelCurrent.Cups.FirstOrDefault(cupOpt => cupOpt.CupTypeInt == cupTypeInt)
                : CupOptsGeneric[cupTypeInt];
        }

        /// <summary>
        /// Passing generic as true skips the level lookup and always uses the generic table.
        /// </summary>
        public static CupOption ReturnCupOptionByCupType(CupTypes cupType, bool generic = false)
        {
            return LevelCurrent != null && !generic
                ? LevelCurrent.Cups.FirstOrDefault(cupOpt => cupOpt.CupType == cupType)
                : CupOptsGeneric[(int)cupType];
        }

        #region EVENTS

        public override string ToString()
        {
            return N.ToString("D2") + " " + CupType;
        }

        #endregion
    }

    /// <summary>
    /// Builds worlds and levels from the parser's start-element events. Only start events are used,
    /// so nesting comes from order: a level joins the last World seen, and Cup and Grp elements
    /// join the last level seen.
    /// </summary>
    private class LevelsHandler : SmallXmlParser.IContentHandler
    {
        /// <summary>
        /// The most recent World; Cclr and level elements need one before them.
        /// </summary>
        private World _set;
        private Level _newLevel;

        public LevelsHandler()
        {
        }

        #region IContentHandler Members

        /// <summary>
        /// Handles each element by name through a series of separate if checks, and each element
        /// name matches only one of them.
        /// </summary>
        public void OnStartElement(string name, SmallXmlParser.IAttrList attrs)
        {
            if (name == "World")
            {
                _set = new World();
                Worlds.Add(_set);
                for (int i = 0; i < attrs.Length; i++)
                {
                    switch (attrs.Names[i])
                    {
                        case "n":
                            _set.N = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            break;

                        case "name":
                            _set.Name = attrs.Values[i];
                            // Path defaults to worlds/<name>/ only while no path is set: a path
                            // attribute after name overrides it, and one before name is kept. For
                            // name Forest, the default is worlds/Forest/.
                            if (string.IsNullOrEmpty(_set.Path)) _set.Path = "worlds/" + _set.Name + "/";
                            break;

                        case "c":
                            _set.TrailClr = HelpMethods.ParseColor(attrs.Values[i]);
                            break;

                        case "isMul":
                            _set.IsMultilevel = Boolean.Parse(attrs.Values[i]);
                            break;

                        case "stars":
                            _set.Stars = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            break;

                        case "path":
                            _set.Path = attrs.Values[i];
                            break;

                        case "lvls":
                            _set.TotalStoryLevelsInWorld = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            break;

                        case "tags":
                            // Tags are split on spaces with empty entries dropped, so tags="full
                            // sams" gives two tags.
                            _set.Tags = attrs.Values[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            break;
					}
                }

                // The colours are reset after the attributes, so every World starts with eight
                // white entries that Cclr elements then change.
                for (int i = 0; i < 8; i++)
                    _set.ExplColor[i] = Color.white;
            }
            
            if(name == "Cclr") {
                // Attributes are read by position: the first is the colour index, 0 to 7, and the
                // second is the colour text.
                _set.ExplColor[int.Parse(attrs.Values[0], CultureInfo.InvariantCulture)] = HelpMethods.ParseColor(attrs.Values[1]);
            }
            
            if (name == "Level" && _set != null)
            {
                // A plain Level element builds a LevelDestroyAll, while LevelNF and LevelTC build
                // the other two kinds. Attributes are applied in file order, which matters for the
                // slot rules in each LoadAttr.
                _newLevel = new LevelDestroyAll(_set);
                for (int i = 0; i < attrs.Length; i++)
                {
                    _newLevel.LoadAttr(attrs.Names[i], attrs.Values[i]);
                }
            }
            
            if (name == "LevelNF" && _set != null)
            {
                _newLevel = new LevelNoFail(_set);
                for (int i = 0; i < attrs.Length; i++)
                {
                    _newLevel.LoadAttr(attrs.Names[i], attrs.Values[i]);
                }
            }
            
            if (name == "LevelTC" && _set != null)
            {
                _newLevel = new LevelTwoCollumns(_set);
                for (int i = 0; i < attrs.Length; i++)
                {
                    _newLevel.LoadAttr(attrs.Names[i], attrs.Values[i]);
                }
            }
            
            // The n attribute must come first, since every other attribute is skipped while cupOpt
            // is still null.
            if (name == "Cup" && _newLevel != null)
            {
                CupOption cupOpt = null;
                for (int i = 0; i < attrs.Length; i++)
                {
                    switch (attrs.Names[i])
                    {
                        case "n":
                            int n = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            cupOpt = new CupOption(n);
                            // An n at or past the end appends instead of placing the option at
                            // index n: with 15 options, n 20 is added at index 15 but keeps N 20.
                            if (n >= _newLevel.Cups.Count) _newLevel.Cups.Add(cupOpt);
                            else _newLevel.Cups[n] = cupOpt;
                            break;

                        case "t":
                            if (cupOpt != null)
                            {
                                cupOpt.CupTypeStr = attrs.Values[i];
                                // TryParse writes 0 into CupTypeInt when the text is not a number,
                                // so r and n options start at type 0 until UpdateCups runs. A
                                // non-numeric string other than n keeps the CupType set from n.
                                if (int.TryParse(cupOpt.CupTypeStr, NumberStyles.Integer, CultureInfo.InvariantCulture,
                                    out cupOpt.CupTypeInt))
                                {
                                    cupOpt.IsSpecial = cupOpt.CupTypeInt > CupOption.DEFAULTSCPECIALCUPLASTNUM;
                                    cupOpt.CupType = (CupTypes) cupOpt.CupTypeInt;
                                }
                                else if (cupOpt.CupTypeStr == "n")
                                {
                                    // The string n marks a slot with no cup.
                                    cupOpt.IsSpecial = false;
                                    cupOpt.CupType = CupTypes.None;
                                }
                            }
                            break;

                        case "p":
                            if (cupOpt != null)
                            {
                                cupOpt.PrefabName = attrs.Values[i];
                            }
                            break;

                        case "spec":
                            if (cupOpt != null)
                            {
                                // spec overrides the special flag only if it comes after t, since
                                // a numeric t sets the flag again.
                                cupOpt.IsSpecial = bool.Parse(attrs.Values[i]);
                            }
                            break;

                        case "smi":
                            if (cupOpt != null)
                            {
                                cupOpt.PointsMin = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;

                        case "sma":
                            if (cupOpt != null)
                            {
                                cupOpt.PointsMax = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;

                        case "csma":
                            if (cupOpt != null)
                            {
                                cupOpt.CountSameMax = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;

                        case "cami":
                            if (cupOpt != null)
                            {
                                cupOpt.CountAllMin = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;

                        case "cama":
                            if (cupOpt != null)
                            {
                                cupOpt.CountAllMax = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;

                        case "tmi":
                            if (cupOpt != null)
                            {
                                cupOpt.TimeMin = float.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;

                        case "tma":
                            if (cupOpt != null)
                            {
                                cupOpt.TimeMax = float.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;

                        case "chc":
                            if (cupOpt != null)
                            {
                                cupOpt.Chance = float.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;
                        case "r":
                            if (cupOpt != null)
                            {
                                cupOpt.RadiusMul = float.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            }
                            break;
                    }
                }
            }

            if (name == "Grp" && _newLevel != null)
            {

                // The group's N is its index in CupGroupsSource, and the group stays there even if
                // no m attribute places it in a slot.
                CupsGroups cupsGrp = new CupsGroups { N = _newLevel.CupGroupsSource.Count };
                _newLevel.CupGroupsSource.Add(cupsGrp);
                for (int i = 0; i < attrs.Length; i++)
                {
                    switch (attrs.Names[i])
                    {
                        // m lists the modes this group serves, separated by single spaces. Numbers
                        // at or beyond the level's slot count are skipped, and a later Grp for the
                        // same mode replaces the earlier one.
                        case "m":
                            string[] s = attrs.Values[i].Split(new[] {' '});
                            foreach (string s1 in s)
                            {
                                int m = byte.Parse(s1, CultureInfo.InvariantCulture);
                                if (m < _newLevel.CupGroups.Length) _newLevel.CupGroups[m] = cupsGrp;
                            }
                            break;

                        case "cnt":
                            // cnt allows cup numbers 0 to cnt-1: cnt 3 gives 0 1 2, appended after
                            // any list already set, and zero or less changes nothing.
                            int cnt = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            if (cnt > 0)
                            {
                                if (string.IsNullOrEmpty(cupsGrp.AllowedCupsS)) cupsGrp.AllowedCupsS = string.Empty;
                                for (int j = 0; j < cnt; j++)
                                    cupsGrp.AllowedCupsS += ' ' + j.ToString(CultureInfo.InvariantCulture);
                                cupsGrp.AllowedCupsS = cupsGrp.AllowedCupsS.TrimStart();
                            }
                            break;

                        case "rnd":
                            // rnd replaces the allowed list, including one built by an earlier
                            // cnt.
                            cupsGrp.AllowedCupsS = attrs.Values[i];
                            break;

                        case "ord":
                            cupsGrp.StartCupsS = attrs.Values[i];
                            break;

                        case "chc":
                            cupsGrp.ChanceSpecial = float.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The remaining parser callbacks need no handling, because levels are built entirely from
        /// start-element events.
        /// </summary>
        public void OnStartParsing(SmallXmlParser parser)
        {
        }

        public void OnEndParsing(SmallXmlParser parser)
        {
        }

        public void OnEndElement(string name)
        {
        }

        public void OnChars(string s)
        {
        }

        public void OnIgnorableWhitespace(string s)
        {
        }

        public void OnProcessingInstruction(string name, string text)
        {
        }

        #endregion
    }

    #endregion
}
