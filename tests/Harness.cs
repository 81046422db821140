// Runs the game as the host does: the scene, frames, taps and the back key, with saved data in a
// folder of its own. The engine's scene is static, so the tests run one at a time.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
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
            host.Wait(3f);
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
        host.Wait(3f);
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

    public void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(save))
        {
            Directory.Delete(save, true);
        }
    }
}
