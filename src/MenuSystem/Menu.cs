/*
 * Base class for every screen that MenuManager shows, hides or stacks. MenuManager calls
 * Initialize, then InitStartBeforeEnable, and afterwards drives the OnWill/OnDid/overlay/reveal
 * entry points, which forward to protected virtual hooks that subclasses override. Showing or
 * hiding starts every TransitionController found under the menu and records each one's hash code
 * in a shared check list. When the last one reports back, the menu runs its OnDid step and then
 * the callback stored for that direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MenuSystem
{
    public abstract class Menu : MonoBehaviour
    {
        /// <summary>
        /// Set in the inspector. A popup is stacked over the current menu and drawn last, and it
        /// never becomes MenuManager's current menu.
        /// </summary>
        [SerializeField]
        private bool isPopup;

        public bool IsPopup
        {
            get
            {
                return isPopup;
            }
        }

        protected TransitionController[] transitionControllers { get; private set; }

        protected MenuManager menuManager { get; private set; }

        /// <summary>
        /// Only one pending callback is kept per direction, so a second show or hide call before
        /// the first finishes overwrites it.
        /// </summary>
        private Action OnAppearCompleted;
        private Action OnDisappearCompleted;
        /// <summary>
        /// Ids of controllers whose transition has not finished yet. Each show or hide replaces it
        /// with a new list, which drops any ids still pending from an earlier transition.
        /// </summary>
        private List<int> transitionControllerCheckList;

        internal void Initialize(MenuManager menuManager)
        {
            this.menuManager = menuManager;
            // Collected once, when MenuManager wakes. The overload without a flag skips inactive
            // objects, so controllers under objects that are inactive at that moment are never
            // driven.
            transitionControllers = GetComponentsInChildren<TransitionController>();
        }

        internal void InitStartBeforeEnable()
        {
            InitBeforeEnable();
        }

        internal void OnWillAppear(Action OnAppearCompleted = null)
        {
            this.OnAppearCompleted = OnAppearCompleted;
            // The hook runs while the object may still be inactive, before any transition starts.
            OnBeforeAppear();

            gameObject.SetActive(true);

            if (IsPopup)
            {
                // Moving a popup to the last sibling makes it render above the other menus under
                // the same parent.
                transform.SetAsLastSibling();
            }
            transitionControllerCheckList = new List<int>();

            foreach (var transitionController in transitionControllers)
            {
                // The id is declared inside the loop, so each lambda keeps its own controller's
                // value.
                int id = transitionController.GetHashCode();
                transitionControllerCheckList.Add(id);
                transitionController.Appear(() =>
                {
                    OnTransitionCompleted(id, true);
                });
            }
            // With no controllers nothing would ever call back, so completion is forced at once.
            // Removing the absent id 0 is a no-op, the count is 0, and OnDidAppear runs
            // synchronously.
            if (transitionControllerCheckList.Count == 0)
            {
                OnTransitionCompleted(0, true);
            }
        }

        internal void OnWillDisappear(Action OnDisappearCompleted = null)
        {
            this.OnDisappearCompleted = OnDisappearCompleted;
            OnBeforeDisappear();

            transitionControllerCheckList = new List<int>();
            foreach (var transitionController in transitionControllers)
            {
                int id = transitionController.GetHashCode();
                transitionControllerCheckList.Add(id);
                transitionController.Disappear(() =>
                {
                    OnTransitionCompleted(id, false);
                });
            }
            if (transitionControllerCheckList.Count == 0)
            {
                OnTransitionCompleted(0, false);
            }
        }

        internal void OnDidAppear()
        {
            OnAfterAppear();
        }

        internal void OnDidDisappear()
        {
            // The object is deactivated before the subclass hook runs.
            gameObject.SetActive(false);
            OnAfterDisappear();
        }

        internal void OnWillBeOverlaid()
        {
            OnBeforeOverlay();
        }

        internal void OnIsOverlaid()
        {
            OnAfterOverlay();
        }

        internal void OnWillBeRevealed()
        {
            OnBeforeReveal();
        }

        internal void OnIsRevealed()
        {
            OnAfterReveal();
        }

        internal bool HandleBackButton()
        {
            // Always reports the back button as not handled.
            return false;
        }

        protected virtual void InitBeforeEnable() { }
        protected virtual void OnBeforeAppear() { }
        protected virtual void OnAfterAppear() { }
        protected virtual void OnBeforeDisappear() { }
        protected virtual void OnAfterDisappear() { }
        protected virtual void OnBeforeOverlay() { }
        protected virtual void OnAfterOverlay() { }
        protected virtual void OnBeforeReveal() { }
        protected virtual void OnAfterReveal() { }

        /// <summary>
        /// Joins all controller callbacks into one completion. With ids A and B, A's callback
        /// leaves one entry and nothing else happens; B's callback empties the list, so OnDidAppear
        /// or OnDidDisappear runs, then the stored callback.
        /// </summary>
        private void OnTransitionCompleted(int hashCode, bool isAppear)
        {
            transitionControllerCheckList.Remove(hashCode);
            if (transitionControllerCheckList.Count == 0)
            {
                if (isAppear)
                {
                    OnDidAppear();
                    if (OnAppearCompleted != null)
                    {
                        OnAppearCompleted();
                    }
                }
                else
                {
                    OnDidDisappear();
                    if (OnDisappearCompleted != null)
                    {
                        OnDisappearCompleted();
                    }
                }
            }
        }
    }
}
