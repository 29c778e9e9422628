// Stand-in for the Prime31 Facebook plugin's classes the game names (Facebook, FacebookMeResult, FacebookFriendsResult, FacebookFriend): no network, no friends.
using System;
using System.Collections.Generic;

/// <summary>The signed-in player as the Graph API's /me answers it.</summary>
public class FacebookMeResult
{
	public string id;
	public string name;
}

public class FacebookFriend
{
	public string id;
	public string name;
}

public class FacebookFriendsResult
{
	public List<FacebookFriend> data = new List<FacebookFriend>();
}

public class Facebook
{
	static readonly Facebook Instance = new Facebook();

	public static Facebook instance
	{
		get { return Instance; }
	}

	/// <summary>Calls back at once with no error and no friends.</summary>
	public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
	{
		UnityEngine.Debug.Log("Facebook: getFriends -> no friends");
		if (completionHandler != null)
		{
			completionHandler(null, new FacebookFriendsResult());
		}
	}
}
