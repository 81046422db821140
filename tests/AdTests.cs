/*
 * Checks the ad manager from GameServices, one fresh Game per test, moving simulated time on with
 * game.host.Wait. Banner state is read back from the ad service, and rewarded videos report
 * through their two callbacks. Interstitials are gated by time and by the restart count, and
 * remove-ads blocks them.
 */
using BrataRen.PaintTower;
using Xunit;

public class AdTests
{
    [Fact]
    public void BannerShowsAndHidesAndARewardedVideoRewardsWithoutReportingAFailure()
    {
        using (var game = new Game())
        {
            AdManager ads = GameServices.AdManager;
            ads.ShowBanner();
            Assert.True(GameServices.AdService.IsBannerShown());
            ads.HideBanner();
            Assert.False(GameServices.AdService.IsBannerShown());
            int rewards = 0, failures = 0;
            ads.ShowRewardedVideo(() => rewards++, () => failures++);
            // Half a second of simulated time lets the video complete; exactly one reward and no
            // failure are required, so a callback fired twice also fails.
            game.host.Wait(0.5f);
            Assert.Equal(1, rewards);
            Assert.Equal(0, failures);
        }
    }

    [Fact]
    public void InterstitialWaitsTwentySecondsOrThreeRestarts()
    {
        using (var game = new Game())
        {
            AdManager ads = GameServices.AdManager;
            Assert.DoesNotContain("Ad: interstitial", Game.Log(ads.ShowInterstitial));
            game.host.Wait(0.1f);
            Assert.Contains("Ad: interstitial", Game.Log(ads.ShowInterstitial));
            game.host.Wait(0.1f);
            // After one interstitial has been shown, two restarts are not enough and the third
            // lets the next one through, with only 0.1 s passed since.
            ads.IncreaseRestartGameCount();
            ads.IncreaseRestartGameCount();
            Assert.DoesNotContain("Ad: interstitial", Game.Log(ads.ShowInterstitial));
            ads.IncreaseRestartGameCount();
            Assert.Contains("Ad: interstitial", Game.Log(ads.ShowInterstitial));
        }
    }

    [Fact]
    public void RemoveAdsBlocksInterstitialsAndBannersButNotRewardedVideos()
    {
        using (var game = new Game())
        {
            AdManager ads = GameServices.AdManager;
            ads.PrepareInterstitial();
            game.host.Wait(0.1f);
            ads.SetRemoveAds(true);
            Assert.DoesNotContain("Ad: interstitial", Game.Log(ads.ShowInterstitial));
            // The interstitial is still loaded, so remove-ads skips the show rather than using the
            // ad up.
            Assert.True(GameServices.AdService.IsInterstitialLoaded("INTERSTITIAL"));
            ads.ShowBanner();
            Assert.False(GameServices.AdService.IsBannerShown());
            Assert.True(ads.CanShowRewardedVideo());
        }
    }
}
