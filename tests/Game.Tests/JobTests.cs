/*
 * Drives the game through the Game helper with one fact per user-facing job. Each test seeds a
 * GameData save, waits past the splash with Menu, then clicks, taps, waits and fires shots on the
 * scene. It then checks panels, label texts, the saved mm.dat and the lines the game printed.
 * Game's constructor resets the purchasing stub to unpaid with no receipts, so a test that sets
 * paymentAccepted affects only itself. Disabled test parallelization keeps that static state and
 * the redirected console from being shared, and Dispose fails a test whose scene recorded any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>One short test for each job in shared/DESIGN.md, through the scene.</summary>
public class JobTests
{
    [Fact]
    public void Start_ShowsTheSplashThenTheMenuWithTheSavedCounts()
    {
        // The save is written to mm.dat before the scene is built, so these counts can only reach
        // the menu by being loaded; the splash stays up until Menu has waited 2.1 seconds.
        using var game = new Game(new GameData { maxLevel = 3, activeLevel = 3, coinCount = 7, clueCount = 2, liveCount = 4 });
        Assert.True(game.Shown("pnlSplash"));
        Assert.False(game.Shown("pnlMain"));
        game.Menu();
        Assert.False(game.Shown("pnlSplash"));
        Assert.True(game.Shown("pnlMain"));
        // Both maxLevel and activeLevel are 3 here, so this alone does not tell which one the
        // label reads; Progress_IsLoadedAtTheStartAndResumesAtTheTopLevel separates them.
        Assert.Equal("LEVEL 3", game.Text("lblLevelMain"));
        Assert.Equal(new[] { "7", "2", "4" }, new[] { game.Text("lblCoinMain"), game.Text("lblClueMain"), game.Text("lblLiveMain") });
        Assert.True(game["canvasUICode"].GetComponent<AudioSource>().isPlaying);
        Assert.Equal("24:00", game.Text("lblGiftTime"));
    }

    [Fact]
    public void PlayToAWin_KeepsTheTimeAndMovesToTheNextLevel()
    {
        using var game = new Game(new GameData { maxLevel = 3 });
        game.Menu();
        // Level 3 has three shapes; Play reads them during the countdown and returns only after
        // the launcher appears, keyed by spot angle.
        var spots = game.Play();
        Assert.Equal(3, spots.Count);
        var first = spots.First();
        game.FireAt(first.Value, first.Key);
        // After a matching shot the shape at that spot is active at full alpha again, so Shapes
        // finds the fired kind there.
        Assert.Equal(first.Value, game.Shapes()[first.Key]);
        foreach (var spot in spots.Skip(1))
        {
            game.FireAt(spot.Value, spot.Key);
        }

        // Once every spot is matched, the level panel replaces the board.
        Assert.True(game.Shown("pnlLevel"));
        Assert.False(game.Shown("playCode"));
        Assert.Contains("ad: interstitial YOUR_INTERSTITIAL_AD_UNIT_ID_3", game.output.ToString());
        var saved = game.Saved();
        // maxLevel moves from 3 to 4, and the time for level 3 is stored at zero-based index 2 in
        // seconds; the 0 to 20 range allows for however long the shots took.
        Assert.Equal(4, saved.maxLevel);
        Assert.InRange(saved.dictionary[2], 0, 20);
        // lblLevel changes over time, as the count-down in
        // OutOfLives_NoThanksCountsTheLevelsDownOrGoesHome shows, so the test waits 0.7 s before
        // expecting 4.
        game.scene.Wait(0.7);
        Assert.Equal("4", game.Text("lblLevel"));

        // Continue starts the next level, so the board shows 4.
        game.scene.Click("btContinueLevel");
        Assert.True(game.Shown("playCode"));
        Assert.Equal("4", game.Text("lblLevelCountDisplay"));
    }

    [Fact]
    public void TappingAnIcon_PicksTheShapeToFire()
    {
        using var game = new Game();
        game.Menu();
        game.Play();
        // rectSelect's x follows the chosen icon: it starts at -1.9, and after the square is
        // tapped it is at 1.9.
        Assert.Equal(-1.9f, game["rectSelect"].transform.position.x, 2);
        game.scene.Tap("squareSelect");
        Assert.Equal(1.9f, game["rectSelect"].transform.position.x, 2);
        // The angle is read just before the tap because the launcher keeps turning every frame.
        var aim = game.Launcher;
        game.scene.Tap(0, 0);
        // Right after the tap the only active clone is the shot; the countdown shapes are no
        // longer active.
        var shot = Assert.Single(GameObject.all, o => o.activeSelf && o.name.EndsWith("(Clone)"));
        Assert.Equal("gameSquare(Clone)", shot.name);

        // It flies out along the aim: aiming at a launcher angle a, toward the spot 360 - a.
        var p = shot.transform.position;
        // For example, an aim of 30 expects the shot toward 330; atan2(x, y) measures clockwise
        // from the top, as Game.Angle does, and Distance wraps, so 359 and 1 count as 2 apart.
        Assert.InRange(Game.Distance((float)(Math.Atan2(p.x, p.y) * 180 / Math.PI), 360 - aim), 0, 1);
    }

    [Fact]
    public void Misses_CostHeartsThenSpareLivesThenTheGame()
    {
        using var game = new Game(new GameData { liveCount = 1 });
        game.Menu();
        var spots = game.Play();
        // Four misses use four of the five hearts, leaving one.
        for (int i = 0; i < 4; i++)
        {
            game.Miss(spots);
        }
        Assert.Equal(1, game.Hearts);

        // The fifth miss takes the one spare life instead of ending the game, saves liveCount 0 at
        // once, and one heart still shows.
        game.Miss(spots);
        Assert.Equal(1, game.Hearts);
        Assert.Equal("0", game.Text("lblLiveGame"));
        Assert.Equal(0, game.Saved().liveCount);

        // With no spare life left, the next miss ends the game, and the saved top level is 1.
        game.Miss(spots);
        Assert.True(game.Shown("pnlOutOfLives"));
        Assert.False(game.Shown("playCode"));
        Assert.Equal(1, game.Saved().maxLevel);
    }

    [Fact]
    public void OutOfLives_TheVideoGivesTheFiveLevelsBack()
    {
        using var game = new Game(new GameData { maxLevel = 7 });
        game.Menu();
        // Losing from maxLevel 7 takes five levels off: 7 - 5 = 2, saved and shown on the menu.
        game.Lose();
        Assert.Equal(2, game.Saved().maxLevel);
        Assert.Equal("LEVEL 2", game.Text("lblLevelMain"));

        // The rewarded video restores maxLevel 7 and puts the board back, and its button is left
        // non-interactable.
        game.scene.Click("btWatchVideoOutOfLives");
        Assert.Contains("ad: rewarded video played", game.output.ToString());
        Assert.False(game["btWatchVideoOutOfLives"].GetComponent<Button>().interactable);
        Assert.Equal(7, game.Saved().maxLevel);
        Assert.True(game.Shown("playCode"));
        Assert.True(game.Shown("pnlGame"));
        Assert.False(game.Shown("pnlOutOfLives"));
    }

    [Fact]
    public void OutOfLives_NoThanksCountsTheLevelsDownOrGoesHome()
    {
        using var game = new Game(new GameData { maxLevel = 6 });
        game.Menu();
        game.Lose();
        // No thanks from maxLevel 6 shows 6 on the level panel, then counts down to 1 (6 - 5)
        // within 3.6 s.
        game.scene.Click("btNoThanksOutOfLives");
        Assert.False(game.Shown("pnlOutOfLives"));
        Assert.True(game.Shown("pnlLevel"));
        Assert.Equal("6", game.Text("lblLevel"));
        game.scene.Wait(3.6);
        Assert.Equal("1", game.Text("lblLevel"));
        game.scene.Click("btHomeLevel");
        Assert.True(game.Shown("pnlMain"));

        // A second loss, now at top level 1, skips the level panel: No thanks goes straight to the
        // main menu.
        game.Lose();
        game.scene.Click("btNoThanksOutOfLives");
        Assert.True(game.Shown("pnlMain"));
        Assert.False(game.Shown("pnlLevel"));
    }

    [Fact]
    public void Hint_ShowsAnUnmatchedSpotFadedAndCostsAClue()
    {
        using var game = new Game(new GameData { clueCount = 1 });
        game.Menu();
        var spots = game.Play();
        // With one clue, the hint shows one spot faded to alpha 0.7 with its true kind; the clue
        // is spent and 0 is saved at once.
        game.scene.Click("btClueGame");
        var hint = Assert.Single(game.Shapes(0.7f));
        Assert.Equal(spots[hint.Key], hint.Value);
        Assert.Equal("0", game.Text("lblClueGame"));
        Assert.Equal(0, game.Saved().clueCount);

        // With no clues left the second click adds nothing: the one clone is the faded hint, and
        // no clone is left after 5.5 s.
        game.scene.Click("btClueGame");
        Assert.Single(GameObject.all, o => o.name.EndsWith("(Clone)"));
        game.scene.Wait(5.5);
        Assert.DoesNotContain(GameObject.all, o => o.name.EndsWith("(Clone)"));
    }

    [Fact]
    public void BurgerMenu_PausesResumesAndLeavesTheBoard()
    {
        using var game = new Game();
        game.Menu();
        game.Play();
        // While the burger panel is open the launcher angle stays the same over 0.3 s; a second
        // burger click sets it turning again.
        game.scene.Click("btImageBurgerButton");
        Assert.True(game.Shown("pnlBurger"));
        var angle = game.Launcher;
        game.scene.Wait(0.3);
        Assert.Equal(angle, game.Launcher);
        game.scene.Click("btImageBurgerButton");
        game.scene.Wait(0.3);
        Assert.NotEqual(angle, game.Launcher);

        // A tap on the board while paused closes the panel and leaves no clone at all, so no shot
        // is fired, and the launcher turns again.
        game.scene.Click("btImageBurgerButton");
        game.scene.Tap(0, 0);
        Assert.False(game.Shown("pnlBurger"));
        Assert.DoesNotContain(GameObject.all, o => o.name.EndsWith("(Clone)"));
        angle = game.Launcher;
        game.scene.Wait(0.3);
        Assert.NotEqual(angle, game.Launcher);

        // Each burger entry leaves the board for its panel; btPlay is clicked first on each pass
        // because the previous entry left the game.
        foreach (var (button, panel) in new[] { ("btBurgerHome", "pnlMain"), ("btBurgerLevels", "pnlLevelsScreen"), ("btBurgerPowerUp", "pnlPowerUp"), ("btBurgerShop", "pnlShop") })
        {
            game.scene.Click("btPlay");
            game.scene.Click("btImageBurgerButton");
            game.scene.Click(button);
            Assert.True(game.Shown(panel));
            Assert.False(game.Shown("playCode"));
        }
    }

    [Fact]
    public void Settings_SoundAndMusicOffAreKeptAcrossStarts()
    {
        using var game = new Game();
        game.Menu();
        game.scene.Click("btWheel");
        Assert.True(game.Shown("pnlSettings"));
        // Clicking an On button switches that setting off; with music off, the AudioSource on
        // canvasUICode stops.
        game.scene.Click("btSoundOn");
        game.scene.Click("btMusicOn");
        Assert.False(game["canvasUICode"].GetComponent<AudioSource>().isPlaying);

        // Start rebuilds the scene on the same folder, so the off states can only come from
        // mm.dat: the Off buttons are shown and the On buttons hidden.
        game.Start();
        game.Menu();
        Assert.False(game["canvasUICode"].GetComponent<AudioSource>().isPlaying);
        Assert.Equal(new[] { true, false, true, false }, new[] { "btSoundOff", "btSoundOn", "btMusicOff", "btMusicOn" }.Select(game.Shown));
        game.scene.Click("btMusicOff");
        Assert.True(game["canvasUICode"].GetComponent<AudioSource>().isPlaying);
        // Clicking Off turns sound back on, and the save then holds isSoundOff false.
        game.scene.Click("btSoundOff");
        Assert.False(game.Saved().isSoundOff);
        game.scene.Click("btBackSetting");
        Assert.True(game.Shown("pnlMain"));
    }

    [Fact]
    public void DailyGift_After24HoursFadesInAndClaimGivesFiveCoins()
    {
        // A gift time 25 hours back is past the 24-hour wait, so the counter shows the tick
        // instead of a countdown.
        using var game = new Game(new GameData { coinCount = 1, dtGiftTime = DateTime.Now.AddHours(-25) });
        game.Menu();
        Assert.Equal("✔", game.Text("lblGiftTime"));
        game.scene.Click("btGift");
        Assert.True(game.Shown("pnlGift"));
        // The panel fades in: alpha is near 0 right after opening and 1 after 0.6 s.
        Assert.InRange(game["pnlGift"].GetComponent<CanvasGroup>().alpha, 0, 0.2f);
        game.scene.Wait(0.6);
        Assert.Equal(1, game["pnlGift"].GetComponent<CanvasGroup>().alpha);
        // A tap on the panel's own background closes it without claiming.
        game.scene.Tap("pnlGift");
        Assert.False(game.Shown("pnlGift"));

        game.scene.Click("btGift");
        // Claim adds five coins (1 to 6), restarts the count at 24:00 and saves isWinGift false;
        // while the countdown runs, btGift opens nothing.
        game.scene.Click("btClaim");
        Assert.False(game.Shown("pnlGift"));
        Assert.Equal("6", game.Text("lblCoinMain"));
        Assert.Equal("24:00", game.Text("lblGiftTime"));
        Assert.False(game.Saved().isWinGift);
        game.scene.Click("btGift");
        Assert.False(game.Shown("pnlGift"));
    }

    [Fact]
    public void Shop_UnpaidShowsTheFailure_PaidCreditsAndSaves()
    {
        using var game = new Game(new GameData { coinCount = 5 });
        game.Menu();
        game.scene.Click("btShop");
        Assert.True(game.Shown("pnlShop"));
        // The purchase is unpaid by default, so the stub's PaymentDeclined reaches lblError by
        // name and the five coins stay.
        game.scene.Click("btClueShop1");
        Assert.Equal("PaymentDeclined", game.Text("lblError"));
        Assert.Equal("5", game.Text("lblCoinShop"));

        // Once payment is accepted, each of the six coin packs is bought once, and the total goes
        // from 5 to 2100.
        UnityPurchasing.paymentAccepted = true;
        foreach (var button in new[] { "btClueShop1", "btClueShop2", "btClueShop3", "btClueShop4", "btClueShop5", "btClueShop6" })
        {
            game.scene.Click(button);
        }
        Assert.Equal("2100", game.Text("lblCoinShop"));
        // After these two purchases the save holds 100 lives and 100 clues and isRemoveAds set,
        // and the game prints that the banner is gone.
        game.scene.Click("btGiftSettingsShop");
        game.scene.Click("btRemoveAdsShop");
        var saved = game.Saved();
        Assert.Equal(new[] { 2100, 100, 100 }, new[] { saved.coinCount, saved.liveCount, saved.clueCount });
        Assert.True(saved.isRemoveAds);
        Assert.Contains("ad: banner gone", game.output.ToString());
    }

    [Fact]
    public void PowerUps_BuyLivesAndCluesWithCoins()
    {
        using var game = new Game(new GameData { coinCount = 330 });
        game.Menu();
        game.scene.Click("btPowerUp");
        Assert.True(game.Shown("pnlPowerUp"));
        // Three buys spend all 330 coins, leaving 105 lives and 105 clues.
        game.scene.Click("btGiftSettingsPowerUp");
        game.scene.Click("btLivePowerUp1");
        game.scene.Click("btCluePowerUp1");
        Assert.Equal(new[] { "0", "105", "105" }, new[] { game.Text("lblCoinMainPU"), game.Text("lblLiveMainPU"), game.Text("lblClueMainPU") });

        // A further buy with 0 coins changes nothing, so the save matches the labels.
        game.scene.Click("btLivePowerUp1");
        game.scene.Click("btGiftSettingsPowerUp");
        var saved = game.Saved();
        Assert.Equal(new[] { 0, 105, 105 }, new[] { saved.coinCount, saved.liveCount, saved.clueCount });

        // Clues bought with coins leave the paid remove-ads alone.
        Assert.False(saved.isRemoveAds);
        Assert.DoesNotContain("ad: banner gone", game.output.ToString());
    }

    [Fact]
    public void LevelsScreen_OpensAtTheTopPageAndPlaysAnOpenLevel()
    {
        // dictionary holds seconds per level at zero-based index, so [9] = 3 is level 10's time
        // and [0] = 75 is level 1's.
        using var game = new Game(new GameData { maxLevel = 10, dictionary = { [0] = 75, [9] = 3 } });
        game.Menu();
        game.scene.Click("btLevels");
        Assert.True(game.Shown("pnlLevelsScreen"));
        // The screen opens on the page holding the top level: levels 9 and 10 on its first two
        // buttons, the third blank, and level 10 showing 00:03.
        Assert.Contains("page: 2 of 7", game.scene.Show());
        Assert.Equal(new[] { "9", "10", "" }, Enumerable.Range(0, 3).Select(i => game.Text("listLevelsScreenButton[" + i + "]")));
        Assert.Equal("00:03", game.Text("listLevelsScreenText[1]"));

        // Back goes to the first page, where 75 seconds reads 01:15 and the back button is hidden.
        game.scene.Click("btBackScreenForLevels");
        Assert.Equal("01:15", game.Text("listLevelsScreenText[0]"));
        Assert.False(game.Shown("btBackScreenForLevels"));
        // Next and Back return to the first page; button 0, level 1, is open and starts the board.
        game.scene.Click("btNextScreenForLevels");
        game.scene.Click("btBackScreenForLevels");
        game.scene.Click("listLevelsScreenButton[0]");
        Assert.True(game.Shown("playCode"));
        Assert.False(game.Shown("pnlLevelsScreen"));
        Assert.Equal("1", game.Text("lblLevelCountDisplay"));
    }

    [Fact]
    public void RateUs_FadesInAndOpensTheStorePageOrCloses()
    {
        using var game = new Game();
        game.Menu();
        game.scene.Click("btRateUs");
        // The panel has faded in fully after 0.6 s; OK closes it and prints an open line for the
        // store page.
        game.scene.Wait(0.6);
        Assert.Equal(1, game["pnlRateUs"].GetComponent<CanvasGroup>().alpha);
        game.scene.Click("btRateUsOk");
        Assert.False(game.Shown("pnlRateUs"));
        Assert.Contains("open https://play.google.com/store/apps/details?id=com.example.puzzlegame", game.output.ToString());

        // Both Later and a tap on the panel's background close it without printing an open line.
        foreach (var close in new Action[] { () => game.scene.Click("btRateUsLater"), () => game.scene.Tap("pnlRateUs") })
        {
            game.scene.Click("btRateUs");
            close();
            Assert.False(game.Shown("pnlRateUs"));
        }
    }

    [Fact]
    public void Share_SharesTheStoreLink()
    {
        using var game = new Game();
        game.Menu();
        game.scene.Click("btShare");
        // Share prints the same store link that RateUs opens.
        Assert.Contains("share: https://play.google.com/store/apps/details?id=com.example.puzzlegame", game.output.ToString());
    }

    [Fact]
    public void BackKey_ClosesPopupsGoesHomeAndQuitsFromTheMenu()
    {
        using var game = new Game();
        game.Menu();
        game.scene.Click("btRateUs");
        // Escape closes an open popup; from the shop or the board it goes back to the main menu.
        game.scene.Key(KeyCode.Escape);
        Assert.False(game.Shown("pnlRateUs"));
        foreach (var button in new[] { "btShop", "btPlay" })
        {
            game.scene.Click(button);
            game.scene.Key(KeyCode.Escape);
            Assert.True(game.Shown("pnlMain"));
            Assert.False(game.Shown("pnlShop") || game.Shown("playCode"));
        }
        // Only an Escape on the main menu with nothing open sets hasQuit.
        Assert.False(game.scene.hasQuit);
        game.scene.Key(KeyCode.Escape);
        Assert.True(game.scene.hasQuit);
    }

    [Fact]
    public void Ads_BannerOnTheMenusHiddenInTheShopNoneAfterRemoveAds()
    {
        using var game = new Game();
        game.Menu();
        Assert.Contains("ad: banner shown", game.output.ToString());
        Assert.Contains("ad: interstitial YOUR_INTERSTITIAL_AD_UNIT_ID_START", game.output.ToString());
        // Clearing the buffer lets EndsWith check just the last line printed by each click.
        game.output.GetStringBuilder().Clear();
        game.scene.Click("btShop");
        Assert.EndsWith("ad: banner hidden" + Environment.NewLine, game.output.ToString());
        game.scene.Click("btBackShop");
        Assert.EndsWith("ad: banner shown" + Environment.NewLine, game.output.ToString());

        // Once remove-ads is bought, leaving the shop and opening levels print neither a banner
        // nor an interstitial.
        UnityPurchasing.paymentAccepted = true;
        game.scene.Click("btRemoveAdsShop");
        game.output.GetStringBuilder().Clear();
        game.scene.Click("btBackShop");
        game.scene.Click("btLevels");
        Assert.DoesNotContain("ad: banner shown", game.output.ToString());
        Assert.DoesNotContain("ad: interstitial", game.output.ToString());
    }

    [Fact]
    public void Progress_IsLoadedAtTheStartAndResumesAtTheTopLevel()
    {
        // activeLevel 2 and maxLevel 5 differ: the menu label and btPlay both use the top level 5.
        using var game = new Game(new GameData { activeLevel = 2, maxLevel = 5, coinCount = 9 });
        game.Menu();
        Assert.Equal("LEVEL 5", game.Text("lblLevelMain"));
        Assert.Equal("9", game.Text("lblCoinMain"));
        game.scene.Click("btPlay");
        Assert.Equal("5", game.Text("lblLevelCountDisplay"));
    }
}
