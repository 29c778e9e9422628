// Stand-in for the game's AdMob wrapper: logs the request, shows no ad.
using UnityEngine;

public static class AdMobSkyCups
{
	public static void RequestInterstital()
	{
		Debug.Log("AdMob: interstitial requested; no ad is shown");
	}
}
