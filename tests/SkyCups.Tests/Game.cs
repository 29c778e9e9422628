// Test helpers: start the scene Main in a fresh temporary save folder, with the game's static state reset between tests.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time (see the assembly attribute) because this class drives process-wide
/// state: the game's statics, the PERSISTENT_DATA_PATH variable and the shared random seed.
/// </summary>
public static class Game
{
	/// <summary>Starts the game from the scene Main with a new empty save folder; returns the folder.</summary>
	public static string Start(int seed = 1)
	{
		string dir = Path.Combine(Path.GetTempPath(), "skycups-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Restart(dir, seed);
		return dir;
	}

	/// <summary>Ends the running game (it saves, as on quit) and starts it again on the save folder given.</summary>
	public static void Restart(string dir, int seed = 1)
	{
		Player.Clear();
		ResetStatics();
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
		// Setting seed re-seeds the generator before the scene loads, so the same seed repeats the
		// same draws from run to run.
		UnityEngine.Random.seed = seed;
		Player.LoadScene("Main");
		Player.Run(1);
	}

	/// <summary>The version choose page, as an install without the full version sees it, then Free: the main menu.</summary>
	public static string StartAtMainMenu(int seed = 1)
	{
		string dir = Start(seed);
		Click("btnFree");
		return dir;
	}

	public static void Click(string name, float wait = 1)
	{
		Assert.True(Host.Click(name), "no active button " + name + "\n" + Host.Look());
		Player.Run(wait);
	}

	public static string Look()
	{
		return Host.Look();
	}

	/// <summary>The game's statics outlive a scene in one process: drop event handlers and lists the last run left.</summary>
	static void ResetStatics()
	{
		// Types with open generic parameters are skipped, since a static field of an open generic
		// type cannot be set.
		foreach (Type t in new[] { typeof(Main), typeof(FacebookUIManagerSkyCups) }.SelectMany(x => x.Assembly.GetTypes()).Where(x => !x.ContainsGenericParameters))
			foreach (EventInfo e in t.GetEvents(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				// A field-like event keeps its handlers in a private field of the same name;
				// nulling it drops every subscriber. Events with their own add and remove have no
				// such field and are left as they are.
				FieldInfo f = t.GetField(e.Name, BindingFlags.Static | BindingFlags.NonPublic);
				if (f != null)
					f.SetValue(null, null);
			}
		FacebookUIManagerSkyCups.TryLogout();
		Stubs.ScoresServer.Reset();
		Achievements.AchievementsAll.Clear();
		GUIScreenPage.PagesStack.Clear();
		GUIScreenPage.Pages.Clear();
		Cup.CupTypesNotAllow.Clear();
		GUIScreenPageSelectLevel.ButtonLevel.BtnLevelList.Clear();
		Levels.WorldCurrent = Levels.WorldCurrentLast = null;
		Levels.LevelCurrent = null;
		Config.GamePlateCurrent = Config.GameCharCurrent = 0;
		Levels.GenerateCupOptsGeneric();
	}
}
