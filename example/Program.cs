// The host: does Unity's part and no more. It builds the scene, runs frames at a fixed step, takes
// a player's taps and back key as typed commands, and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BrataRen.MenuSystem;
using BrataRen.PaintTower;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    // time the host lets pass after a tap or the back key, as a player's pace
    private const float Settle = 0.5f;

    private readonly Main main;

    public Host(Main main)
    {
        this.main = main;
    }

    public static int Main(string[] args)
    {
        var host = new Host(Scene.Build(Path.GetFullPath(args.Length > 0 ? args[0] : "save")));
        string line;
        while (!Engine.hasQuit && (line = Console.ReadLine()) != null)
        {
            Console.Out.WriteLine("> " + line);
            try
            {
                Console.Out.Write(host.Run(line.Trim()));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }
        Engine.Quit();
        return 0;
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public string Run(string command)
    {
        string[] words = command.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1] : "";
        switch (words.Length > 0 ? words[0] : "")
        {
            case "tap":
                return Tap(argument) ? "" : "no button " + argument + " on the screen\n";
            case "back":
                Input.PressKey(KeyCode.Escape);
                Wait(Settle);
                return "";
            case "wait":
                Wait(float.Parse(argument, CultureInfo.InvariantCulture));
                return "";
            case "pause":
                Engine.Pause(true);
                return "";
            case "resume":
                Engine.Pause(false);
                return "";
            case "show":
                return Show();
            case "quit":
                Engine.Quit();
                return "";
            default:
                return "commands: tap NAME, back, wait SECONDS, pause, resume, show, quit\n";
        }
    }

    public void Wait(float seconds)
    {
        for (int frame = 0; frame < Math.Max(1, (int)Math.Round(seconds / Engine.FrameStep)) && !Engine.hasQuit; frame++)
        {
            Engine.Step();
        }
    }

    /// <summary>Taps the active, interactable button on top of the screen whose name or label is name.</summary>
    public bool Tap(string name)
    {
        Button button = Buttons(Screens().First()).FirstOrDefault(b => b.IsInteractable() && (b.name == name || Label(b) == name));
        if (button == null)
        {
            return false;
        }
        button.onClick.Invoke();
        Wait(Settle);
        return true;
    }

    /// <summary>The menu shown and the popups over it: their active buttons and texts.</summary>
    public string Show()
    {
        var screen = new StringBuilder();
        foreach (Menu menu in Screens().Reverse())
        {
            screen.Append(menu.IsPopup ? "popup " : "menu ").Append(menu.name).Append('\n');
            screen.Append("  buttons: ").Append(string.Join(", ", Buttons(menu).Select(Describe))).Append('\n');
            IEnumerable<TextMeshProUGUI> texts = menu.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.transform.parent.GetComponent<Button>() == null);
            screen.Append("  texts: ").Append(string.Join(", ", texts.Select(t => t.name + " \"" + t.text + "\""))).Append('\n');
        }
        return screen.ToString();
    }

    // top first: the popups, newest first, then the menu under them
    private IEnumerable<Menu> Screens()
    {
        MenuManager menuManager = main.menuManager;
        return menuManager.GetPopups().Reverse().Concat(new[] { menuManager.GetPresentingMenu() }).Where(m => m != null);
    }

    private static IEnumerable<Button> Buttons(Menu menu)
    {
        return menu.GetComponentsInChildren<Button>().Where(b => b.gameObject.activeInHierarchy);
    }

    private static string Label(Button button)
    {
        TextMeshProUGUI label = button.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault();
        return label == null ? null : label.text;
    }

    private static string Describe(Button button)
    {
        string description = Label(button) ?? button.name;
        if (button.image != null && button.image.sprite != null)
        {
            description += " [" + button.image.sprite.name + "]";
        }
        foreach (Image image in button.GetComponentsInChildren<Image>().Where(i => i.fillAmount < 1f && i.gameObject.activeInHierarchy))
        {
            description += " " + image.name + "=" + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture);
        }
        return button.IsInteractable() ? description : description + " (locked)";
    }
}
