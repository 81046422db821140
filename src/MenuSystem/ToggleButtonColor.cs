using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MenuSystem
{
    /// <summary>
    /// Tints the button's image with the on or off colour.
    /// </summary>
    public class ToggleButtonColor : MonoBehaviour
    {
        public Color onColor = Color.white;
        public Color offColor = new Color(0.2f, 0.2f, 0.25f);

        public void Toggle(bool isOn)
        {
            GetComponent<Button>().image.color = isOn ? onColor : offColor;
        }
    }
}
