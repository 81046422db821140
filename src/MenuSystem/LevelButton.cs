/*
 * Switches a level button between its locked and unlocked look. UpdateButtonVisual keys off
 * whether the Button on the same object is interactable, not the levelButton field: it swaps the
 * object's Image sprite, shows or hides the star group and toggles the lock icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrataRen.MenuSystem{
    public class LevelButton : MonoBehaviour {

        public Button levelButton;
        public TextMeshProUGUI levelText;
		public Image starFillImage;
		public Image lockImage;
        public Sprite lockedSprite;
        public Sprite unlockedSprite;
        
        void Start()
        {

        }

        void OnDestroy()
        {
        }

        public void UpdateButtonVisual(){
            if(GetComponent<Button>().IsInteractable()){
                GetComponent<Image>().sprite = unlockedSprite;
                // The parent of starFillImage is toggled, so the whole star group hides while the
                // level is locked.
                starFillImage.gameObject.transform.parent.gameObject.SetActive(true);
                lockImage.gameObject.SetActive(false);
            }else{
                GetComponent<Image>().sprite = lockedSprite;
                starFillImage.gameObject.transform.parent.gameObject.SetActive(false);
                lockImage.gameObject.SetActive(true);
            }
        }
    }
}
