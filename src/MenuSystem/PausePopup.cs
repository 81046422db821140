namespace BrataRen.MenuSystem
{
    /// <summary>
    /// Shown over the level HUD by its pause button; the back key closes it.
    /// </summary>
    public class PausePopup : Menu
    {
    }
}
