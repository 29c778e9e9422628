// The host's commands on the engine stand-in (UnityEngine.Player): click, swipe, look. The tests use them too.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Host
{
	/// <summary>Presses and releases the pointer on the active button of the object named so; false if there is none.</summary>
	public static bool Click(string name)
	{
		Button btn = Buttons().FirstOrDefault(b => b.name == name);
		if (btn == null)
			return false;
		Vector2 pos = Player.WorldToScreen(btn.transform.position);
		Player.PointerDown(pos);
		Player.Frame();
		Player.PointerUp();
		Player.Frame();
		return true;
	}

	/// <summary>Drags one touch from a world point to another in small steps, a frame each.</summary>
	public static void Swipe(Vector3 from, Vector3 to, int steps = 12)
	{
		Player.PointerDown(Player.WorldToScreen(from));
		Player.Frame();
		for (int i = 1; i <= steps; i++)
		{
			Player.PointerMove(Player.WorldToScreen(Vector3.Lerp(from, to, i / (float)steps)));
			Player.Frame();
		}
		Player.PointerUp();
		Player.Frame();
	}

	/// <summary>What the screen would show: each active text, button and cup, with its object name and position.</summary>
	public static string Look()
	{
		var sb = new StringBuilder();
		foreach (GameObject go in Player.Objects.Where(o => o.activeInHierarchy))
		{
			foreach (Component c in go.transform.GetComponentsInChildren<Component>().Where(c => c.gameObject == go))
			{
				TextMesh text = c as TextMesh;
				Button btn = c as Button;
				Cup cup = c as Cup;
				if (text != null && !string.IsNullOrEmpty(text.text))
					sb.AppendLine("text " + Where(go) + ": " + text.text.Replace("\n", " / ").Replace("\r", ""));
				else if (btn != null && CanPress(btn))
					sb.AppendLine("button " + Where(go) + Looks(go));
				else if (cup != null && cup.CupOpt != null)
					sb.AppendLine("cup " + Where(go) + " " + cup.CupOpt.CupType);
			}
		}
		return sb.ToString();
	}

	static IEnumerable<Button> Buttons()
	{
		return Player.Objects.Where(o => o.activeInHierarchy)
			.SelectMany(o => o.transform.GetComponentsInChildren<Button>().Where(b => b.gameObject == o && CanPress(b)));
	}

	/// <summary>What click can press: a button whose component and whose own switch are both on.</summary>
	static bool CanPress(Button btn)
	{
		return btn.enabled && btn.Enabled;
	}

	static string Where(GameObject go)
	{
		Vector3 p = go.transform.position;
		return go.name + " (" + p.x.ToString("0.##", CultureInfo.InvariantCulture) + ", " + p.y.ToString("0.##", CultureInfo.InvariantCulture) + ")";
	}

	static string Looks(GameObject go)
	{
		Sprite spr = go.transform.GetComponentsInChildren<Sprite>().FirstOrDefault();
		if (spr == null || spr.Mats.Length == 0 || spr.Mats[0] == null)
			return string.Empty;
		string s = spr.Mats[0].mainTexture != null ? " " + spr.Mats[0].mainTexture.name : string.Empty;
		return spr.clrs[0].Equals(Color.white) ? s : s + " tint " + spr.clrs[0];
	}
}
