/*
 * Checks the store popups, the starter pack offer and its countdown, and how purchases are
 * granted, verified and restored. Without Prime31.GoogleIAB.AcceptPaymentInTest(true) a purchase
 * ends as cancelled, and the Verifier refuses every receipt a frame later. The countdown is set by
 * moving "starterpacktimestamp" relative to Util.GetTime().
 */
using BrataRen.MenuSystem;
using BrataRen.PaintTower.Bus;
using BrataRen.PaintTower.Entitas;
using Xunit;

public class StoreTests
{
    /// <summary>
    /// 172800 seconds, the offer's length counted from the stored starter pack timestamp.
    /// </summary>
    private const long TwoDays = 2 * 24 * 3600;

    // the starter pack is offered at a start once a game has been counted
    private static void OfferStarterPack(Game game)
    {
        GameServices.DB.SetInt("gameindex", 1);
        game.Relaunch();
    }

    // the main menu's starter pack button, which shows the countdown as its label
    private static bool StarterPackShown(Game game)
    {
        // activeInHierarchy is true only when the button and all its parents are active, so a
        // hidden main menu also counts as not shown.
        return game.Menu<MainMenu>().starterPack.gameObject.activeInHierarchy;
    }

    [Fact]
    public void UnpaidPurchaseShowsCancelledAndGrantsNothing()
    {
        using (var game = new Game())
        {
            game.Tap("removeAds");
            Assert.IsType<StorePopup>(game.Top());
            // The trailing newline ends the list at buyRemoveAds, so the popup must offer exactly
            // these two buttons.
            Assert.Contains("buttons: close, buyRemoveAds\n", game.Show());
            game.Tap("buyRemoveAds");
            Assert.IsType<TransactionPopup>(game.Top());
            Assert.Equal("Cancelled", game.Menu<TransactionPopup>().infoText.text);
            Assert.False(GameServices.AdManager.IsRemoveAds());
            Assert.Contains("removeAds", game.Show());
        }
    }

    [Fact]
    public void PaidPurchasesGrantThenFailVerificationAndAreRestoredOnFetch()
    {
        using (var game = new Game())
        {
            OfferStarterPack(game);
            Prime31.GoogleIAB.AcceptPaymentInTest(true);
            game.Tap("removeAds");
            game.Menu<StorePopup>().buyRemoveAds.onClick.Invoke();
            game.WaitUntil(GameServices.AdManager.IsRemoveAds);
            Assert.False(GameServices.StoreManager.IsRevenueCheater());
            game.host.Wait(0.5f);
            // Remove ads is granted at once; the refused verification arrives a frame later and
            // only then marks the buyer as a revenue cheater.
            Assert.True(GameServices.StoreManager.IsRevenueCheater());
            Assert.DoesNotContain("removeAds", game.Buttons());
            game.Tap("starterPack");
            game.Tap("buyStarterPack");
            Assert.Equal(11, GameServices.PowerupManager.GetPowerupCount(PowerupType.HAMMER));
            Assert.Equal(11, GameServices.PowerupManager.GetPowerupCount(PowerupType.FREEZE));
            Assert.Equal(2, GameServices.ScoreManager.ScoreMultiplier);
            Assert.False(StarterPackShown(game));
            GameServices.AdManager.SetRemoveAds(false);
            // Fetching products grants remove ads again from the purchase already made, although
            // its verification failed.
            SimpleBus.PublishGameEvent(GameEvent.FETCH_PRODUCTS);
            game.host.Wait(0.5f);
            Assert.True(GameServices.AdManager.IsRemoveAds());
        }
    }

    [Fact]
    public void StarterPackIsOfferedAfterAGameAndExpiresAfterTwoDays()
    {
        using (var game = new Game())
        {
            Assert.False(StarterPackShown(game));
            game.Tap("play");
            game.Back();
            game.Relaunch();
            Assert.True(StarterPackShown(game));
            // A fresh offer shows about two days; both labels are accepted in case a second passes
            // between setting and reading it.
            Assert.Contains(game.Menu<MainMenu>().timeRemaining.text, new[] { "2d 0h", "1d 23h" });
            GameServices.DB.SetLong("starterpacktimestamp", Util.GetTime() - TwoDays);
            // With the timestamp two days old the offer has expired, and within 31 s the main menu
            // hides it without a relaunch.
            game.host.Wait(31f);
            Assert.False(StarterPackShown(game));
            game.Relaunch();
            Assert.False(StarterPackShown(game));
        }
    }

    [Fact]
    public void StarterPackCountdownShowsDaysHoursOrMinutesInMenuAndStore()
    {
        using (var game = new Game())
        {
            OfferStarterPack(game);
            string Countdown(long secondsLeft)
            {
                // Moves the timestamp so that secondsLeft remain, then relaunches and opens the
                // store to read both labels.
                GameServices.DB.SetLong("starterpacktimestamp", Util.GetTime() - TwoDays + secondsLeft);
                game.Relaunch();
                game.Tap("starterPack");
                return game.Menu<MainMenu>().timeRemaining.text + " / " + game.Menu<StorePopup>().timeRemaining.text;
            }
            // 90100 s is 1 d 1 h 1 m 40 s and shows days and hours; 19830 s is 5 h 30 m 30 s and
            // shows hours and minutes; 630 s shows minutes and seconds, with the seconds matched
            // loosely as the clock moves on.
            Assert.Equal("1d 1h / 1d 1h", Countdown(TwoDays / 2 + 3700));
            Assert.Equal("5h 30m / 5h 30m", Countdown(5 * 3600 + 1830));
            Assert.Matches(@"^10m \d+s / 10m \d+s$", Countdown(630));
        }
    }
}
