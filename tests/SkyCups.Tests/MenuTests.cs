// The menus and all around the levels, driven as the player drives them.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Prefs = PreviewLabs.PlayerPrefs;

public class MenuTests
{
	/// <summary>A free install whose save holds the key/value pairs given, at its main menu; returns the save folder.</summary>
	static string StartWith(params string[] keyValues)
	{
		Player.Clear();
		// Each call gets a fresh folder, named from a 32-digit GUID without hyphens, so no save
		// from another test is read.
		string dir = Path.Combine(Path.GetTempPath(), "skycups-" + Guid.NewGuid().ToString("N"));
		// This is set before the writes and the Restart below, so both use this folder.
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
		// keyValues is read two at a time as key, value. An odd count makes keyValues[i + 1] throw
		// IndexOutOfRangeException.
		for (int i = 0; i < keyValues.Length; i += 2)
			Prefs.SetString(keyValues[i], keyValues[i + 1]);
		// Flush puts the pairs in the save before the game starts and reads it.
		Prefs.Flush();
		Game.Restart(dir);
		Game.Click("btnFree");
		return dir;
	}

	static void Promo(string code)
	{
		// Opens the promo page, types the code, gives it a frame to be read, then goes back.
		Game.Click("_unlocker");
		Player.Type(code);
		Player.Run(1);
		Game.Click("btnBack");
	}

	static void Tap(float x, float y)
	{
		// A tap is a swipe that starts and ends at the same point, followed by one frame.
		Host.Swipe(new Vector3(x, y, 0), new Vector3(x, y, 0), 1);
		Player.Run(1);
	}

	static T Find<T>(string name) where T : Component
	{
		// Takes the first active object with that name, then its first T from
		// GetComponentsInChildren. With no active match, First throws InvalidOperationException;
		// with no T, the [0] index throws IndexOutOfRangeException.
		return Player.Objects.First(o => o.name == name && o.activeInHierarchy).transform.GetComponentsInChildren<T>()[0];
	}

	/// <summary>The texts on the screen of the objects named so (a pattern), in screen order, joined by commas.</summary>
	static string Texts(string names)
	{
		// A Look line such as "text cash (0, 4.2): 500" matches when its name fits the pattern,
		// and group 2 is the text after the last ": ", here "500". names goes into the regex
		// unescaped, so "name|newMark" matches either name.
		return string.Join(",", Regex.Matches(Game.Look(), "text (" + names + ") .*: (.*)").Select(m => m.Groups[2].Value.Trim()));
	}

	static void NoErrors()
	{
		Assert.DoesNotContain(Player.Log, l => l.StartsWith("Error"));
	}

	[Fact]
	public void MainMenuOpensWorldsSpecialsPromoCodeAndFacebook()
	{
		Game.StartAtMainMenu();
		Game.Click("btnPlay");
		Assert.Contains("button meadow", Game.Look());
		Game.Click("btnBack");
		Game.Click("btnOptions");
		Assert.Contains("button btnResetGame", Game.Look());
		Game.Click("btnBack");
		Game.Click("_unlocker");
		Assert.Contains("text GUITextField (0, 0): enter the promo code", Game.Look());
		Game.Click("btnBack");
		Game.Click("btnOpenFacebook");
		// Facebook opens the app's social page, and the opened address shows up in the log.
		Assert.Contains("OpenURL: " + HelpMethods.APPSOCIALPATH, Player.Log);
		NoErrors();
	}

	[Fact]
	public void EliteLeadsToTheBuyScreenWhosePurchaseEndsUnpaid()
	{
		string dir = Game.Start();
		Game.Click("btnElete", 2);
		// The -? lets the button's y print as either 0 or -0.
		Assert.Matches("button btnBuy \\(-1.2, -?0\\)", Game.Look());
		Game.Click("btnBuy");
		// The purchase ends unpaid. After Later the main menu returns, and a restart shows btnFree
		// again with the starting 500 coins.
		Assert.Contains("IAP: the purchase ended unpaid", Player.Log);
		Game.Click("btnLater");
		Assert.Contains("button btnPlay", Game.Look());
		Game.Restart(dir);
		Assert.Contains("button btnFree", Game.Look());
		Assert.Equal(500, Prefs.GetInt("GameCash", 0));
	}

	[Fact]
	public void PromoCodesTypedOnTheKeyboard()
	{
		string dir = Game.StartAtMainMenu();
		Game.Click("_unlocker");
		// The codes come in the order unknown, obsolete, unlock-all and full. The last one, with
		// spaces and capitals, is still expected to be accepted.
		string[] codes = { "hello", "appoftheday", "unlockmenow", " GiveMeFull " };
		string[] says = { "promo code not accepted", "this promo obsolete, sorry", "promo code accepted / all levels unlocked", "promo code accepted / full version activated" };
		for (int i = 0; i < codes.Length; i++)
		{
			// Tapping the field at (0, 0) before each code opens the keyboard again.
			Tap(0, 0);
			Player.Type(codes[i]);
			Player.Run(1);
			Assert.Contains("text GUITextField (0, 0): " + says[i], Game.Look());
		}
		Tap(0, 0);
		// Cancelling the keyboard puts the prompt back.
		Player.CancelKeyboard();
		Player.Run(1);
		Assert.Contains("text GUITextField (0, 0): enter the promo code", Game.Look());

		Game.Restart(dir);
		// After the full code the restart goes straight to the main menu. GameTags is "full", and
		// unlockmenow has saved meadow_05 as "1000_10".
		Assert.Contains("button btnPlay", Game.Look());
		Assert.Equal("full", Prefs.GetString("GameTags", null));
		Assert.Equal("1000_10", Prefs.GetString("meadow_05", null));
	}

	[Fact]
	public void WorldSelectShowsStarsAndOpensLevelsDifficultiesAndPlateShop()
	{
		// A meadow_00 record of "100_10", 100 points in 10 seconds, shows as 3 stars at world
		// select.
		StartWith("meadow_00", "100_10");
		Game.Click("btnPlay");
		Assert.Contains("text stars (0, 4): 3", Game.Look());
		Game.Click("meadow");
		Assert.Contains("button btn0", Game.Look());
		Game.Click("btnBack");
		Game.Click("btnArrowR");
		Game.Click("desert");
		// The desert opens a difficulty choice whose button 2 sits at (0, -1.5).
		Assert.Contains("button 2 (0, -1.5)", Game.Look());
		Game.Click("btnBack");
		Game.Click("btnArrowR");
		Game.Click("space");
		Assert.Contains("text stars", Game.Look());
		Game.Click("btnPlateShop");
		// A new save has 500 coins in the plate shop.
		Assert.Contains("text cash (0, 4.2): 500", Game.Look());
	}

	[Fact]
	public void LevelSelectShowsMedalsAndClosesLevelsAfterAnUnstarredOne()
	{
		// The same record "100_50" gives bronze on level 0 and gold on level 1, so medals depend
		// on the level. "100_200" wins nothing on level 2, which leaves btn2 opened, btn3 to btn5
		// closed and btn6 not shown.
		StartWith("meadow_00", "100_50", "meadow_01", "100_50", "meadow_02", "100_200");
		Game.Click("btnPlay");
		Game.Click("meadow");
		string look = Game.Look();
		Assert.Contains("button btn0 (-1.5, 2) bronze", look);
		Assert.Contains("button btn1 (0, 2) gold", look);
		Assert.Contains("button btn2 (1.5, 2) opened", look);
		Assert.Contains("button btn3 (-1.5, 0.5) closed", look);
		Assert.Contains("button btn5 (1.5, 0.5) closed", look);
		Assert.DoesNotContain("button btn6", look);
		// Clicking a closed level keeps the level select on screen.
		Game.Click("btn3");
		Assert.Contains("button btn3", Game.Look());
	}

	[Fact]
	public void SpecialsTogglesSoundMusicFacebookResetsAndOpensItsPages()
	{
		string dir = Game.StartAtMainMenu();
		Promo("unlockmenow");
		Game.Click("btnOptions");
		Game.Click("btnSndSfx");
		Game.Click("btnSndOst");
		Game.Click("btnToggleFacebook");
		// The two clicks sign in and then sign out.
		Game.Click("btnToggleFacebook");
		Assert.Contains(Player.Log, l => l.StartsWith("Facebook: signed in"));
		Assert.Contains("Facebook: signed out", Player.Log);
		Game.Click("btnResetGame");
		string[] pages = { "Achiev:GUIAchievements", "Plates:GUIPlateShop", "Trophies:GUITrophies", "Store:GUIStore", "Stat:GUIStat", "Credits:GUICredits" };
		// Each entry splits at ':' into the button's suffix and the page name expected on top of
		// PagesStack.
		foreach (string[] p in pages.Select(s => s.Split(':')))
		{
			Game.Click("btn" + p[0]);
			Assert.Equal(p[1], GUIScreenPage.PagesStack.Last());
			Game.Click("btnBack");
		}

		Game.Restart(dir);
		// Both sound toggles were saved off as 0; the 1 is only the default for a missing key. The
		// reset left meadow_00 at "-1_-1".
		Assert.Equal(0f, Prefs.GetFloat("AudioSoundVelocity", 1));
		Assert.Equal(0f, Prefs.GetFloat("AudioMusicVelocity", 1));
		Assert.Equal("-1_-1", Prefs.GetString("meadow_00", null));
		NoErrors();
	}

	[Fact]
	public void AchievementsPageListsTheReachedFirstAndMarksTheNewOnes()
	{
		StartWith("GameAchieves", "19");
		Promo("unlockmenow");
		Achievements.Check(); // as the level's end does (GUIScreenLvlWin.cs:233)
		Game.Click("btnOptions");
		Game.Click("btnAchiev");
		string list = Texts("name|newMark");
		// The achievements reached after unlockmenow come first, each followed by "new"; the older
		// ones follow without a mark.
		Assert.StartsWith("Quick hands,new,Meadow master,new,First steps,new,Maximalist,new,Hundred,new,Stargazer,new,Veteran,Tower,Piggy bank,", list);
		Assert.EndsWith(",Never give up", list);
	}

	[Fact]
	public void TrophiesPageLightsTheReachedAndMarksTheNewOnes()
	{
		StartWith();
		Promo("unlockmenow");
		Game.Click("btnOptions");
		Game.Click("btnTrophies");
		// After unlockmenow the meadow trophy is full at 6/6 and new. After a reset both counts
		// are 0.
		Assert.Equal("Meadow cup,6/6,new,Stubborn cup,0/5", Texts("name|count|new"));
		// Reached trophy images are white, and unreached ones are black at half alpha.
		Assert.Equal(new[] { Color.white, new Color(0, 0, 0, 0.5f) }, Player.Objects.Where(o => o.name == "img").Select(o => o.GetComponent<Sprite>().clrs[0]));
		// The first page has no left arrow.
		Assert.DoesNotContain("button btnArrowL", Game.Look());

		Game.Click("btnBack");
		Game.Click("btnResetGame");
		Game.Click("btnTrophies");
		Assert.Equal("Meadow cup,0/6,Stubborn cup,0/5", Texts("name|count|new"));
	}

	static CupChar Hippo()
	{
		// The character currently placed on the hippo placement.
		return Find<CharPlacement>("_hippoPlacement").Character;
	}

	[Fact]
	public void PlateShopBuysWithEnoughCoinsSelectsOwnedPlatesAndGivesCoins()
	{
		Game.StartAtMainMenu();
		Game.Click("btnPlay");
		Game.Click("btnPlateShop");
		// Plates sit at x ±0.75, y ±0.4. The one at (0.75, -0.4) costs 600, more than the 500
		// coins, so it shows no buy button. The one at (0.75, 0.4) is bought and leaves 200 coins,
		// so it costs 300.
		Tap(0.75f, -0.4f);
		string look = Game.Look();
		Assert.Contains("text price (0, 0): 600", look);
		Assert.DoesNotContain("BtnBuy", look);
		Tap(0.75f, 0.4f);
		Game.Click("BtnBuy");
		Assert.Equal("200", Find<TextMesh>("cash").text);
		Assert.Equal(1, Hippo().Plate.I);
		Assert.DoesNotContain("BtnBuy", Game.Look());
		// The plate at (-0.75, -0.4) is already owned, so a tap selects Calm plate without buying.
		Tap(-0.75f, -0.4f);
		Assert.Equal("Calm plate", Find<TextMesh>("txtCapt").text);
		Assert.Equal(2, Hippo().Plate.I);
		// Coins are asked for 0.1 seconds apart until there are 1000 or more; one more request
		// then changes nothing.
		while (int.Parse(Find<TextMesh>("cash").text) < 1000)
			Game.Click("btnGimmie", 0.1f);
		string cash = Find<TextMesh>("cash").text;
		Game.Click("btnGimmie");
		Assert.Equal(cash, Find<TextMesh>("cash").text);
		NoErrors();
	}

	[Fact]
	public void PressingTheHippoChangesTheCharacterInTheFullVersionOnly()
	{
		Game.StartAtMainMenu();
		Game.Click("btnPlay");
		Game.Click("btnPlateShop");
		Game.Click("_hippoPlacement");
		// In the free version a press on the hippo keeps the Hippo.
		Assert.IsType<CupCharHippo>(Hippo());
		Game.Click("btnBack");
		Game.Click("btnBack");
		Promo("givemefull");
		Game.Click("btnPlay");
		Game.Click("btnPlateShop");
		Game.Click("_hippoPlacement");
		// In the full version a press brings Foxxy, and after the plate taps the next press gives
		// the Hippo back.
		Assert.Contains("cup CupCharFoxxy(Clone)", Game.Look());
		Game.Click("btnGimmie");
		// i % 2 alternates between the left plates at y -0.4 and 0.4.
		for (int i = 0; i < 8; i++)
			Tap(-0.75f, i % 2 == 0 ? -0.4f : 0.4f);
		Game.Click("_hippoPlacement");
		Assert.Contains("cup CupCharHippo(Clone)", Game.Look());
		NoErrors();
	}

	[Fact]
	public void StatisticsShowEveryLineFromTheSavedStats()
	{
		// Times are stored in seconds: 3725 is 1 h 2 min 5 s, shown as "1h 2m", and 95 is shown as
		// "1m 35s".
		StartWith("StatTotalCups", "42", "StatTotalCupsThrowedLeft", "7", "StatTotalCupsThrowedRight", "8", "StatTotalTime", "3725",
			"StatTotalEndsNorm", "3", "StatTotalEndsBomb", "2", "StatTotalEndsSpec", "1", "StatTotalEndsQuick", "4", "GameCash", "777",
			"meadow_00", "50_100", "StatTopHighscore", "900", "StatTopTimeLevel", "95", "StatTotalEndsLoses", "5");
		Game.Click("btnOptions");
		Game.Click("btnStat");
		// The pattern "StatLineVal \d+" matches every numbered stat line, in screen order.
		Assert.Equal("42,7,8,1h 2m,6,4,777,1 / 8,900,1m 35s,3,2,1,5", Texts("StatLineVal \\d+"));
	}

	[Fact]
	public void BackButtonAndEscapeGoToThePreviousPage()
	{
		Game.Start();
		// Escape on the main menu changes nothing, so Options still opens.
		Player.Key(KeyCode.Escape);
		Player.Run(1);
		Game.Click("btnOptions");
		Game.Click("btnStat");
		Game.Click("btnBack");
		Assert.Contains("button btnResetGame", Game.Look());
		// Escape from Options returns to the main menu, which has no back button.
		Player.Key(KeyCode.Escape);
		Player.Run(1);
		string look = Game.Look();
		Assert.Contains("button btnPlay", look);
		Assert.DoesNotContain("btnBack", look);
	}

	[Fact]
	public void ASecondStartKeepsCoinsPlatesAchievementsRecordsAndSettings()
	{
		// The settings, a bought plate, the coins and the achievements must all survive the
		// restart.
		string dir = StartWith("GameAchieves", "2 19");
		Promo("unlockmenow");
		Game.Click("btnPlay");
		Game.Click("btnPlateShop");
		Tap(0.75f, 0.4f);
		Game.Click("BtnBuy");
		Game.Click("btnBack");
		Game.Click("btnBack");
		Game.Click("btnOptions");
		Game.Click("btnSndOst");

		Game.Restart(dir);
		Game.Click("btnFree");
		Game.Click("btnOptions");
		// Music was turned off and sound left on.
		Assert.False(Find<Button>("btnSndOst").IsPressed);
		Assert.True(Find<Button>("btnSndSfx").IsPressed);
		Game.Click("btnAchiev");
		// Texts("name") leaves out the new marks, so the list holds names only.
		Assert.StartsWith("Stargazer,Veteran,Tower,", Texts("name"));
		Game.Click("btnBack");
		Game.Click("btnPlates");
		Assert.Equal("200", Find<TextMesh>("cash").text);
		// The bought Slow plate is still selected and owned, and 500 - 300 = 200 coins remain.
		Assert.Equal("Slow plate", Find<TextMesh>("txtCapt").text);
		Assert.DoesNotContain("BtnBuy", Game.Look());
		Game.Click("btnBack");
		Game.Click("btnBack");
		Game.Click("btnPlay");
		// The levels that unlockmenow recorded give 24 stars at world select.
		Assert.Contains("text stars (0, 4): 24", Game.Look());
	}
}
