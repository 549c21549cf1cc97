/*
 * Checks the rules under the jobs: where shapes sit on each level's circle, how a shot picks its
 * spot, and which spots hints choose. It also covers what losing keeps, how the level screen marks
 * levels, the gift countdown, and how the store's start-up syncs remove-ads with receipts. Each
 * test builds a fresh Game, whose constructor clears the stub's receipts and sets it unpaid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void EveryLevel_ShowsItsShapesOnDistinctSpotsOfItsCircle()
    {
        // Each level from 1 to 62 is started without waiting past the splash, and Shapes is read
        // during the countdown. Every key must be a multiple of Step, which is 36, 45 or 60
        // depending on which ellipse is shown.
        for (int level = 1; level <= 62; level++)
        {
            using var game = new Game(new GameData { maxLevel = level });
            game.scene.Click("btPlay");
            var spots = game.Shapes();
            Assert.NotEmpty(spots);
            Assert.All(spots.Keys, spot => Assert.Equal(0, spot % game.Step));
        }
    }

    [Fact]
    public void Shots_CountAtTheNearestSpotOnlyWithTheSameKindOnAnEmptySpot()
    {
        using var game = new Game(new GameData { maxLevel = 30 });
        game.Menu();
        var spots = game.Play();
        // Eight shapes on a 45-degree circle fill every spot from 0 to 315, so any spot can be
        // looked up in spots.
        Assert.Equal(8, spots.Count);

        // Just below 360 the launcher aims at spot 0, not at the nearest spot the loop would see.
        game.scene.Tap(spots[0] + "Select");
        // The band 340 to 357 aims at 360 - z, from 3 to 20 degrees, whose nearest spot is 0
        // rather than 45.
        game.Aim(z => z > 100 && z < 200);
        game.Aim(z => z > 340 && z < 357);
        game.scene.Tap(0, 0);
        game.scene.Wait(0.3);
        Assert.Equal(spots[0], game.Shapes()[0]);

        // Off the spot by 16 degrees, nearer to 270 than to 315: the shot lands at 360 - 270 = 90.
        game.scene.Tap(spots[90] + "Select");
        // For z from 284 to 290, 270 is 14 to 20 away and 315 is 25 to 31 away; both hits match,
        // so all five hearts stay.
        game.Aim(z => z > 284 && z < 290);
        game.scene.Tap(0, 0);
        game.scene.Wait(0.3);
        Assert.Equal(spots[90], game.Shapes()[90]);
        Assert.Equal(5, game.Hearts);

        // The wrong kind at 180 costs a heart and leaves that spot empty.
        game.FireAt(spots.Values.First(kind => kind != spots[180]), 180);
        Assert.Equal(4, game.Hearts);
        Assert.DoesNotContain(180, game.Shapes().Keys);

        // Firing again at the matched spot 0 costs a heart even with the right kind, and only 0
        // and 90 stay filled.
        game.FireAt(spots[0], 0);
        Assert.Equal(3, game.Hearts);
        Assert.Equal(new[] { 0, 90 }, game.Shapes().Keys.OrderBy(k => k));
    }

    [Fact]
    public void Hint_SkipsMatchedAndHintedSpotsAndIsFreeWhenNoneIsLeft()
    {
        using var game = new Game(new GameData { clueCount = 5 });
        game.Menu();
        var spots = game.Play();
        var matched = spots.First();
        game.FireAt(matched.Value, matched.Key);
        // With the first spot matched, two hint clicks leave one faded shape at the last spot and
        // spend one clue (5 to 4). So the second click found nothing left to hint and was free.
        game.scene.Click("btClueGame");
        game.scene.Click("btClueGame");
        var hint = Assert.Single(game.Shapes(0.7f));
        Assert.Equal(spots.Last().Key, hint.Key);
        Assert.Equal(4, game.Saved().clueCount);
    }

    [Theory]
    [InlineData(5, 5)]
    [InlineData(8, 7)]
    public void Losing_KeepsTheLevelsBelowTheTopLevelOrUpToLevelFive(int maxLevel, int level)
    {
        using var game = new Game(new GameData { maxLevel = maxLevel });
        game.Menu();
        game.scene.Click("btLevels");
        // The level's button is (level - 1) % 8 on the opening page; clicking it starts that
        // level, and Play in Lose then replays it after going home.
        game.scene.Click("listLevelsScreenButton[" + ((level - 1) % 8) + "]");
        game.scene.Click("btBurgerHome");
        game.Lose();
        // Both cases keep the level played and the top level: maxLevel 5 at level 5, and maxLevel
        // 8 at level 7.
        Assert.Equal(maxLevel, game.Saved().maxLevel);
        Assert.Equal(level, game.Saved().activeLevel);
    }

    [Fact]
    public void LevelsScreen_ShowsLocksPastTheTopLevelAndComingSoonPastTheLast()
    {
        using var game = new Game(new GameData { maxLevel = 57 });
        game.Menu();
        game.scene.Click("btLevels");
        var screen = game.scene.Show();
        // With maxLevel 57 the opening page starts at 57, so button 5 is level 62, locked above
        // the top level. Button 6 would be 63, past the 62 levels that EveryLevel starts, and
        // shows coming soon.
        Assert.Contains("listLevelsScreenButton[0]: spriteNonLevelsScreen 57 -:--", screen);
        Assert.Contains("listLevelsScreenButton[5]: spriteLockLevelsScreen  -:--", screen);
        Assert.Contains("listLevelsScreenButton[6]: spriteCommingSoonLevelsScreen  -:--", screen);
        game.scene.Click("btBackScreenForLevels");
        Assert.Contains("listLevelsScreenButton[7]: spriteNonLevelsScreen 56 -:--", game.scene.Show());
    }

    [Fact]
    public void DailyGift_CountsDownUntil24HoursHavePassed()
    {
        // 23.5 hours back leaves 30 minutes, shown as 00:30; before 24 hours btGift opens nothing
        // and isWinGift stays false.
        using var game = new Game(new GameData { dtGiftTime = DateTime.Now.AddHours(-23.5) });
        game.Menu();
        Assert.Equal("00:30", game.Text("lblGiftTime"));
        game.scene.Click("btGift");
        Assert.False(game.Shown("pnlGift"));
        Assert.False(game.Saved().isWinGift);
    }

    [Fact]
    public void StoreStart_SyncsRemoveAdsWithReceipts_AndAFailedStartShowsItsReason()
    {
        // isRemoveAds is saved true but the stub holds no receipt, so the store start resets it to
        // false before the test runs, and the banner shows.
        using var game = new Game(new GameData { isRemoveAds = true });
        Assert.False(game.Saved().isRemoveAds);
        Assert.Contains("ad: banner shown", game.output.ToString());

        // The paid purchase adds a receipt without setting isRemoveAds yet. The receipt outlives
        // Start because only the Game constructor clears it, so the next store start syncs
        // isRemoveAds to true.
        UnityPurchasing.paymentAccepted = true;
        game.scene.Click("btGiftSettingsShop");
        Assert.False(game.Saved().isRemoveAds);
        game.Start();
        Assert.True(game.Saved().isRemoveAds);

        // An empty product list makes the stub call OnInitializeFailed with NoProductsAvailable,
        // and its name shows in lblError.
        game.scene.canvasUICode.iapManager.FireInitializePurchasing(new List<ProductInfo>());
        Assert.Equal("NoProductsAvailable", game.Text("lblError"));
    }
}
