/*
 * Owns every Menu under this object and decides which one is visible. Awake initializes all menus,
 * and Start runs their pre-enable setup and then shows SplashScreen. A full menu replaces
 * currentMenu. A popup is appended to the popups list, whose last entry is the topmost popup, and
 * the menu beneath it gets overlay hooks. Closing a popup removes it from the list first, so the
 * entry now last (or currentMenu) receives the reveal hooks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrataRen.MenuSystem
{
    public class MenuManager : MonoBehaviour
    {
        /// <summary>
        /// Holds only non-popup menus. It is null until the first Present.
        /// </summary>
        private Menu currentMenu;
        private Menu[] menus;
        /// <summary>
        /// Ordered from oldest to newest, with the last entry drawn on top. Enqueue and Dequeue
        /// keep it free of duplicates.
        /// </summary>
        private LinkedList<Menu> popups;

        void Awake()
        {
            InitializeMenus();
        }

        void Start()
        {
            InitBeforeEnable();
            Present<SplashScreen>(false);
        }

        private void InitializeMenus()
        {
            // GetAll includes inactive children, so hidden menus are registered too.
            menus = GetAll();

            for (var i = 0; i < menus.Length; i++)
            {
                menus[i].Initialize(this);
            }

            popups = new LinkedList<Menu>();
        }

        private void InitBeforeEnable()//for objects whose Awake() needs to be done before their match with manager
        {
            // Runs from Start, after every Awake has finished, and rescans the children, so the
            // array is rebuilt here.
            menus = GetAll();
            for (var i = 0; i < menus.Length; i++)
            {
                menus[i].InitStartBeforeEnable();
            }
        }

        public Menu[] GetAll()
        {
            return this.GetComponentsInChildren<Menu>(true);
        }

        private Menu Get<T>() where T : Menu
        {
            // OfType also matches subclasses of T. The first match in hierarchy order wins, and
            // null is returned when there is none.
            return menus.OfType<T>().FirstOrDefault();
        }

        public void Present<T>(bool waitAnimationEnd = false) where T : Menu
        {
            var requestedMenu = Get<T>();
            if (requestedMenu == null)
            {
                return;
            }

            // Presenting the menu that is already current does nothing.
            if (currentMenu == requestedMenu)
            {
                return;
            }

            if (currentMenu != null)
            {
                if (requestedMenu.IsPopup)
                {
                    Menu menuToBeOverlaid = currentMenu;
                    // The popup covers the topmost existing popup if there is one, otherwise the
                    // current menu.
                    if (popups.Count > 0)
                    {
                        menuToBeOverlaid = popups.Last();
                    }

                    menuToBeOverlaid.OnWillBeOverlaid();
                    requestedMenu.OnWillAppear(() =>
                    {
                        // The covered menu is told it is overlaid only after the new popup's
                        // transitions have all finished.
                        menuToBeOverlaid.OnIsOverlaid();
                    });

                    // A popup that is already in the list is moved to the end, so it becomes
                    // topmost again.
                    Enqueue(requestedMenu);
                }
                else
                {

                    // When true, the new menu starts appearing only after the old one has finished
                    // and been deactivated. Otherwise both transitions run at once.
                    if (waitAnimationEnd)
                    {
                        currentMenu.OnWillDisappear(() =>
                        {
                            requestedMenu.OnWillAppear();
                        });
                    }
                    else
                    {
                        currentMenu.OnWillDisappear();
                        requestedMenu.OnWillAppear();
                    }
                }
            }
            else
            {
                // With no current menu, the requested menu just appears. A popup shown this way is
                // not added to popups.
                requestedMenu.OnWillAppear();
            }

            if (!requestedMenu.IsPopup)
            {
                currentMenu = requestedMenu;
            }
        }

        public void Close<T>() where T : Menu
        {
            // Only popups can be closed. Full menus are swapped only through Present.
            var requestedMenu = Get<T>(); 
            if (requestedMenu == null)
            {
                return;
            }

            if (!requestedMenu.IsPopup)
            {
                return;
            }

            // Removed before choosing the revealed menu, so popups.Last is the one beneath it.
            Dequeue(requestedMenu);

            Menu menuToBeRevealed = currentMenu;
            if (popups.Count > 0)
            {
                menuToBeRevealed = popups.Last();
            }

            menuToBeRevealed.OnWillBeRevealed();
            // The revealed menu's OnIsRevealed waits until the closing popup has fully
            // disappeared.
            requestedMenu.OnWillDisappear(() =>
            {
                menuToBeRevealed.OnIsRevealed();
            });
        }

        public void CloseAll()
        {
            // Walks backward by index. Removing entry i leaves the entries before it at the same
            // positions. No reveal hooks are called here.
            for (int i = popups.Count - 1; i >= 0; --i)
            {
                var popup = popups.ElementAt(i);
                Dequeue(popup);
                popup.OnWillDisappear();
            }
        }

        /// <summary>
        /// Same backward walk as CloseAll, but popups of type T, subclasses included, are kept.
        /// </summary>
        public void CloseAllOtherPopus<T>() where T:Menu
        {
            for (int i = popups.Count - 1; i >= 0; --i)
            {
                var popup = popups.ElementAt(i);
                if (!(popup is T))
                {
                    Dequeue(popup);
                    popup.OnWillDisappear();
                }
            }
        }

        #region Internal Custom
        private void Enqueue(Menu menu)
        {
            if (popups.Contains(menu))
            {
                popups.Remove(menu);
            }
            popups.AddLast(menu);
        }

        public void Dequeue(Menu menu)
        {
            if (popups.Contains(menu))
            {
                popups.Remove(menu);
            }
        }

        public Menu GetPresentingPopup()
        {
            // The null check covers calls made before Awake has created the list.
            if (popups != null && popups.Count > 0)
            {
                return popups.Last.Value;
            }
            return null;
        }

        public Menu GetPresentingMenu()
        {
            return currentMenu;
        }

        public LinkedList<Menu> GetPopups()
        {
            // Returns the manager's own list, not a copy, so changes to it alter the popup stack.
            return popups;
        }
        #endregion
    }
}
