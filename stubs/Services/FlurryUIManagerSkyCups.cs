// Stand-in for the game's Flurry analytics wrapper: logs each event, sends nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FlurryUIManagerSkyCups
{
	public static void LogEvent(string eventName, bool isTimed)
	{
		Debug.Log("Flurry: " + eventName + (isTimed ? " (timed)" : string.Empty));
	}

	public static void LogEventWithParams(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		string text = parameters == null ? string.Empty : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
		Debug.Log("Flurry: " + eventName + " {" + text + "}" + (isTimed ? " (timed)" : string.Empty));
	}

	public static void EndTimedEvent(string eventName)
	{
		Debug.Log("Flurry: end of " + eventName);
	}
}
