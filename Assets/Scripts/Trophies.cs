/*
 * Loads trophy definitions from the Trophies XML resource into the static TrophiesAll list and
 * scores each against game progress. Initialize clears the list, then TrophiesHandler appends one
 * Trophy per Trophy element. Initialize then runs Check and copies Reached into WasViewed. Check
 * rebuilds each trophy's progress text and sets Reached on goals just met. Reset clears both flags
 * but keeps the list and the progress text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Xml;
using UnityEngine;

public class Trophies
{
    public class Trophy
    {
        /// <summary>
        /// A goal as space-separated words: a kind, then its argument. It is empty by default, so
        /// the Split in Check never meets null.
        /// </summary>
        public string Para = string.Empty;

        public string Name;
        public string Desc;
        public string Info;
        /// <summary>
        /// Progress as "have/need", written by Check, with have capped at need.
        /// </summary>
        public string Cont = string.Empty;

        public bool Reached;
        public bool WasViewed { get; set; }
    }

    private class TrophiesHandler : SmallXmlParser.IContentHandler
    {
        public void OnStartElement(string name, SmallXmlParser.IAttrList attrs)
        {
            switch (name)
            {
                case "Trophy":
                    var trophy = new Trophy();
                    for (var i = 0; i < attrs.Length; i++)
                    {
                        switch (attrs.Names[i])
                        {
                            case "para":
                                trophy.Para = attrs.Values[i];
                                break;
                            case "name":
                                trophy.Name = attrs.Values[i];
                                break;
                            case "desc":
                                trophy.Desc = attrs.Values[i];
                                break;
                            case "info":
                                trophy.Info = attrs.Values[i];
                                break;
                        }
                    }

                    // Each Trophy element is appended, so a duplicate in the resource gives two
                    // entries.
                    TrophiesAll.Add(trophy);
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

    public static List<Trophy> TrophiesAll = new List<Trophy>();

    /// <summary>
    /// Загрузка (после Levels.Initialize): уже полученные кубки не считаются новыми
    /// </summary>
    public static void Initialize()
    {
        TrophiesAll.Clear();

        var l = Resources.Load<TextAsset>("Trophies");
        var r = new StringReader(l.text);
        var p = new SmallXmlParser();
        p.Parse(r, new TrophiesHandler());
        r.Close();

        // Check runs first so that WasViewed can copy the Reached flags it sets.
        Check();
        foreach (var trophy in TrophiesAll)
        {
            trophy.WasViewed = trophy.Reached;
        }

        Debug.Log("Loaded trophies: " + TrophiesAll.Count.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Проверка по статистике; true - получен новый кубок
    /// </summary>
    public static bool Check()
    {
        var result = false;

        foreach (var trophy in TrophiesAll)
        {
            var para = trophy.Para.Split(' ');
            var have = 0;
            // With these defaults, an unknown kind or a world that is not found shows "0/1" and is
            // never reached.
            var need = 1;

            switch (para[0])
            {
                case "world":
                    var w = Levels.GetWorldByName(para[1]);
                    if (w != null)
                    {
                        // A multilevel world counts its first TotalStoryLevelsInWorld levels, any
                        // other world its first three; a level counts when CheckStars is above
                        // zero. Example: stars 2, 0, 1 give "2/3".
                        var levels = w.LevelsInWorld.Take(w.IsMultilevel ? w.TotalStoryLevelsInWorld : 3).ToList();
                        need = levels.Count;
                        have = levels.Count(level => level.CheckStars() > 0);
                    }
                    break;

                case "lose":
                    // Example: "lose 10" with 12 losses gives Cont "10/10" and reaches the trophy.
                    need = int.Parse(para[1], CultureInfo.InvariantCulture);
                    have = Config.StatTotalEndsLoses;
                    break;
            }

            trophy.Cont = Math.Min(have, need).ToString(CultureInfo.InvariantCulture) + "/" + need.ToString(CultureInfo.InvariantCulture);

            // Reached only ever turns true here, so a later drop in have keeps the trophy; result
            // is true just for newly reached ones.
            if (!trophy.Reached && have >= need)
            {
                trophy.Reached = true;
                result = true;
            }
        }

        return result;
    }

    public static void Reset()
    {
        foreach (var trophy in TrophiesAll)
        {
            trophy.Reached = false;
            trophy.WasViewed = false;
        }
    }
}
