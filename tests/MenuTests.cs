/*
 * Checks menu navigation and HUD state through the Game helper's taps, back presses, and reads of
 * the front menu and button labels. It covers the first-game tutorial, back handling on menus,
 * popups and in game, and menus without transitions. It also covers the theme and sound toggles,
 * the level picker, and the level HUD's piece count and star bar.
 */
using BrataRen.MenuSystem;
using BrataRen.PaintTower;
using BrataRen.PaintTower.Bus;
using Entitas;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void FirstGameShowsTheTutorialAndThenTheLevelButton()
    {
        using (var game = new Game())
        {
            Assert.DoesNotContain("level", game.Buttons());
            game.Tap("play");
            // The in-game menu is presented while the tutorial popup sits in front of it.
            Assert.IsType<InGameMenu>(game.main.menuManager.GetPresentingMenu());
            Assert.IsType<TutorialPopup>(game.Top());
            game.Tap("ok");
            Assert.IsType<InGameMenu>(game.Top());
            Assert.Equal(1, GameServices.AnalyticsReceiverProvider.GetGameIndex());
            game.Back();
            // The level button appears only after a first game has been played.
            Assert.Contains("level", game.Buttons());
        }
    }

    [Fact]
    public void BackFromAMenuGoesToTheMainMenuAndOnTheMainMenuQuits()
    {
        using (var game = new Game())
        {
            game.Tap("settings");
            Assert.IsType<SettingsMenu>(game.Top());
            game.Back();
            Assert.IsType<MainMenu>(game.Top());
            Assert.False(Engine.hasQuit);
            game.Back();
            Assert.True(Engine.hasQuit);
        }
    }

    [Fact]
    public void BackClosesAPopupQuitsOnTheTutorialAndEndsAGameOnlyWhenNoAnimationRuns()
    {
        using (var game = new Game())
        {
            game.Tap("removeAds");
            game.Back();
            Assert.IsType<MainMenu>(game.Top());
            Assert.False(Engine.hasQuit);
            game.Tap("play");
            // Back on the tutorial popup quits, unlike back on the store popup, which only closes
            // it.
            game.Back();
            Assert.True(Engine.hasQuit);
            game.Relaunch();
            game.PlayPastTutorial();
            GameServices.AnimationManager.SetAnimationRunningState(true);
            // While an animation runs, back is ignored; once it stops, back ends the game to the
            // main menu and stores it as not ended.
            game.Back();
            Assert.IsType<InGameMenu>(game.Top());
            GameServices.AnimationManager.SetAnimationRunningState(false);
            game.Back();
            Assert.IsType<MainMenu>(game.Top());
            Assert.False(GameServices.DB.GetBool("gameended", true));
        }
    }

    [Fact]
    public void MenusWithoutTransitionsAppearAndDisappearAtOnce()
    {
        using (var game = new Game())
        {
            foreach (Menu menu in game.main.menuManager.GetAll())
            {
                // Every menu loses its TransitionController, so both showing and hiding must work
                // without one.
                Object.Destroy(menu.GetComponent<TransitionController>());
            }
            // Unity's Object.Destroy takes effect only after the current frame, so one frame step
            // is needed before the menus re-initialize without the component.
            game.host.Wait(Engine.FrameStep);
            foreach (Menu menu in game.main.menuManager.GetAll())
            {
                menu.Initialize(game.main.menuManager);
            }
            game.Tap("removeAds");
            game.Back();
            // Without transitions the popup is inactive right after back, and the main menu right
            // after play, with no waiting.
            Assert.False(game.Menu<StorePopup>().gameObject.activeSelf);
            game.Tap("play");
            Assert.False(game.Menu<MainMenu>().gameObject.activeSelf);
            Assert.IsType<TutorialPopup>(game.Top());
        }
    }

    [Fact]
    public void ThemeToggleIsKeptAcrossRuns()
    {
        using (var game = new Game())
        {
            Assert.Contains("theme [on]", game.Buttons());
            game.Tap("theme");
            Assert.Contains("theme [off]", game.Buttons());
            Assert.Equal(1f, ThemeUtil.GetLoadedThemeData().overlay.r);
            // The off state survives a relaunch, so the toggle is stored.
            game.Relaunch();
            Assert.Contains("theme [off]", game.Buttons());
        }
    }

    [Fact]
    public void SoundToggleInSettingsSilencesTheEffects()
    {
        using (var game = new Game())
        {
            game.Tap("settings");
            // Turning sound off silences the very tap that does it, while turning it on lets that
            // tap sound, so the setting changes before the tap effect plays.
            Assert.DoesNotContain("Sound: uitap", Game.Log(() => game.Tap("sound")));
            Assert.Contains("sound [off]", game.Buttons());
            Assert.Contains("Sound: uitap", Game.Log(() => game.Tap("sound")));
            Assert.Contains("sound [on]", game.Buttons());
        }
    }

    [Fact]
    public void LevelPickerPlaysALevelAndItsEndReturnsToThePickerWithProgressSaved()
    {
        using (var game = new Game())
        {
            game.PlayPastTutorial();
            game.Back();
            game.Tap("level");
            string[] buttons = game.Buttons();
            // The picker has 100 buttons, and at first only level 1 is open, with an empty star
            // bar.
            Assert.Equal(100, buttons.Length);
            Assert.Contains("1 starFillImage=0", buttons);
            Assert.Contains("2 (locked)", buttons);
            game.Tap("1");
            Assert.IsType<LevelInGameMenu>(game.Top());
            Assert.Equal("1", game.Menu<LevelInGameMenu>().level.text);
            game.Tap("pause");
            Assert.IsType<PausePopup>(game.Top());
            // Back on the pause popup only closes it, and the level goes on.
            game.Back();
            Assert.IsType<LevelInGameMenu>(game.Top());
            Game.ReachLine();
            GameServices.LevelDataManager.PopulateLevelData();
            Main.Instance.EndGame(false);
            game.host.Wait(0.5f);
            Assert.IsType<LevelsMenu>(game.Top());
            // One star of three shows as a fill of 0.33; finishing level 1 opened level 2, and
            // this is saved in the DB.
            Assert.Contains("1 starFillImage=0.33", game.Buttons());
            Assert.Contains("2 starFillImage=0", game.Buttons());
            Assert.Contains("\"2\":{\"levelId\":2,\"isUnlocked\":true", GameServices.DB.GetString("levels"));
        }
    }

    [Fact]
    public void LevelHudShowsPiecesMissingMatchedOrTooMany()
    {
        using (var game = new Game())
        {
            game.PlayLevel("1");
            LevelInGameMenu hud = game.Menu<LevelInGameMenu>();
            GameServices.ScoreManager.SetPieceCountToDB(7);
            GameServices.ScoreManager.SetPieceCountAction();
            // Publishes a piece count and returns the HUD's visible parts: the count text, "ok" or
            // "too many".
            string Enter(int count)
            {
                SimpleBus.PublishGameEvent(GameEvent.PIECE_COUNT, new Dictionary<string, object> { { "count", count } });
                return (hud.pieceCount.gameObject.activeSelf ? hud.pieceCount.text : "")
                    + (hud.pieceCountOkImage.gameObject.activeSelf ? "ok" : "")
                    + (hud.pieceCountTooMuchImage.gameObject.activeSelf ? "too many" : "");
            }
            // The target is 7 pieces: entering 3 shows 4 still missing, 7 shows ok with the
            // success sound, 9 shows too many, and 0 shows the full 7.
            Assert.Equal("4", Enter(3));
            Assert.Contains("Sound: inputsuccess", Game.Log(() => Assert.Equal("ok", Enter(7))));
            Assert.Equal("too many", Enter(9));
            Assert.Equal("7", Enter(0));
        }
    }

    [Fact]
    public void ReachedLineEarnsAStarThatFillsTheBarWhenItLands()
    {
        using (var game = new Game())
        {
            game.PlayLevel("1");
            Image bar = game.Menu<LevelInGameMenu>().starProgress;
            Game.ReachLine();
            Assert.Equal(1, Pools.sharedInstance.game.level.starCount);
            // The star counts at once, but the bar fills only after the star lands: 0 at first,
            // one third after 1.5 s, compared to 3 decimal places.
            Assert.Equal(0f, bar.fillAmount);
            game.host.Wait(1.5f);
            Assert.Equal(1f / 3f, bar.fillAmount, 3);
            Object.Destroy(game.Menu<LevelInGameMenu>().gameObject);
            game.host.Wait(Engine.FrameStep);
            // With the HUD destroyed, reaching the line again must not throw and must not add a
            // second star.
            Game.ReachLine();
            Assert.Equal(1, Pools.sharedInstance.game.level.starCount);
        }
    }
}
