// The host's part of Unity: it builds the scene as the scene file would, with every menu and
// its fields, and registers the prefab the scripts load.
using System;
using System.Reflection;
using BrataRen.MenuSystem;
using BrataRen.PaintTower;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Each type here becomes an inactive GameObject of the same name under Menus, carrying a
    /// TransitionController and that menu component.
    /// </summary>
    private static readonly Type[] Menus =
    {
        typeof(MainMenu), typeof(LevelsMenu), typeof(InGameMenu), typeof(LevelInGameMenu), typeof(SettingsMenu),
        typeof(SplashScreen), typeof(StorePopup), typeof(TransactionPopup), typeof(PausePopup), typeof(TutorialPopup),
        typeof(RewardPopup), typeof(CrossPromoPopup)
    };

    /// <summary>
    /// For these types Build also sets Menu's private isPopup to true; a type listed only here is
    /// never built.
    /// </summary>
    private static readonly Type[] Popups =
    {
        typeof(StorePopup), typeof(TransactionPopup), typeof(PausePopup), typeof(TutorialPopup), typeof(RewardPopup),
        typeof(CrossPromoPopup)
    };

    /// <summary>Unloads what ran before, then loads the scene with saved data in saveFolder.</summary>
    public static Main Build(string saveFolder)
    {
        Engine.Reset();
        // Set before either root is activated, so any code that activation runs already sees the
        // save folder.
        Application.persistentDataPath = saveFolder;
        RegisterLevelButton();

        var menus = new GameObject("Menus");
        var mainObject = new GameObject("Main");
        // Both roots stay inactive while the scene is assembled, so no component wakes before its
        // fields are filled.
        menus.SetActive(false);
        mainObject.SetActive(false);

        foreach (Type type in Menus)
        {
            var menuObject = new GameObject(type.Name);
            menuObject.SetActive(false);
            menuObject.transform.SetParent(menus.transform, false);
            menuObject.AddComponent<TransitionController>();
            Component menu = Add(menuObject, type);
            FillFields(menu);
            // Array.IndexOf gives -1 for an unlisted type. MainMenu gives -1 and stays a plain
            // menu, while StorePopup gives 0 and becomes a popup.
            if (Array.IndexOf(Popups, type) >= 0)
            {
                // Looked up on typeof(Menu), since GetField on a subclass does not return a base
                // class's private fields.
                typeof(Menu).GetField("isPopup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, true);
            }
        }
        // Passing true makes the search include inactive objects, and every menu object is still
        // inactive here.
        MainMenu mainMenu = menus.GetComponentsInChildren<MainMenu>(true)[0];
        AddToggle(mainMenu.theme.gameObject);
        mainMenu.theme.gameObject.AddComponent<ToggleButtonColor>();
        AddToggle(menus.GetComponentsInChildren<SettingsMenu>(true)[0].sound.gameObject);
        StorePopup store = menus.GetComponentsInChildren<StorePopup>(true)[0];
        // Group needs GameObject groups, so removeAds and starterPack are GameObject fields that
        // FillFields filled with children named after them; the parts move under those children.
        Group(store.removeAds, store.buyRemoveAds, store.removeAdsPrice);
        Group(store.starterPack, store.buyStarterPack, store.starterPrice, store.timeRemaining);
        Group(mainMenu.starterPack.gameObject, mainMenu.timeRemaining);

        // The reference is set by hand before activation, so Main already has it when it wakes.
        MenuManager menuManager = menus.AddComponent<MenuManager>();
        Main main = mainObject.AddComponent<Main>();
        main.menuManager = menuManager;

        // MenuManager wakes and starts before Main, as the project's script order has it.
        menus.SetActive(true);
        mainObject.SetActive(true);
        return main;
    }

    // Game/LevelButton: a button with its label, a star group and a lock
    private static void RegisterLevelButton()
    {
        var root = new GameObject("LevelButton");
        root.AddComponent<Image>();
        LevelButton levelButton = root.AddComponent<LevelButton>();
        levelButton.levelButton = root.AddComponent<Button>();
        levelButton.levelText = Child<TextMeshProUGUI>(root, "levelText");
        GameObject stars = Child(root, "stars");
        levelButton.starFillImage = Child<Image>(stars, "starFillImage");
        levelButton.lockImage = Child<Image>(root, "lockImage");
        Resources.Register("Game/LevelButton", root);
    }

    /// <summary>Each empty object field gets a child named after it, carrying that component.</summary>
    private static void FillFields(Component owner)
    {
        // Climbs from the concrete type through its base types and stops at Menu or MonoBehaviour,
        // so fields declared on Menu itself are never filled.
        for (Type type = owner.GetType(); type != typeof(Menu) && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                // A field already holding a value keeps it; a value-type field boxes to non-null,
                // so it is skipped too.
                if (!serialized || field.GetValue(owner) != null)
                {
                    continue;
                }
                // A GameObject field gets a bare child, and a Component field gets a child
                // carrying that component; other types, such as strings, stay null.
                if (field.FieldType == typeof(GameObject))
                {
                    field.SetValue(owner, Child(owner.gameObject, field.Name));
                }
                else if (typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    GameObject child = Child(owner.gameObject, field.Name);
                    if (field.FieldType == typeof(Button))
                    {
                        child.AddComponent<Image>();
                    }
                    field.SetValue(owner, Add(child, field.FieldType));
                }
            }
        }
    }

    // Parts that sit inside a group in the scene, so that hiding the group hides them
    private static void Group(GameObject group, params Component[] parts)
    {
        foreach (Component part in parts)
        {
            part.transform.SetParent(group.transform, false);
        }
    }

    private static void AddToggle(GameObject button)
    {
        ToggleButton toggle = button.AddComponent<ToggleButton>();
        toggle.onSprite = new Sprite { name = "on" };
        toggle.offSprite = new Sprite { name = "off" };
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static T Child<T>(GameObject parent, string name) where T : Component, new()
    {
        return Child(parent, name).AddComponent<T>();
    }

    private static Component Add(GameObject gameObject, Type type)
    {
        // GetMethod by name alone needs GameObject to have a single public AddComponent, else it
        // throws AmbiguousMatchException. The generic method is closed over the runtime type,
        // which AddComponent<T> cannot take as a variable.
        MethodInfo add = typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type);
        return (Component)add.Invoke(gameObject, null);
    }
}
