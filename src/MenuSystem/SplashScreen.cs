using BrataRen.PaintTower.Bus;

namespace BrataRen.MenuSystem
{
    /// <summary>
    /// Shown at start. A moment after it has appeared it starts the cross-promo download and hands
    /// over to the main menu.
    /// </summary>
    public class SplashScreen : Menu
    {
        public float duration = 1f;

        protected override void OnAfterAppear()
        {
            base.OnAfterAppear();

            Util.DelayedCall(duration, () =>
            {
                SimpleBus.PublishGameEvent(GameEvent.DOWNLOAD_CROSS_PROMO);
                menuManager.Present<MainMenu>(false);
            });
        }
    }
}
