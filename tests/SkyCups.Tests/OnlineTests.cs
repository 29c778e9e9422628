// Sign-in, high scores, Facebook posts, analytics and ads, the purchase report, the plug-in test scene, the screenshot.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Prefs = PreviewLabs.PlayerPrefs;

public class OnlineTests
{
	/// <summary>
	/// The local player's id, which the score server uses as the name on the signed-in player's
	/// rows.
	/// </summary>
	const string Me = FacebookUIManagerSkyCups.LocalPlayerId;

	/// <summary>Asks the score server as any client would; returns its reply.</summary>
	static string Server(string query)
	{
		// Every query goes to the stub server with a null second argument, and its reply is
		// returned unchanged.
		return Stubs.ScoresServer.Answer("http://scores.example/" + query, null);
	}

	/// <summary>A record posted to the score server by another player or device (addscore.php).</summary>
	static void Record(string name, string level, int score, int time)
	{
		// The hash is the MD5 of name, level, score and time concatenated with the key string, in
		// that order; the assertion stops the test unless the server answers "OK".
		string hash = HelpMethods.GetMd5Hash(name + level + score + time + "YOUR_SECRET_KEY");
		Assert.Equal("OK", Server("addscore.php?name=" + name + "&level=" + level + "&score=" + score + "&time=" + time + "&hash=" + hash));
	}

	/// <summary>
	/// Opens options, flips the sign-in toggle and goes back, so two calls sign out and in again.
	/// </summary>
	static void ToggleFacebook()
	{
		Game.Click("btnOptions");
		Game.Click("btnToggleFacebook");
		Game.Click("btnBack");
	}

	static string Rows(string page)
	{
		// Each row joins an entry's "leftSide" text to its sibling "rightSide" text with a space,
		// taking only entries whose grandparent is the named page, e.g. "1. YOU 15".
		return string.Join(",", Play.Objects<TextMesh>().Where(t => t.name == "leftSide" && t.transform.parent.parent.name == page)
			.Select(t => t.text + " " + t.transform.parent.FindChild("rightSide").GetComponent<TextMesh>().text));
	}

	static void NoErrors()
	{
		// Only lines that begin with "Error" fail the test; warnings pass.
		Assert.DoesNotContain(Player.Log, l => l.StartsWith("Error"));
	}

	[Fact]
	public void SignInUploadsNewerLocalRecordsAndTakesNewerServerRecords()
	{
		// One starred level saves "10_10" for meadow_00 only, so signing in uploads score 10 and
		// time 10.
		string dir = Play.Starred("meadow", 1);
		ToggleFacebook();
		Assert.Equal(Me + "\tmeadow_00\t10\t10\n", Server("getScoresByLevel.php?name=" + Me));

		ToggleFacebook();
		// Another device's timestamp and a newer record are registered while signed out, so the
		// next sign-in must report a new device and write 30_8 into the local prefs file.
		Server("addTimeStamps.php?name=" + Me + "&uuid=other-phone");
		Record(Me, "meadow_01", 30, 8);
		ToggleFacebook();
		Assert.Contains("Logged with new device.", Player.Log);
		Assert.Contains("meadow_01\tString\t30_8", File.ReadAllText(Path.Combine(dir, "PlayerPrefs.txt")));

		// Signing out and in with no other device in between counts as the same device.
		ToggleFacebook();
		ToggleFacebook();
		Assert.Contains("Logged with same device.", Player.Log);
		NoErrors();
	}

	[Fact]
	public void WinScreenTablesShowTheServerAndYouAndLoginToFbPostsTheRecord()
	{
		Play.Meadow(0);
		Play.Throw(true, Play.GapAbove(2), 3);
		// Before sign-in, the table holds only the local result.
		Assert.Equal("1. YOU 15", Rows("page0"));
		Assert.DoesNotContain(Play.Objects<Sprite>(), s => s.name == "progress");

		// One score above 15 and one below, so the merged table ranks YOU second.
		Record("200000000000002", "meadow_00", 40, 5);
		Record("200000000000003", "meadow_00", 12, 30);
		Game.Click("btnArrowR");
		// After login, the local win is uploaded with time 0, page0 merges the server rows by
		// score, and page1 lists only the player.
		Game.Click("LoginToFb", 2);
		Assert.Equal(Me + "\tmeadow_00\t15\t0\n", Server("getScoresByLevel.php?name=" + Me + "&level=meadow_00"));
		Assert.Equal("1. 200000000000002 40,2. YOU 15,3. 200000000000003 12", Rows("page0"));
		Assert.Equal("1 YOU 15", Rows("page1"));
		Assert.DoesNotContain("LoginToFb", Game.Look());
		NoErrors();
	}

	[Fact]
	public void SignedInWinPostsTheScoreAndTheWorldItOpens()
	{
		string dir = Game.Start();
		Player.Clear();
		// The prefs are flushed before the restart so that the restarted game loads them.
		Prefs.SetInt("StatBuyedStars", 12);
		Prefs.Flush();
		Game.Restart(dir);
		Game.Click("btnFree");
		ToggleFacebook();
		Game.Click("btnPlay");
		Game.Click("meadow");
		Game.Click("btn0");
		Play.Throw(true, Play.GapAbove(2), 3);
		Assert.Contains("Facebook: would post the score 15 for " + Me + "; nothing is posted", Player.Log);
		Assert.Contains("Facebook: would post the opened world 'space' for " + Me + "; nothing is posted", Player.Log);
		// With no name in the query, the level table holds only this player's row.
		Assert.Equal(Me + "\tmeadow_00\t15\t0\n", Server("getScoresByLevel.php?level=meadow_00"));
		NoErrors();
	}

	[Fact]
	public void PagesLevelsAndPurchasesReachAnalyticsAndTheWorldSelectAsksForAnAd()
	{
		Game.StartAtMainMenu();
		Game.Click("btnOptions");
		foreach (string page in new[] { "btnAchiev", "btnStat", "btnPlates" })
		{
			Game.Click(page);
			if (page == "btnPlates")
			{
				// The swipe starts and ends at the same point.
				Host.Swipe(new Vector3(0.75f, 0.4f, 0), new Vector3(0.75f, 0.4f, 0), 1);
				Game.Click("BtnBuy");
			}
			Game.Click("btnBack");
		}
		Game.Click("btnBack");
		Game.Click("btnPlay");
		Game.Click("meadow");
		Game.Click("btn0");
		// The order matters: the interstitial request must come after the shop events and before
		// the level start event.
		Assert.Equal(new[]
		{
			"Flurry: OpenedAchievements (timed)", "Flurry: end of OpenedAchievements", "Flurry: OpenedStatistics (timed)", "Flurry: end of OpenedStatistics",
			"Flurry: OpenedPlateShop (timed)", "Flurry: BuyedPlate {plate=Slow plate}", "Flurry: end of OpenedPlateShop",
			"AdMob: interstitial requested; no ad is shown", "Flurry: StartedLevel {world=meadow, level=meadow_00, isQuick=False} (timed)"
		}, Player.Log.Where(l => l.StartsWith("Flurry") || l.StartsWith("AdMob")));
	}

	[Fact]
	public void CompletedPurchaseGivesTheFullVersionReportsItAndStopsTheAds()
	{
		string dir = Game.Start();
		Game.Click("btnElete", 2);
		Game.Click("btnBuy");
		Assert.Contains("IAP: the purchase ended unpaid", Player.Log);
		// The first attempt ended unpaid; the test hook completes it, and one second of running
		// lets the report try to send, which fails only as a warning.
		IAPSkyCups.CompletePurchaseForTest("fullVersion");
		Player.Run(1);
		Assert.Contains("Warning: Unable send data to AldeVo: Could not resolve host: app.jalmetra.example", Player.Log);
		Game.Click("btnPlay");
		Assert.DoesNotContain(Player.Log, l => l.StartsWith("AdMob"));

		// The full version and its cash of 1500 survive a restart from the same folder.
		Game.Restart(dir);
		Assert.Contains("button btnPlay", Game.Look());
		Assert.Equal(1500, Prefs.GetInt("GameCash", 0));
	}

	[Fact]
	public void PluginTestSceneLogsTheJsonRoundTrip()
	{
		Player.Clear();
		Player.LoadScene("TESTLIB");
		Player.Frame();
		// The scene logs the dictionary's type name and then the values read back, in this order.
		Assert.Equal(new[] { "System.Collections.Generic.Dictionary`2[System.String,System.Object]", "value0", "value1", "value0" }, Player.Log);
	}

	[Fact]
	public void ScreenshotIsAJpegOfTheScreenWrittenToAFile()
	{
		string dir = Game.StartAtMainMenu();
		byte[] jpg = null;
		StaticCoroutine.DoCoroutine(HelpMethods.TakeScreenshot(b => jpg = b));
		// One frame lets the coroutine hand over the bytes before they are saved.
		Player.Frame();
		string path = Path.Combine(dir, "shot.jpg");
		HelpMethods.BinaryFileSave(jpg, path);
		byte[] file = File.ReadAllBytes(path);
		Assert.Equal(jpg, file);
		// Every JPEG begins with the FF D8 start-of-image marker.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, file.Take(2));
		// The search stops nine bytes short of the end so that the index sof+8 stays inside the
		// array.
		int sof = Enumerable.Range(0, file.Length - 9).First(i => file[i] == 0xFF && file[i + 1] == 0xC0);
		// After the FF C0 marker come a two-byte length and a precision byte, then a big-endian
		// height and width, here 800 high and 480 wide.
		Assert.Equal(new[] { 800, 480 }, new[] { file[sof + 5] * 256 + file[sof + 6], file[sof + 7] * 256 + file[sof + 8] });
	}
}
