// Stand-in for the game's Facebook wrapper over the Prime31 plugin: signs in one local player, posts nothing, FQL names only that player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class FacebookUIManagerSkyCups
{
	public const string LocalPlayerId = "100000000000001";
	public const string LocalPlayerName = "Local Player";

	/// <summary>Raised when a sign-in succeeds.</summary>
	public static event Action OnLogin;

	/// <summary>Raised when the signed-in player's profile (Me) is known.</summary>
	public static event Action GetMe;

	/// <summary>The signed-in player; null while signed out.</summary>
	public static FacebookMeResult Me { get; private set; }

	public static bool IsOnlineAndConnected
	{
		get { return Me != null; }
	}

	public static bool IsHasPublishPermissions
	{
		get { return Me != null; }
	}

	public static bool UserWantToPublishOnFB { get; set; }

	/// <summary>Signs in the local player, then raises OnLogin and GetMe.</summary>
	public static void TryLogin()
	{
		Me = new FacebookMeResult { id = LocalPlayerId, name = LocalPlayerName };
		Debug.Log("Facebook: signed in as " + Me.name + " (" + Me.id + ")");
		if (OnLogin != null)
		{
			OnLogin();
		}
		if (GetMe != null)
		{
			GetMe();
		}
	}

	public static void TryLogout()
	{
		Debug.Log("Facebook: signed out");
		Me = null;
	}

	public static void TryPostScore(int score)
	{
		Debug.Log("Facebook: would post the score " + score + (Me == null ? " (not signed in)" : " for " + Me.id) + "; nothing is posted");
	}

	public static void TryPostOpenedWorld(string worldName)
	{
		Debug.Log("Facebook: would post the opened world '" + worldName + "'" + (Me == null ? " (not signed in)" : " for " + Me.id) + "; nothing is posted");
	}

	/// <summary>
	/// Answers an FQL query for names: each id in the query (a run of digits) that is the signed-in player's comes back as
	/// {"id", "name"} in the list under "data". The answer comes one frame later.
	/// </summary>
	public static IEnumerator AnonymousFQL(string fql, Action<object> onResult)
	{
		yield return null;
		List<object> data = new List<object>();
		if (Me != null && fql != null)
		{
			foreach (Match m in Regex.Matches(fql, "[0-9]+"))
			{
				if (m.Value == Me.id && data.Count == 0)
				{
					data.Add(new Dictionary<string, object> { { "id", Me.id }, { "name", Me.name } });
				}
			}
		}
		if (onResult != null)
		{
			onResult(new Dictionary<string, object> { { "data", data } });
		}
	}
}
