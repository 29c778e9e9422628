// Sky Cups on the engine stand-in: loads a scene (default Main), then runs one command a line from standard input:
// wait S | click NAME | swipe X1 Y1 X2 Y2 | key NAME | type TEXT | look | quit
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
	static void Main(string[] args)
	{
		Player.LoadScene(args.Length > 0 ? args[0] : "Main");
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// A line splits into at most two parts: the command word and the rest of the line, so
			// type keeps its inner spaces. A blank line gives no parts and is skipped.
			string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			string arg = w.Length > 1 ? w[1] : string.Empty;
			if (w.Length == 0)
				continue;
			switch (w[0])
			{
				case "wait":
					float seconds;
					// Invariant culture makes "0.5" parse the same under any locale.
					if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
						Player.Run(seconds);
					else
						Console.WriteLine("bad command: " + line);
					break;
				case "click":
					if (!Host.Click(arg))
						Console.WriteLine("no active button " + arg);
					break;
				case "swipe":
					string[] s = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					float[] p = new float[4];
					// TrueForAll stops at the first number that fails to parse, and the command
					// then only reports bad input.
					if (s.Length == 4 && Array.TrueForAll(new[] { 0, 1, 2, 3 }, i => float.TryParse(s[i], NumberStyles.Float, CultureInfo.InvariantCulture, out p[i])))
						Host.Swipe(new Vector3(p[0], p[1], 0), new Vector3(p[2], p[3], 0));
					else
						Console.WriteLine("bad command: " + line);
					break;
				case "key":
					KeyCode key;
					if (Enum.TryParse(arg, out key))
					{
						Player.Key(key);
						Player.Frame();
					}
					else
						Console.WriteLine("bad command: " + line);
					break;
				case "type":
					Player.Type(arg);
					Player.Frame();
					break;
				case "look":
					Console.Write(Host.Look());
					break;
				case "quit":
					// The scene is cleared both on quit and at the end of input.
					Player.Clear();
					return;
				default:
					Console.WriteLine("unknown command: " + line);
					break;
			}
		}
		Player.Clear();
	}
}
