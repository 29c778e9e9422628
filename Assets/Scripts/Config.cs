/*
 * Holds settings, lifetime statistics and per-level counters as static fields, persisted through
 * PreviewLabs.PlayerPrefs. Init reads every value and must run before Save, Reset or Achievements
 * touch Achieves or StatTotalSpecialCupsDestroyedByType, which stay null until then. Update
 * prepares timers when a level starts, Save folds the level's time into the totals and writes
 * everything back, and Reset wipes progress and then saves. Lists are stored as space- or
 * comma-separated strings and parsed back in Init.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Config
{
    public static float AudioSoundVelocity = 1f;
    public static float AudioMusicVelocity = .5f;
    public static bool GameOnlyWiFi = true;
    public static int GameCoinCount = 500;
    public static bool GameNeedToRate = true;
    public static bool GameNeedToLike = true;

    public static int StatTotalTime;
    public static int StatTotalCupsDestroed;
    public static int StatTotalCupsThrowedLeft;
    public static int StatTotalCupsThrowedRight;
    public static int StatTopHighscore;
    public static int StatTopTimeLevel;
    public static int StatTopCollumnLength;
    public static int StatTotalEndsNorm;
    public static int StatTotalEndsBomb;
    public static int StatTotalEndsSpec;
    public static int StatTotalEndsQuick;
    public static int StatTotalEndsLoses;

    public static uint[] StatTotalSpecialCupsDestroyedByType;
    public static List<byte> Achieves;

    public static byte[] PlatesReached = new byte[1];
    public static byte GamePlateCurrent;

    public static byte GameCharCurrent;

    public static int StatTotalStars;
    public static int StatBuyedStars;

    public static float CurrentTimerNewCup;
    public static float CurrentTimerWave;

    /// <summary>
    /// Carrier data counts only when GameOnlyWiFi is false; a local-area connection always counts,
    /// since &amp;&amp; binds tighter than ||.
    /// </summary>
    public static bool IsInternetReachable
    {
        get
        {
            return
                Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork && !GameOnlyWiFi
                ||
                Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static void Init()
    {
        Language = string.Empty;
        if (Language == SystemLanguage.Unknown.ToString())
        {
            Language = string.Empty;
        }

        // Stored volumes are reduced to on or off: any positive sound value becomes 1 and any
        // positive music value becomes 0.5, otherwise 0.
        AudioSoundVelocity = PreviewLabs.PlayerPrefs.GetFloat("AudioSoundVelocity", 1f) > 0 ? 1 : 0;
        AudioMusicVelocity = PreviewLabs.PlayerPrefs.GetFloat("AudioMusicVelocity", 0.5f) > 0 ? 0.5f : 0;

        GameOnlyWiFi = PreviewLabs.PlayerPrefs.GetBool("GameOnlyWiFi", true);
        GameNeedToRate = PreviewLabs.PlayerPrefs.GetBool("GameNeedToRate", true);
        GameNeedToLike = PreviewLabs.PlayerPrefs.GetBool("GameNeedToLike", true);
        FacebookUIManagerSkyCups.UserWantToPublishOnFB = PreviewLabs.PlayerPrefs.GetBool("GameUserWantToPublishOnFB", true);
        GameCoinCount = PreviewLabs.PlayerPrefs.GetInt("GameCash", 500);
        // The current values serve as defaults, so a missing key keeps what the fields already
        // hold.
        GamePlateCurrent = PreviewLabs.PlayerPrefs.GetValue<byte>("GamePlate", GamePlateCurrent);
        GameCharCurrent = PreviewLabs.PlayerPrefs.GetValue<byte>("GameChar", GameCharCurrent);

        StatTotalTime = PreviewLabs.PlayerPrefs.GetInt("StatTotalTime", 0);
        StatTotalCupsDestroed = PreviewLabs.PlayerPrefs.GetInt("StatTotalCups", 0);
        StatTotalCupsThrowedLeft = PreviewLabs.PlayerPrefs.GetInt("StatTotalCupsThrowedLeft", 0);
        StatTotalCupsThrowedRight = PreviewLabs.PlayerPrefs.GetInt("StatTotalCupsThrowedRight", 0);
        StatTopHighscore = PreviewLabs.PlayerPrefs.GetInt("StatTopHighscore", 0);
        StatTopCollumnLength = PreviewLabs.PlayerPrefs.GetInt("StatTopCollumnLength", 0);
        StatTopTimeLevel = PreviewLabs.PlayerPrefs.GetInt("StatTopTimeLevel", 0);
        StatTotalEndsNorm = PreviewLabs.PlayerPrefs.GetInt("StatTotalEndsNorm", 0);
        StatTotalEndsBomb = PreviewLabs.PlayerPrefs.GetInt("StatTotalEndsBomb", 0);
        StatTotalEndsSpec = PreviewLabs.PlayerPrefs.GetInt("StatTotalEndsSpec", 0);
        StatTotalEndsQuick = PreviewLabs.PlayerPrefs.GetInt("StatTotalEndsQuick", 0);
        StatTotalEndsLoses = PreviewLabs.PlayerPrefs.GetInt("StatTotalEndsLoses", 0);
        StatBuyedStars = PreviewLabs.PlayerPrefs.GetInt("StatBuyedStars", 0);

        // Each match of HelpMethods.Regex in the saved string becomes one achievement number; a
        // match outside 0 to 255 makes byte.Parse throw.
        Achieves = HelpMethods.Regex.Matches(PreviewLabs.PlayerPrefs.GetString("GameAchieves", string.Empty)).
            OfType<Match>().
            Select(m => byte.Parse(m.Value, CultureInfo.InvariantCulture)).
            ToList();

        // Same parsing for the reached plate numbers, with "0 2" used when nothing is saved.
        PlatesReached = HelpMethods.Regex.Matches(PreviewLabs.PlayerPrefs.GetString("GamePlates", "0 2")).
            OfType<Match>().
            Select(m => byte.Parse(m.Value, CultureInfo.InvariantCulture)).
            ToArray();

        // The saved form is "type:count" pairs separated by spaces, e.g. "1:5 3:12" sets index 1
        // to 5 and index 3 to 12 and leaves the rest 0. Pieces without a colon, including the
        // single empty piece from an empty string, are skipped; a type index of CupTypes.Count or
        // more throws.
        var spl = PreviewLabs.PlayerPrefs.GetString("StatTotalCupsDestroyedByType", string.Empty).Split(' ');
        StatTotalSpecialCupsDestroyedByType = new uint[(int)CupTypes.Count];
        foreach (var item in spl)
        {
            var typeAndCount = item.Split(':');
            if (typeAndCount.Length > 1)
            {
                StatTotalSpecialCupsDestroyedByType[byte.Parse(typeAndCount[0], CultureInfo.InvariantCulture)] = uint.Parse(typeAndCount[1], CultureInfo.InvariantCulture);
            }
        }

        var tags = PreviewLabs.PlayerPrefs.GetString("GameTags", string.Empty);
        // Tags are comma-separated; empty entries are dropped, so an empty string yields an empty
        // list.
        Tags = tags.Split(new[]
                          {
                              ','
                          }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    /// <summary>
    /// Per-level counters; Save adds TimeOnLevel to the totals and clears TimeOnLevel,
    /// CollumnLengthMax and ThrowedCupsByType.
    /// </summary>
    public static float TimeOnLevel;
    public static int ScoresCurrent;
    public static uint CollumnLengthMax;
    public static uint[] ThrowedCupsByType = new uint[(int)CupTypes.Count];

    /// <summary>
    /// Resets the level timer and derives timers from Levels.LevelCurrent, scaled by the current
    /// plate's parameters. Example: a NewCupTimerDelay of 2 and a timerMulNewCup of "0.5" give
    /// CurrentTimerNewCup 1. Keys other than the two multipliers are ignored; GamePlateCurrent must
    /// be a valid index into PlateDescriptions.
    /// </summary>
    public static void Update()
    {
        CurrentTimerNewCup = Levels.LevelCurrent.NewCupTimerDelay;
        CurrentTimerWave = Levels.LevelCurrent.TimeWave;
        TimeOnLevel = 0.0f;

        // check plate
        foreach (var kvp in Plates.PlateDescriptions[GamePlateCurrent].Params)
        {
            switch (kvp.Key)
            {
                case "timerMulNewCup":
                    CurrentTimerNewCup *= float.Parse(kvp.Value, CultureInfo.InvariantCulture);
                    break;

                case "timerMulWave":
                    CurrentTimerWave *= float.Parse(kvp.Value, CultureInfo.InvariantCulture);
                    break;
            }
        }
    }

    /// <summary>
    /// Recomputes StatTotalStars from scratch: only multilevel worlds contribute, each up to its
    /// story level count bounded by the levels actually present, and bought stars are added on top.
    /// </summary>
    public static void CheckStars()
    {
        StatTotalStars = 0;
        for (var i = 0; i < Levels.Worlds.Count; i++)
        {
            if (Levels.Worlds[i].IsMultilevel && Levels.Worlds[i].LevelsInWorld.Count > 0)
            {
                for (var j = 0; j < Levels.Worlds[i].TotalStoryLevelsInWorld && j < Levels.Worlds[i].LevelsInWorld.Count; j++)
                {
                    StatTotalStars += Levels.Worlds[i].LevelsInWorld[j].CheckStars();
                }
            }
        }
        StatTotalStars += StatBuyedStars;
    }

    public static string Language;
    public static List<string> Tags = new List<string>();

    // save now
    public static void Save()
    {
        // The level time is kept as the longest if larger, truncated to an int, e.g. 12.9 becomes
        // 12.
        if (StatTopTimeLevel < TimeOnLevel)
        {
            StatTopTimeLevel = (int)TimeOnLevel;
        }

        StatTotalTime += (int)TimeOnLevel;
        // Clearing the per-level counters after folding them in means a second Save adds nothing
        // more.
        TimeOnLevel = 0;
        CollumnLengthMax = 0;
        Array.Clear(ThrowedCupsByType, 0, (int)CupTypes.Count);

        PreviewLabs.PlayerPrefs.SetFloat("AudioSoundVelocity", AudioSoundVelocity);
        PreviewLabs.PlayerPrefs.SetFloat("AudioMusicVelocity", AudioMusicVelocity);

        PreviewLabs.PlayerPrefs.SetBool("GameOnlyWiFi", GameOnlyWiFi);
        PreviewLabs.PlayerPrefs.SetBool("GameNeedToRate", GameNeedToRate);
        PreviewLabs.PlayerPrefs.SetBool("GameNeedToLike", GameNeedToLike);
        PreviewLabs.PlayerPrefs.SetBool("GameUserWantToPublishOnFB", FacebookUIManagerSkyCups.UserWantToPublishOnFB);
        PreviewLabs.PlayerPrefs.SetInt("GameCash", GameCoinCount);
        PreviewLabs.PlayerPrefs.SetValue("GamePlate", GamePlateCurrent);
        PreviewLabs.PlayerPrefs.SetValue("GameChar", GameCharCurrent);

        PreviewLabs.PlayerPrefs.SetInt("StatTotalTime", StatTotalTime);
        PreviewLabs.PlayerPrefs.SetInt("StatTotalCups", StatTotalCupsDestroed);
        PreviewLabs.PlayerPrefs.SetInt("StatTotalCupsThrowedLeft", StatTotalCupsThrowedLeft);
        PreviewLabs.PlayerPrefs.SetInt("StatTotalCupsThrowedRight", StatTotalCupsThrowedRight);
        PreviewLabs.PlayerPrefs.SetInt("StatTopHighscore", StatTopHighscore);
        PreviewLabs.PlayerPrefs.SetInt("StatTopCollumnLength", StatTopCollumnLength);
        PreviewLabs.PlayerPrefs.SetInt("StatTopTimeLevel", StatTopTimeLevel);
        PreviewLabs.PlayerPrefs.SetInt("StatTotalEndsNorm", StatTotalEndsNorm);
        PreviewLabs.PlayerPrefs.SetInt("StatTotalEndsBomb", StatTotalEndsBomb);
        PreviewLabs.PlayerPrefs.SetInt("StatTotalEndsSpec", StatTotalEndsSpec);
        PreviewLabs.PlayerPrefs.SetInt("StatTotalEndsQuick", StatTotalEndsQuick);
        PreviewLabs.PlayerPrefs.SetInt("StatTotalEndsLoses", StatTotalEndsLoses);
        PreviewLabs.PlayerPrefs.SetInt("StatBuyedStars", StatBuyedStars);

        // Achievement numbers are written in list order, which is newest first because Check
        // inserts at the front.
        PreviewLabs.PlayerPrefs.SetString("GameAchieves", string.Join(" ", Achieves.Select(x => x.ToString()).ToArray()));
        var newStr = string.Empty;
        // Reached plates are written as their N values separated by spaces, e.g. "0 2 5"; with
        // none reached an empty string is stored.
        foreach (var platesDescription in Plates.PlateDescriptions)
        {
            if (platesDescription.Reached)
            {
                newStr += (newStr == string.Empty ? string.Empty : " ") + platesDescription.N;
            }
        }
        PreviewLabs.PlayerPrefs.SetString("GamePlates", newStr);

        newStr = string.Empty;
        // Only nonzero counts are written, as "index:count" pairs in the form Init reads back.
        for (var i = 0; i < StatTotalSpecialCupsDestroyedByType.Length; i++)
        {
            if (StatTotalSpecialCupsDestroyedByType[i] > 0)
            {
                newStr += (newStr == string.Empty ? string.Empty : " ") + i + ":" + StatTotalSpecialCupsDestroyedByType[i].ToString(CultureInfo.InvariantCulture);
            }
        }
        PreviewLabs.PlayerPrefs.SetString("StatTotalCupsDestroyedByType", newStr);

        // tags
        newStr = string.Join(",", Tags.ToArray());
        PreviewLabs.PlayerPrefs.SetString("GameTags", newStr);

        PreviewLabs.PlayerPrefs.Flush();
    }

    /// <summary>
    /// Wipes progress: every level's best score and time go back to their defaults and are saved
    /// per level, statistics and cup counts are zeroed, the plate returns to 0, and achievements
    /// and trophies are reset. Coins, bought stars, tags and settings are left as they are.
    /// </summary>
    public static void Reset()
    {
        foreach (var world in Levels.Worlds)
        {
            foreach (var level in world.LevelsInWorld)
            {
                level.ScoreBest = Levels.Level.DEFAULTSCORE;
                level.TimeBest = Levels.Level.DEFAULTTIME;
                level.SavePrefs();
            }
        }

        for (var i = 0; i < StatTotalSpecialCupsDestroyedByType.Length; i++)
        {
            StatTotalSpecialCupsDestroyedByType[i] = 0;
        }

        GamePlateCurrent = 0;

        StatTotalTime = 0;
        StatTotalCupsDestroed = 0;
        StatTotalCupsThrowedLeft = 0;
        StatTotalCupsThrowedRight = 0;
        StatTopHighscore = 0;
        StatTopCollumnLength = 0;
        StatTopTimeLevel = 0;
        StatTotalEndsNorm = 0;
        StatTotalEndsBomb = 0;
        StatTotalEndsSpec = 0;
        StatTotalEndsQuick = 0;
        StatTotalEndsLoses = 0;

        Achievements.Reset();
        Trophies.Reset();
        // Runs after the level bests are reset so StatTotalStars is recounted from them before
        // Save writes it.
        CheckStars();
        Levels.Check();

        Save();
    }
}
