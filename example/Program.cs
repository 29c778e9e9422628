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
			string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			string arg = w.Length > 1 ? w[1] : string.Empty;
			if (w.Length == 0)
				continue;
			switch (w[0])
			{
				case "wait":
					Player.Run(float.Parse(arg, CultureInfo.InvariantCulture));
					break;
				case "click":
					if (!Host.Click(arg))
						Console.WriteLine("no active button " + arg);
					break;
				case "swipe":
					float[] p = Array.ConvertAll(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries), s => float.Parse(s, CultureInfo.InvariantCulture));
					Host.Swipe(new Vector3(p[0], p[1], 0), new Vector3(p[2], p[3], 0));
					break;
				case "key":
					Player.Key(Enum.Parse<KeyCode>(arg));
					Player.Frame();
					break;
				case "type":
					Player.Type(arg);
					Player.Frame();
					break;
				case "look":
					Console.Write(Host.Look());
					break;
				case "quit":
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
