// Runs the game as the host does: the scene, frames, taps and the back key, with saved data in a
// folder of its own. The engine's scene is static, so the tests run one at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BrataRen.MenuSystem;
using BrataRen.PaintTower;
using BrataRen.PaintTower.Bus;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game : IDisposable
{
    public readonly string save = Path.Combine(Path.GetTempPath(), "tower-tests-" + Guid.NewGuid().ToString("N"));
    public Main main;
    public Host host;

    public Game(bool toMainMenu = true)
    {
        Launch();
        if (toMainMenu)
        {
            ToMainMenu();
        }
    }

    /// <summary>Starts the program again on the same saved data.</summary>
    public void Launch()
    {
        ((IDictionary)typeof(SimpleBus).GetField("subscribers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        Prime31.GoogleIAB.AcceptPaymentInTest(false);
        main = Scene.Build(save);
        host = new Host(main);
    }

    public void Relaunch()
    {
        Engine.Quit();
        Launch();
        ToMainMenu();
    }

    // the splash hands over to the main menu; back closes the cross-promotion over it
    private void ToMainMenu()
    {
        host.Wait(3f);
        if (Top() is CrossPromoPopup)
        {
            Back();
        }
    }

    public string Show()
    {
        return host.Show();
    }

    public void Tap(string name)
    {
        Assert.True(host.Tap(name), "no button " + name + " on the screen:\n" + host.Show());
    }

    public void Back()
    {
        host.Run("back");
    }

    /// <summary>The popup on top, else the menu shown.</summary>
    public Menu Top()
    {
        return main.menuManager.GetPresentingPopup() ?? main.menuManager.GetPresentingMenu();
    }

    /// <summary>The scene's menu of type T, shown or not.</summary>
    public T Menu<T>() where T : Menu
    {
        return main.menuManager.GetComponentsInChildren<T>(true)[0];
    }

    /// <summary>The buttons of the screen on top, as the host shows them.</summary>
    public string[] Buttons()
    {
        string line = Show().Split('\n').Last(l => l.StartsWith("  buttons: "));
        return line.Substring("  buttons: ".Length).Split(", ");
    }

    /// <summary>A new single game with the tutorial done, as a player's first game ends it.</summary>
    public void PlayPastTutorial()
    {
        Tap("play");
        if (Top() is TutorialPopup)
        {
            Tap("ok");
        }
    }

    /// <summary>A level game from the picker, with the tutorial done first as the level button needs.</summary>
    public void PlayLevel(string level)
    {
        PlayPastTutorial();
        Back();
        Tap("level");
        Tap(level);
    }

    /// <summary>Runs frames until the condition holds; downloads run in the background, so the bound is real time.</summary>
    public void WaitUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 20, "condition not met in time");
            host.Wait(Engine.FrameStep);
            Thread.Sleep(1);
        }
    }

    /// <summary>What the game writes to the log (standard output and error) while the action runs.</summary>
    public static string Log(Action action)
    {
        var log = new StringWriter();
        Capture(log, action);
        return log.ToString();
    }

    public static void Capture(TextWriter log, Action action)
    {
        TextWriter output = Console.Out, error = Console.Error;
        Console.SetOut(log);
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }
    }

    /// <summary>The gameplay's news that the tower reached the line.</summary>
    public static void ReachLine()
    {
        SimpleBus.PublishGameEvent(GameEvent.LINE_REACHED, new Dictionary<string, object> { { "posY", 1f } });
    }

    /// <summary>The gameplay drops pieces until the tower reaches the line: a reward tower to continue from.</summary>
    public static void GrowTowerToTheLine()
    {
        GameServices.TowerDataManager.SetNextPieceId();
        GameServices.TowerDataManager.SetNextPieceId();
        GameServices.TowerDataManager.SetNextPieceId();
        ReachLine();
    }

    public void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(save))
        {
            Directory.Delete(save, true);
        }
    }
}
