using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MenuSystem
{
    /// <summary>
    /// Shows the on or off sprite on the button's image.
    /// </summary>
    public class ToggleButton : MonoBehaviour
    {
        public Sprite onSprite;
        public Sprite offSprite;

        public void Toggle(bool isOn)
        {
            GetComponent<Button>().image.sprite = isOn ? onSprite : offSprite;
        }
    }
}
