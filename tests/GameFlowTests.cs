/*
 * Checks the end-of-game flow driven through Main.Instance. It covers the reward popup offering a
 * second chance, ending by quit or by loss, and restarting in both modes. It also checks the
 * analytics, ad and notification lines these steps log; popups and deferred work are awaited with
 * simulated time.
 */
using BrataRen.MenuSystem;
using BrataRen.PaintTower;
using Entitas;
using UnityEngine;
using Xunit;

public class GameFlowTests
{
    [Fact]
    public void UiAndOfferActionsAreWrittenToTheAnalyticsLog()
    {
        using (var game = new Game())
        {
            Assert.Contains("[Analytics] main_menu play", Game.Log(game.PlayPastTutorial));
            game.Back();
            // Once a game has been played, the relaunch offers the starter pack and logs it as
            // visible.
            Assert.Contains("[Analytics] starterpack visible ", Game.Log(game.Relaunch));
        }
    }

    [Fact]
    public void SecondChanceRollsTheTowerBackOncePerGame()
    {
        using (var game = new Game())
        {
            game.PlayPastTutorial();
            Game.GrowTowerToTheLine();
            Main.Instance.RewardBeforeEndGame(false);
            game.host.Wait(0.5f);
            Assert.IsType<RewardPopup>(game.Top());
            // Continuing plays a rewarded video and returns to the game with the tower rolled back
            // one piece, from 2 to 1.
            Assert.Contains("Ad: rewarded video", Game.Log(() => game.Tap("continueGame")));
            Assert.IsType<InGameMenu>(game.Top());
            Assert.Equal(1, GameServices.TowerDataManager.GetLastPieceId());
            // A second end in the same game gets no second chance and goes straight to the main
            // menu.
            Main.Instance.RewardBeforeEndGame(false);
            game.host.Wait(0.5f);
            Assert.IsType<MainMenu>(game.Top());
        }
    }

    [Fact]
    public void SecondChanceNeedsARewardTowerAndAVideoAndBackDeclinesIt()
    {
        using (var game = new Game())
        {
            GameServices.DB.SetInt("rewardedVideoShowedInLevelGameIndex", 99);
            game.PlayPastTutorial();
            // No line has been reached, so there is no reward tower and the end goes straight to
            // the main menu.
            Main.Instance.RewardBeforeEndGame(true);
            Assert.IsType<MainMenu>(game.Top());
            game.Tap("play");
            Game.GrowTowerToTheLine();
            // Right after a rewarded video has been shown, the end skips the popup again, even
            // with a reward tower.
            GameServices.AdManager.ShowRewardedVideo();
            Main.Instance.RewardBeforeEndGame(true);
            Assert.IsType<MainMenu>(game.Top());
            game.Tap("play");
            Main.Instance.RewardBeforeEndGame(false);
            game.host.Wait(0.5f);
            Assert.IsType<RewardPopup>(game.Top());
            // Back on the popup declines the offer: the main menu is shown and the game is stored
            // as ended.
            game.Back();
            Assert.IsType<MainMenu>(game.Top());
            Assert.True(GameServices.DB.GetBool("gameended", false));
        }
    }

    [Fact]
    public void SingleGameEndSavesOnQuitResetsOnLossAndShowsInterstitialsFromTheSecondGame()
    {
        using (var game = new Game())
        {
            game.PlayPastTutorial();
            GameServices.TowerDataManager.SetNextPieceId();
            GameServices.TowerDataManager.SetNextPieceId();
            GameServices.ScoreManager.AddScoreToDB(4);
            // Quitting the first game shows no interstitial, schedules a notification, and keeps
            // the game unended with its board saved at piece 1.
            string log = Game.Log(() => { Main.Instance.EndGame(true); game.host.Wait(1f); });
            Assert.DoesNotContain("Ad: interstitial", log);
            Assert.Contains("Notification scheduled", log);
            Assert.False(GameServices.DB.GetBool("gameended", true));
            Assert.Contains("\"pieceId\":1", GameServices.DB.GetString("board"));
            game.Tap("play");
            Main.Instance.EndGame(false);
            Assert.Equal(4, GameServices.DB.GetInt("score"));
            // The loss resets state only a frame later: after that step the score is 0, the tower
            // is back at -1 and the game is stored as ended.
            game.host.Wait(Engine.FrameStep);
            Assert.Equal(0, GameServices.DB.GetInt("score"));
            Assert.Equal(-1, GameServices.TowerDataManager.GetLastPieceId());
            Assert.True(GameServices.DB.GetBool("gameended", false));
            game.Tap("play");
            GameServices.AdManager.PrepareInterstitial();
            // The second game's end shows the interstitial prepared for it.
            log = Game.Log(() => { Main.Instance.EndGame(false); game.host.Wait(1f); });
            Assert.Contains("Ad: interstitial", log);
        }
    }

    [Fact]
    public void RestartStartsAgainInLevelAndSingleMode()
    {
        using (var game = new Game())
        {
            game.PlayLevel("1");
            Game.ReachLine();
            Main.Instance.Restart();
            game.host.Wait(0.5f);
            Assert.IsType<LevelInGameMenu>(game.Top());
            // Restarting a level keeps level 1 but drops the star earned by reaching the line.
            Assert.Equal(1, Pools.sharedInstance.game.level.levelId);
            Assert.Equal(0, Pools.sharedInstance.game.level.starCount);
            Main.Instance.EndGame(true);
            game.host.Wait(0.5f);
            game.Tap("close");
            game.Tap("play");
            GameServices.ScoreManager.AddScoreToDB(5);
            int gameIndex = GameServices.AnalyticsReceiverProvider.GetGameIndex();
            Main.Instance.Restart();
            game.host.Wait(0.5f);
            Assert.IsType<InGameMenu>(game.Top());
            Assert.Equal(0, GameServices.DB.GetInt("score"));
            // Restarting a single game clears the score and counts a new game in the game index.
            Assert.Equal(gameIndex + 1, GameServices.AnalyticsReceiverProvider.GetGameIndex());
        }
    }
}
