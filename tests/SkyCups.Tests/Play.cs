// Test helpers for playing levels: open a level through the menus, read the column, swipe across it.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Play
{
	/// <summary>A fresh install whose first levels of the world were won (the records the game saves), at the main menu.</summary>
	public static string Starred(string world, int count, int seed = 1)
	{
		string dir = Game.StartAtMainMenu(seed);
		for (int i = 0; i < count; i++)
			PreviewLabs.PlayerPrefs.SetString(world + "_" + i.ToString("D2", CultureInfo.InvariantCulture), "10_10");
		// Flushed before the restart so the restarted game reads these records.
		PreviewLabs.PlayerPrefs.Flush();
		Game.Restart(dir, seed);
		Game.Click("btnFree");
		return dir;
	}

	/// <summary>Story level n of the meadow, chosen in its level select.</summary>
	public static string Meadow(int n, int seed = 1)
	{
		string dir = Starred("meadow", n, seed);
		Game.Click("btnPlay");
		Game.Click("meadow");
		Game.Click("btn" + n);
		return dir;
	}

	/// <summary>Level n of the desert, chosen in its difficulty select.</summary>
	public static string Desert(int n, int seed = 1)
	{
		string dir = Game.StartAtMainMenu(seed);
		Game.Click("btnPlay");
		Game.Click("btnArrowR");
		Game.Click("desert");
		Game.Click(n.ToString(CultureInfo.InvariantCulture));
		return dir;
	}

	/// <summary>The cups in the column, top (the hippo) to bottom.</summary>
	public static List<Cup> Column()
	{
		// Only cups with Col set are in the column. Sorting by height, highest first, makes index
		// 0 the top cup.
		return Objects<Cup>().Where(c => c.Col != null).OrderByDescending(c => c.Tr.position.y).ToList();
	}

	public static IEnumerable<T> Objects<T>() where T : Component
	{
		// Keeps only components on o itself, so a component is not also reported through an active
		// ancestor.
		return Player.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.transform.GetComponentsInChildren<T>().Where(c => c.gameObject == o));
	}

	/// <summary>The text shown by the active object of that name (the newest one).</summary>
	public static string Text(string name)
	{
		// Returns null when no active object has that name.
		return Objects<TextMesh>().Where(t => t.name == name).Select(t => t.text).LastOrDefault();
	}

	/// <summary>Swipes across the column at height y, from the left (throws the left plate's cup) or the right.</summary>
	public static void Throw(bool fromLeft, float y, float wait = 1.5f)
	{
		// Takes the first cup below y, or the bottom cup when none is lower.
		Cup below = Column().FirstOrDefault(c => c.Tr.position.y < y) ?? Column().Last();
		float x = below.Tr.position.x, dir = fromLeft ? 1 : -1;
		// Starts 0.1 before the cup and ends 1.5 past it. A dir of -1 mirrors the swipe for the
		// right side.
		Host.Swipe(new Vector3(x - 0.1f * dir, y, 0), new Vector3(x + 1.5f * dir, y, 0));
		Player.Run(wait);
	}

	/// <summary>Taps a cup (or anything) where it is.</summary>
	public static void Tap(Component c, float wait = 1)
	{
		Player.PointerDown(Player.WorldToScreen(c.transform.position));
		Player.Frame();
		Player.PointerUp();
		Player.Run(wait);
	}

	/// <summary>Height of the gap above the i-th cup of the column (counted from the top), or below the bottom one.</summary>
	public static float GapAbove(int i)
	{
		List<Cup> col = Column();
		// A cup at y 2.0 gives 2.24. Past the end, it is the bottom cup's y minus 0.4.
		return i < col.Count ? col[i].Tr.position.y + 0.24f : col[col.Count - 1].Tr.position.y - 0.4f;
	}
}
