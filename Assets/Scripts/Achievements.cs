/*
 * Loads achievement definitions from the "Achievements" XML resource into AchievementsAll and
 * unlocks them by testing each one's parameter against game statistics. Initialize parses the XML
 * through AchievementsHandler, which numbers entries in file order and marks as reached those
 * whose number is already in Config.Achieves, so Config.Init must run first. Check evaluates every
 * still-unreached entry, records new unlocks at the front of Config.Achieves and reports whether
 * any occurred; Reset clears both. GetAtlas maps a flat icon index to one of two loaded textures
 * and a cell within it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

public class Achievements
{
    /// <summary>
    /// One achievement definition plus its progress flags; N is its position in the XML and is the
    /// number stored in Config.Achieves.
    /// </summary>
    public class Achievement
    {
        public byte N;

        public string StrInfo;
        public string StrName;
        /// <summary>
        /// StrParam selects the test in Check and StrValue holds its threshold as text; an empty
        /// StrParam matches no case in Check, so such an entry is never reached.
        /// </summary>
        public string StrParam = string.Empty;
        public string StrValue = string.Empty;

        public bool Reached;
        /// <summary>
        /// WasViewed stays false for achievements unlocked by Check, which lets callers tell them
        /// apart from those loaded as already reached, until SetViewed is called.
        /// </summary>
        public bool WasViewed;

        public void SetViewed()
        {
            WasViewed = true;
        }
    }

    /// <summary>
    /// Reacts only to start tags; all other parser callbacks do nothing.
    /// </summary>
    private class AchievementsHandler : SmallXmlParser.IContentHandler
    {
        private Achievement _achiev;
        /// <summary>
        /// Running counter that gives each Achiev element its N in document order, starting at 0;
        /// as a byte it wraps after 256 entries.
        /// </summary>
        private byte        _n;

        public void OnStartElement(string name, SmallXmlParser.IAttrList attrs)
        {
            switch (name)
            {
                case "Achiev":

                    // Attributes are read by position, not by name: the first four of each element
                    // are taken as name, info, param and value, so their order in the XML matters.
                    _achiev = new Achievement
                              {
                                  N       = _n++,
                                  StrName = attrs.Values[0],
                                  StrInfo = attrs.Values[1],
                                  StrParam = attrs.Values[2],
                                  StrValue = attrs.Values[3]
                              };

                    // Needs Config.Achieves loaded already; a number found there marks the entry
                    // reached, and reached entries are also treated as viewed below.
                    _achiev.Reached = Config.Achieves.IndexOf(_achiev.N) != -1;

                    AchievementsAll.Add(_achiev);

                    if (_achiev.Reached)
                    {
                        _achiev.WasViewed = true;
                    }
                    break;
            }
        }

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
    }

    /// <summary>
    /// Filled by Initialize in XML order, so after a single Initialize the index of an entry equals
    /// its N.
    /// </summary>
    public static List<Achievement> AchievementsAll = new List<Achievement>();

    /// <summary>
    /// Icon grid per atlas texture, 8 by 8 cells, which GetAtlas uses to split a flat index.
    /// </summary>
    public static int SizePerAtlasX = 8;
    public static int SizePerAtlasY = 8;

    /// <summary>
    /// Two atlas textures filled by Initialize; with 64 cells each they cover icon indices 0 to
    /// 127.
    /// </summary>
    private static readonly Texture[] Atlases = new Texture[2];

    /// <summary>
    /// Returns true if this call unlocked at least one achievement. With lvl given, the per-level
    /// score and time tests look only at that level; with null they scan every level of every
    /// world.
    /// </summary>
    public static bool Check(Levels.Level lvl = null)
    {
        // Refreshes StatTotalStars, which the "stars" case compares against.
        Config.CheckStars();
        var result = false;
        var scoreTotal = 0;

        foreach (var achievement in AchievementsAll)
        {
            // Reached entries are never tested again, so an unlock holds until Reset.
            if (achievement.Reached) continue;

            var ok = false;
            // Unknown parameter names leave ok false. Thresholds are parsed with the invariant
            // culture, so "1.5" reads the same on any device locale.
            switch (achievement.StrParam)
            {
                case "collumnLen":
                    ok = Config.StatTopCollumnLength >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "coin":
                    ok = Config.GameCoinCount >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "stars":
                    ok = Config.StatTotalStars >= float.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "plates":
                    // Counts reached plates; for example three reached plates satisfy a value of
                    // "3".
                    scoreTotal = Plates.PlateDescriptions.Sum(platesDescription => platesDescription.Reached ? 1 : 0);
                    ok = scoreTotal >= float.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "scoreTotal":
                    // Sums the best score of every level across all worlds.
                    scoreTotal = 0;
                    foreach (var world in Levels.Worlds)
                    {
                        scoreTotal += world.LevelsInWorld.Sum(levelFromWorld => levelFromWorld.ScoreBest);
                    }

                    ok = scoreTotal >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "scoreTop":
                    ok = Config.StatTopHighscore >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "scoreMin":
                    scoreTotal = int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    // When scanning all worlds, levels still at DEFAULTSCORE are skipped, so an
                    // unplayed level cannot pass this at-most test; with lvl given, its ScoreBest
                    // is compared directly. Example: a threshold of "100" and a level with best 80
                    // passes.
                    if (lvl == null)
                    {
                        foreach (var world in Levels.Worlds)
                        {
                            if (world.LevelsInWorld.Any(levelFromWorld => levelFromWorld.ScoreBest != Levels.Level.DEFAULTSCORE && levelFromWorld.ScoreBest <= scoreTotal))
                            {
                                ok = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        ok = lvl.ScoreBest <= scoreTotal;
                    }
                    break;

                case "scoreMax":
                    scoreTotal = int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    // Across all worlds any level with a best score at or above the threshold
                    // passes; for a single level the test is strictly greater.
                    if (lvl == null)
                    {
                        foreach (var world in Levels.Worlds)
                        {
                            {
                                if (world.LevelsInWorld.Any(levelFromWorld => levelFromWorld.ScoreBest >= scoreTotal))
                                {
                                    ok = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        ok = lvl.ScoreBest > scoreTotal;
                    }
                    break;

                case "worldStart":
                    // The world is looked up by the name in StrValue; an unknown name leaves the
                    // achievement unreached. A world counts as started once its first level has at
                    // least one star.
                    var w = Levels.GetWorldByName(achievement.StrValue);

                    if (w != null)
                    {
                        ok = w.LevelsInWorld[0].CheckStars() > 0;
                    }
                    break;

                case "worldCompl":
                    w = Levels.GetWorldByName(achievement.StrValue);

                    if (w != null)
                    {
                        // Multilevel worlds use their last story level, e.g. 10 story levels gives
                        // index 9; other worlds use index 2.
                        var lastLevelNumberInWorld = w.IsMultilevel ? w.TotalStoryLevelsInWorld - 1 : 2;

                        ok = w.LevelsInWorld[lastLevelNumberInWorld].CheckStars() > 0;
                    }
                    break;

                case "cupDestroyTotal":
                    ok = Config.StatTotalCupsDestroed >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "cupDestroyType":
                    // StrValue has the form "type:count"; for example "3:50" requires at least 50
                    // destroyed cups of type index 3.
                    var typeAndCount = achievement.StrValue.Split(':');
                    ok = Config.StatTotalSpecialCupsDestroyedByType[int.Parse(typeAndCount[0], CultureInfo.InvariantCulture)] >= uint.Parse(typeAndCount[1], CultureInfo.InvariantCulture);
                    break;

                case "cupThrowed":
                    ok = Config.StatTotalCupsThrowedLeft + Config.StatTotalCupsThrowedRight >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "timeTotal":
                    ok = Config.StatTotalTime >= float.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "timeMin":
                    // When scanning all worlds only levels with a recorded time (TimeBest above 0)
                    // count; with lvl given, its TimeBest is compared as is.
                    if (lvl == null)
                    {
                        foreach (var world in Levels.Worlds)
                        {
                            if (world.LevelsInWorld.Any(levelFromWorld => levelFromWorld.TimeBest > 0 && levelFromWorld.TimeBest <= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture)))
                            {
                                ok = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        ok = lvl.TimeBest <= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    }
                    break;

                case "timeMax":
                    scoreTotal = int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    if (lvl == null)
                    {
                        foreach (var world in Levels.Worlds)
                        {
                            if (world.LevelsInWorld.Any(levelFromWorld => levelFromWorld.TimeBest > scoreTotal))
                            {
                                ok = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        ok = lvl.TimeBest > scoreTotal;
                    }
                    break;

                case "endBomb":
                    ok = Config.StatTotalEndsBomb >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "endQuick":
                    ok = Config.StatTotalEndsQuick >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "endLose":
                    ok = Config.StatTotalEndsLoses >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;

                case "endTotal":
                    // The total counts the normal, bomb and special endings only.
                    ok = Config.StatTotalEndsBomb + Config.StatTotalEndsNorm + Config.StatTotalEndsSpec >= int.Parse(achievement.StrValue, CultureInfo.InvariantCulture);
                    break;
            }

            // A new unlock goes to the front of Config.Achieves, so the saved list runs newest
            // first, and WasViewed is left false.
            if (ok)
            {
                achievement.Reached = true;
                Config.Achieves.Insert(0, achievement.N);
                result = true;

                PostToNetwork(achievement.N);
            }
        }

        return result;
    }

    private static void PostToNetwork(byte n)
    {
    }

    /// <summary>
    /// Clears unlock state in memory and in Config.Achieves; nothing is written until Config.Save.
    /// </summary>
    public static void Reset()
    {
        Config.Achieves.Clear();
        foreach (var achievement in AchievementsAll)
        {
            achievement.Reached = false;
            achievement.WasViewed = false;
        }
    }

    /// <summary>
    /// Config.Init must have run first because the handler reads Config.Achieves. Parsed entries
    /// are appended to AchievementsAll without clearing it.
    /// </summary>
    public static void Initialize()
    {
        var l = Resources.Load<TextAsset>("Achievements");
        var r = new StringReader(l.text);
        var p = new SmallXmlParser();
        p.Parse(r, new AchievementsHandler());
        r.Close();

        Debug.Log("Loaded achievements: " + AchievementsAll.Count.ToString(CultureInfo.InvariantCulture));

        // Loads one texture per atlas slot, named achieve_atlas_0 and achieve_atlas_1.
        for (var a = 0; a < Atlases.Length; a++)
        {
            Atlases[a] = Resources.Load<Texture>("worlds/_generic/achieve_atlas_" + a);
        }
    }

    /// <summary>
    /// Returns the atlas holding icon i and rewrites i to the cell within that atlas. Example: i =
    /// 70 gives s = floor(70 / 64) = 1 and i = 70 - 64 = 6. An i of 128 or more, or below 0, gives
    /// an index outside Atlases.
    /// </summary>
    public static Texture GetAtlas(ref int i)
    {
        var totalPerAtlas = SizePerAtlasX * SizePerAtlasY;
        var s = Mathf.FloorToInt(i/(float) totalPerAtlas);
        i = i - totalPerAtlas*s;

        return Atlases[s];
    }
}
