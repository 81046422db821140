using BrataRen.MenuSystem;
using Xunit;

public class StartTests
{
    [Fact]
    public void SplashHandsOverToTheMainMenuWithScoresAndLevelProgress()
    {
        using (var game = new Game(false))
        {
            game.host.Wait(0.1f);
            Assert.IsType<SplashScreen>(game.main.menuManager.GetPresentingMenu());
            game.host.Wait(3f);
            string screen = game.Show();
            Assert.StartsWith("menu MainMenu", screen);
            Assert.Contains("lastLevelId \"0/99\"", screen);
            Assert.Contains("highscore \"0\"", screen);
            Assert.Contains("removeAds", screen);
            // no promo video is downloaded yet: the pick is the one app with a bundled image
            Assert.Equal("com.example.colorjump", GameServices.CrossPromoManager.GetCurrentCrossPromoData().appID);
        }
    }
}
