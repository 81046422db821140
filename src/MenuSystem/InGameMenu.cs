namespace BrataRen.MenuSystem
{
    /// <summary>
    /// In-game HUD for single mode: the tutorial is shown over it until it is done.
    /// </summary>
    public class InGameMenu : Menu
    {
        protected override void OnAfterAppear()
        {
            base.OnAfterAppear();
            UpdateUI();
        }

        private void UpdateUI()
        {
            if (!GameServices.TutorialManager.IsTutorialDone())
            {
                menuManager.Present<TutorialPopup>(false);
            }
        }
    }
}
