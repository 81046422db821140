using BrataRen.PaintTower.Bus;
using UnityEngine.UI;

namespace BrataRen.MenuSystem
{
    /// <summary>
    /// The tutorial, shown over the first game; its button marks it done and closes it.
    /// </summary>
    public class TutorialPopup : Menu
    {
        public Button ok;

        private void Start()
        {
            ok.onClick.AddListener(OnClickOkButton);
        }

        private void OnDestroy()
        {
            ok.onClick.RemoveAllListeners();
        }

        private void OnClickOkButton()
        {
            GameServices.Audio.PlayEffect("uitap");
            SimpleBus.PublishGameEvent(GameEvent.TUTORIAL_DONE);
            menuManager.Close<TutorialPopup>();
        }
    }
}
