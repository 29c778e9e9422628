/*
 * Plays levels of the meadow and desert worlds through throws, taps, swipes and elapsed game time,
 * then checks the cup column, on-screen texts, stats and what the save holds. Every test first
 * starts a level with Play.Meadow or Play.Desert, or the main menu with Game.StartAtMainMenu.
 * Several start the same level twice to test a tapped path and a timed path separately. Player.Run
 * moves time on between steps so that effects, win screens and loss screens have room to appear.
 * Cup and Saved are shared readers for the column and the save.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
	/// <summary>
	/// Picks the first cup of that type from the current column; when there is none, First throws
	/// InvalidOperationException and the test fails at this call.
	/// </summary>
	static Cup Cup(CupTypes type)
	{
		return Play.Column().First(c => c.CupOpt.CupType == type);
	}

	/// <summary>
	/// A missing key yields string.Empty, so a failed assertion shows an empty string rather than
	/// null.
	/// </summary>
	static string Saved(string key)
	{
		return PreviewLabs.PlayerPrefs.GetString(key, string.Empty);
	}

	[Fact]
	public void LevelSelectStartsAStoryLevelWithItsHud()
	{
		Play.Meadow(0);
		string look = Game.Look();
		Assert.Contains("text txtTitle (0, 3.6): First cups", look);
		Assert.Equal("0", Play.Text("Scores"));
		Assert.Contains("button btnPause", look);
		Assert.Contains(Play.Objects<Slider>(), s => s.name == "GaugeCupsTotal");
		// The first meadow level opens with exactly one Hippo and two Base1 cups, in the order
		// Column returns them; the throw test below relies on this.
		Assert.Equal(new[] { CupTypes.Hippo, CupTypes.Base1, CupTypes.Base1 }, Play.Column().Select(c => c.CupOpt.CupType));
	}

	[Fact]
	public void DifficultySelectStartsALevelOfTheThreeLevelWorld()
	{
		Play.Desert(0);
		Assert.Contains("text txtTitle (0, 3.6): Reactor", Game.Look());
		Assert.Contains(Play.Column(), c => c.CupOpt.CupType == CupTypes.Reactor);
	}

	[Fact]
	public void ThrownCupMakesThreeAlikeAndTheLevelIsWonWithStars()
	{
		Play.Meadow(0);
		// The thrown cup joins the two Base1 cups as three alike, so they go and only the Hippo is
		// left.
		Play.Throw(true, Play.GapAbove(2), 0.5f);
		Assert.Equal(CupTypes.Hippo, Play.Column().Single().CupOpt.CupType);
		Assert.Contains("text win (0, 0): First cups / completed!", Game.Look());

		// Two more seconds let the win screen show its three stars. The record is saved as score
		// and seconds joined by an underscore: 15 points in 0 seconds gives "15_0".
		Player.Run(2);
		Assert.Equal(3, Play.Objects<SpriteScaled>().Count(s => s.name.StartsWith("Star")));
		Assert.Equal("15_0", Saved("meadow_00"));
	}

	[Fact]
	public void CombosGiveScoreAndACoinThatIsTappedInFlight()
	{
		Play.Meadow(1);
		Play.Throw(true, Play.GapAbove(3), 0.6f);
		// The coin has to be tapped while it is still in flight; once tapped it is gone and counts
		// as one collected coin.
		Play.Tap(Play.Objects<Coin>().Single(), 1.5f);
		Assert.Empty(Play.Objects<Coin>());
		// After the combo and the coin the score is 35, and the column keeps a Hippo and two Base3
		// cups.
		Assert.Equal("35", Play.Text("Scores"));
		Assert.Equal(new[] { CupTypes.Hippo, CupTypes.Base3, CupTypes.Base3 }, Play.Column().Select(c => c.CupOpt.CupType));
		Assert.Equal(1, LevelBehaviour.Instance.CoinCount);
	}

	[Fact]
	public void TimerCupsComeAndWavesShadeTheBackground()
	{
		Play.Meadow(1);
		Play.Throw(false, Play.GapAbove(1), 1);
		int count = Play.Column().Count;

		// Six seconds bring one more cup than the column held after the throw, and five more bring
		// the new-wave word.
		Player.Run(6);
		Assert.Equal(count + 1, Play.Column().Count);
		Player.Run(5);
		Assert.Contains(Player.Objects, o => o.name == "Word - NewWave");
		// Every background sprite's red channel must be 0.5 at two decimals, because
		// Assert.Equal's precision argument rounds both values.
		Assert.All(Play.Objects<Background>().Single().transform.GetComponentsInChildren<Sprite>(), s => Assert.Equal(0.5f, s.clrs[0].r, 2));
	}

	[Fact]
	public void LevelIsLostWhenTheTimePassesBronze()
	{
		string dir = Play.Meadow(0);
		Play.Throw(false, Play.GapAbove(1), 1);
		// Sixty seconds without a win end the level: a word appears while a cup is still on
		// screen, and two seconds later the level select is back.
		Player.Run(60);
		Assert.Contains(Player.Objects, o => o.name == "Word");
		Assert.Contains("cup", Game.Look());

		Player.Run(2);
		Assert.Contains("button btn0", Game.Look());
		// This one loss raises the lose count to 1 and the trophy at index 1 to 1 of 5.
		Assert.Equal(1, PreviewLabs.PlayerPrefs.GetInt("StatTotalEndsLoses", 0));
		Assert.Equal("18", Saved("GameAchieves")); // Never give up, and none for a score
		Assert.Equal("1/5", Trophies.TrophiesAll[1].Cont);
	}

	[Fact]
	public void NoFailThrowsCupsOutAndIsWonWhenTheColumnIsEmpty()
	{
		Play.Meadow(4);
		for (int i = 0; i < 3; i++)
		{
			// Each swipe runs from x -1.5 to 1.5 just above the second cup. The y is read again on
			// each pass because the column changes after every swipe; three swipes score 30.
			float y = Play.Column()[1].Tr.position.y + 0.1f;
			Host.Swipe(new Vector3(-1.5f, y, 0), new Vector3(1.5f, y, 0));
			Player.Run(1);
		}
		Assert.Equal("30", Play.Text("Scores"));
		Assert.Equal("No fail\ncompleted!", Play.Text("win"));
	}

	[Fact]
	public void TwoColumnsSwapCupsAndAreWonEmptyOrLostPastTheMaximumHeight()
	{
		Play.Meadow(5);
		// The two-column level starts with eight cups in the column that Column returns.
		Assert.Equal(8, Play.Column().Count);
		// A right-to-left swipe at y -0.35 takes the column from 8 cups to 5. A second swipe at y
		// -1.3 leaves two Hippos and wins.
		Host.Swipe(new Vector3(1.6f, -0.35f, 0), new Vector3(-1.6f, -0.35f, 0), 20);
		Player.Run(2);
		Assert.Equal(5, Play.Column().Count);
		Host.Swipe(new Vector3(1.6f, -1.3f, 0), new Vector3(-1.6f, -1.3f, 0), 20);
		Player.Run(1);
		Assert.Equal(new[] { CupTypes.Hippo, CupTypes.Hippo }, Play.Column().Select(c => c.CupOpt.CupType));
		Assert.Equal("Two columns\ncompleted!", Play.Text("win"));

		Play.Meadow(5);
		// This time a lower swipe at y -1.4 keeps the level in play for three seconds, and a loss
		// is recorded within four more.
		Host.Swipe(new Vector3(1.6f, -1.4f, 0), new Vector3(-1.6f, -1.4f, 0), 20);
		Player.Run(3);
		Assert.Equal(LevelBehaviour.GameStates.Play, LevelBehaviour.Instance.GameState);
		Player.Run(4);
		Assert.Equal(1, PreviewLabs.PlayerPrefs.GetInt("StatTotalEndsLoses", 0));
	}

	[Fact]
	public void BombBlowsItsNeighboursWhenTappedOrWhenItsTimeRunsOut()
	{
		Play.Meadow(2);
		// A tapped bomb leaves one cup, and two seconds later the ending counts as a bomb ending.
		Play.Tap(Cup(CupTypes.Bomb));
		Assert.Single(Play.Column());
		Player.Run(2);
		Assert.Equal(1, PreviewLabs.PlayerPrefs.GetInt("StatTotalEndsBomb", 0));

		Play.Meadow(2);
		// Left untapped, the bomb still leaves six cups at three seconds and has blown the column
		// down to one cup 1.8 seconds later.
		Player.Run(3);
		Assert.Equal(6, Play.Column().Count);
		Player.Run(1.8f);
		Assert.Single(Play.Column());
	}

	[Fact]
	public void MagnetPairBreaksTheCupsBetweenThem()
	{
		Play.Meadow(2);
		Play.Throw(true, Play.GapAbove(1));
		// The first throw lands a MagnetNeg second in the column. The second throw completes the
		// pair, and the cups between them break.
		Assert.Equal(CupTypes.MagnetNeg, Play.Column()[1].CupOpt.CupType);
		Play.Throw(false, Play.GapAbove(5), 1);
		Assert.Equal(new[] { CupTypes.Hippo, CupTypes.Base2, CupTypes.Base1 }, Play.Column().Select(c => c.CupOpt.CupType));
	}

	[Fact]
	public void QuestionCupChangesAndSosTurnsThePlatesIntoBombs()
	{
		Play.Meadow(3);
		Play.Tap(Cup(CupTypes.Question));
		Assert.DoesNotContain(Play.Column(), c => c.CupOpt.CupType == CupTypes.Question);
		Assert.Equal(6, Play.Column().Count);

		Play.Tap(Cup(CupTypes.SOS));
		Assert.DoesNotContain(Play.Column(), c => c.CupOpt.CupType == CupTypes.SOS);
		// The SOS turns two plates into bombs, found as Bomb cups whose Col is null.
		Assert.Equal(2, Play.Objects<Cup>().Count(c => c.Col == null && c.CupOpt.CupType == CupTypes.Bomb));
	}

	[Fact]
	public void FrozenCupBreaksWhenTappedAndFreezesItsNeighboursInTime()
	{
		Play.Meadow(3);
		// The frozen cup is reached through its InfluenceFreeze. Tapping it breaks it, taking the
		// column from 6 cups to 5, and removes the freeze.
		Play.Tap(Play.Objects<InfluenceFreeze>().Single().CupInfluenced);
		Assert.Equal(5, Play.Column().Count);
		Assert.Empty(Play.Objects<InfluenceFreeze>());

		Play.Meadow(3);
		// Left alone for seven seconds, the freeze spreads to three influences and the column also
		// drops to 5.
		Player.Run(7);
		Assert.Equal(5, Play.Column().Count);
		Assert.Equal(3, Play.Objects<InfluenceFreeze>().Count());
	}

	[Fact]
	public void AtomBombButtonSetsTheReactorOff()
	{
		Play.Desert(0);
		// A tap on the on-screen atom bomb button sets the reactor off, leaving one cup and
		// winning the level.
		Play.Tap(Play.Objects<OnScreenSideGameObject>().Single(), 2);
		Assert.Single(Play.Column());
		Assert.Equal("Reactor\ncompleted!", Play.Text("win"));
	}

	[Fact]
	public void PigPaysWhenTappedAndBreaksInTimeAndTotemBreaksWithOpenEyes()
	{
		Play.Desert(1);
		Play.Tap(Cup(CupTypes.Pig));
		// The pig pays 25 and the totem 50 more, making 75. Nine seconds later the pig has broken
		// on its own.
		Assert.Equal("25", Play.Text("Scores"));
		Play.Tap(Cup(CupTypes.Totem));
		Assert.Equal("75", Play.Text("Scores"));
		Player.Run(9);
		Assert.DoesNotContain(Play.Column(), c => c.CupOpt.CupType == CupTypes.Pig);
	}

	[Fact]
	public void ClockBreaksItsNeighboursEveryTwoSeconds()
	{
		Play.Desert(2);
		// After 2.5 seconds four cups are left, and after 8.5 seconds only one.
		Player.Run(2.5f);
		Assert.Equal(4, Play.Column().Count);
		Player.Run(6);
		Assert.Single(Play.Column());
	}

	[Fact]
	public void PauseShowsTheLevelAndResumesRestartsOrLeaves()
	{
		Play.Meadow(0);
		Game.Click("btnPause");
		Assert.Equal("First cups", Play.Text("txtName"));
		Assert.Equal("0", Play.Text("coin"));
		Assert.Equal("0", Play.Text("TimeSeconds"));
		Game.Click("btnResume");
		Assert.Null(Play.Text("txtName"));

		// Escape needs a frame to be read before the pause page shows.
		Player.Key(KeyCode.Escape);
		Player.Run(1);
		Assert.Equal("First cups", Play.Text("txtName"));
		// Again restarts the level with its three starting cups and no pause page.
		Game.Click("btnAgain");
		Assert.Null(Play.Text("txtName"));
		Assert.Equal(3, Play.Column().Count);

		Game.Click("btnPause");
		Game.Click("btnMenu");
		Assert.Contains("button btn0", Game.Look());
	}

	[Fact]
	public void WinScreenShowsTheResultAndSavesIt()
	{
		string dir = Game.StartAtMainMenu();
		// A weaker earlier record of 5 points in 100 seconds is flushed to the save before the
		// restart, so beating it with 15 points in 0 seconds shows newRecord.
		PreviewLabs.PlayerPrefs.SetString("meadow_00", "5_100");
		PreviewLabs.PlayerPrefs.Flush();
		Game.Restart(dir);
		Game.Click("btnFree");
		Game.Click("btnPlay");
		Game.Click("meadow");
		Game.Click("btn0");
		Play.Throw(true, Play.GapAbove(2), 3);

		Assert.Equal("15", Play.Text("Scores"));
		Assert.Equal("0", Play.Text("TimeSeconds"));
		string[] shown = Play.Objects<SpriteScaled>().Select(s => s.name).ToArray();
		// The win screen shows exactly these five objects, in this order.
		Assert.Equal(new[] { "Star1", "Star2", "Star3", "newRecord", "newAchiev" }, shown);
		Assert.Equal("15_0", Saved("meadow_00"));
		// GameAchieves now holds two entries separated by a space.
		Assert.Equal("8 6", Saved("GameAchieves"));

		// Next opens the second meadow level, named Combos.
		Game.Click("btnNext");
		Assert.Equal("Combos", Play.Text("txtTitle"));
	}

	[Fact]
	public void QuickGameIsLockedUntilTheSixthLevelHasAStar()
	{
		Game.StartAtMainMenu();
		Game.Click("btnOptions");
		Assert.DoesNotContain("button btnQuickGame", Game.Look());

		// The 59 is the seed that the comment in the throw loop relies on.
		Play.Starred("meadow", 6, 59);
		Game.Click("btnOptions");
		Game.Click("btnQuickGame");
		Assert.True(Levels.LevelCurrent.IsQuick);
		Assert.StartsWith("Quick", Play.Text("txtTitle"));
		// i % 2 == 0 alternates the side, giving true, false, true for i = 0, 1, 2.
		for (int i = 0; i < 3; i++)
			Play.Throw(i % 2 == 0, Play.GapAbove(i), 0.3f); // with seed 59 a cup explodes as its glint ends
		// The test passes when no error is logged while the cup explodes.
		Assert.DoesNotContain(Player.Log, l => l.StartsWith("Error"));
	}
}
