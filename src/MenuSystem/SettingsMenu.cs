/*
 * The sound button's look follows the audio service: UpdateUI switches the ToggleButton on when
 * sound is not muted, both before the menu appears and after each click.
 */
using UnityEngine.UI;

namespace BrataRen.MenuSystem
{
    /// <summary>
    /// Settings: the sound button switches the sound effects on and off.
    /// </summary>
    public class SettingsMenu : Menu
    {
        public Button sound;

        private void Start()
        {
            sound.onClick.AddListener(OnClickSoundButton);
        }

        private void OnDestroy()
        {
            sound.onClick.RemoveAllListeners();
        }

        protected override void OnBeforeAppear()
        {
            base.OnBeforeAppear();
            UpdateUI();
        }

        private void UpdateUI()
        {
            // Needs a ToggleButton on the sound button's object; without one, GetComponent gives
            // null and this line throws.
            sound.GetComponent<ToggleButton>().Toggle(!GameServices.Audio.IsMuted());
        }

        private void OnClickSoundButton()
        {
            GameServices.Audio.ToggleAudio();
            GameServices.Audio.PlayEffect("uitap");
            UpdateUI();
        }
    }
}
