/*
 * Checks which cross-promo list and videos the game ends up with: the bundled list, the one stored
 * in the DB under "crosspromodata", or the one fetched from the CDN. WithCdn gives each test a
 * temporary folder laid out like the host and path of Cdn, so the crossPromo.json and videos
 * written there are what the game's downloads get. Leaving crossPromo.json out makes the fetch log
 * an error.
 */
using System;
using System.IO;
using System.Linq;
using BrataRen.CrossPromo;
using BrataRen.MenuSystem;
using Xunit;

public class CrossPromoTests
{
    private const string Cdn = "https://cdn.example/cross-promo/pt/prod/android/";

    // runs the test with WWW_ROOT naming a fresh folder that stands in for the CDN
    private static void WithCdn(Action<string> test)
    {
        // The GUID in "N" format is 32 hex digits without dashes, so every run gets its own
        // folder.
        string root = Path.Combine(Path.GetTempPath(), "tower-cdn-" + Guid.NewGuid().ToString("N"));
        // Creating the videos folder also creates every parent, so tests can write both the list
        // and the videos straight away.
        Directory.CreateDirectory(Path.Combine(root, "cdn.example/cross-promo/pt/prod/android/videos"));
        Environment.SetEnvironmentVariable("WWW_ROOT", root);
        try
        {
            test(Path.Combine(root, "cdn.example/cross-promo/pt/prod/android"));
        }
        finally
        {
            // Runs even when the test throws, clearing WWW_ROOT and deleting the whole tree so no
            // later test sees these files.
            Environment.SetEnvironmentVariable("WWW_ROOT", null);
            Directory.Delete(root, true);
        }
    }

    /// <summary>
    /// The appID goes in unescaped, so it must hold no quote or backslash;
    /// Entry("com.example.newgame") points videoUrl at Cdn + "videos/com.example.newgame.mp4", the
    /// file the tests write under videos.
    /// </summary>
    private static string Entry(string appID)
    {
        return "{\"appID\":\"" + appID + "\",\"videoUrl\":\"" + Cdn + "videos/" + appID + ".mp4\"}";
    }

    [Fact]
    public void CdnListReplacesTheBundledOneItsVideosAreFetchedAndDroppedOnesDeleted()
    {
        WithCdn(cdn =>
        {
            File.WriteAllText(Path.Combine(cdn, "crossPromo.json"), "[" + Entry("com.example.colorjump") + "," + Entry("com.example.newgame") + "]");
            File.WriteAllText(Path.Combine(cdn, "videos/com.example.colorjump.mp4"), "video");
            File.WriteAllText(Path.Combine(cdn, "videos/com.example.newgame.mp4"), "video");
            using (var game = new Game(false))
            {
                Directory.CreateDirectory(game.save);
                // A video for an app the downloaded list doesn't name is planted here; it must be
                // gone once the new videos have arrived.
                File.WriteAllText(CrossPromoUtils.GetVideoPath("com.example.stackblocks"), "old video");
                game.WaitUntil(() => CrossPromoUtils.IsVideoExist("com.example.colorjump") && CrossPromoUtils.IsVideoExist("com.example.newgame"));
                Assert.False(CrossPromoUtils.IsVideoExist("com.example.stackblocks"));
                // The list in use follows the downloaded JSON's order, and it is also written back
                // to the DB.
                Assert.Equal(new[] { "com.example.colorjump", "com.example.newgame" }, GameServices.CrossPromoManager.GetCrossPromoDatas().Select(d => d.appID));
                Assert.Contains("com.example.newgame", GameServices.DB.GetString("crosspromodata"));
            }
        });
    }

    [Fact]
    public void StoredListWinsOverTheBundledOneAndADownloadErrorKeepsIt()
    {
        WithCdn(cdn =>
        {
            using (var game = new Game())
            {
                string stored = "[" + Entry("com.example.stored") + "]";
                GameServices.DB.SetString("crosspromodata", stored);
                File.WriteAllText(CrossPromoUtils.GetVideoPath("com.example.stored"), "video");
                var log = new StringWriter();
                Game.Capture(log, () =>
                {
                    game.Relaunch();
                    // No crossPromo.json was written, so the fetch fails; waiting for its logged
                    // error makes the checks below run after the failure was handled.
                    game.WaitUntil(() => log.ToString().Contains("CrossPromo: WWW error"));
                });
                Assert.Equal(new[] { "com.example.stored" }, GameServices.CrossPromoManager.GetCrossPromoDatas().Select(d => d.appID));
                Assert.Equal(stored, GameServices.DB.GetString("crosspromodata"));
                Assert.True(CrossPromoUtils.IsVideoExist("com.example.stored"));
            }
        });
    }

    [Fact]
    public void PromoShowsTheBundledImageThenTheDownloadedVideoOnceALaunch()
    {
        WithCdn(cdn =>
        {
            File.WriteAllText(Path.Combine(cdn, "crossPromo.json"), "[" + Entry("com.example.newgame") + "]");
            File.WriteAllText(Path.Combine(cdn, "videos/com.example.newgame.mp4"), "video");
            using (var game = new Game(false))
            {
                game.host.Wait(3f);
                CrossPromoPopup promo = Assert.IsType<CrossPromoPopup>(game.Top());
                // The first promo shows the bundled image with its video player off, even though
                // the CDN list and video were already served.
                Assert.Equal("com.example.colorjump", promo.image.sprite.name);
                Assert.False(promo.videoPlayer.gameObject.activeSelf);
                game.Tap("close");
                game.PlayPastTutorial();
                game.Back();
                Assert.IsType<MainMenu>(game.Top());
                // After a relaunch the promo plays the downloaded video from its local path
                // instead.
                Assert.Contains("Video: " + CrossPromoUtils.GetVideoPath("com.example.newgame"), Game.Log(game.Relaunch));
            }
        });
    }
}
