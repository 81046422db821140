/*
 * Keeps the theme id in memory and in the DB. ToggleThemeId flips between 0 and 1, then saves and
 * reloads the theme.
 */
using BrataRen.Framework.Services;

namespace BrataRen.PaintTower {

    // theme service
	public class ThemeManager : IProvider {

        private int themeId;

		#region IPROVIDER
		public void Awake(){
            themeId = GameServices.DB.GetInt("themeid", 0);
            SetThemeId(themeId);
		}

		public void Start(){
            
        }

		public void Destroy(){

		}
        #endregion
        // toggles theme
        public void ToggleThemeId(){
            // Ids other than 0 and 1 are left unchanged, though they are still saved and the theme
            // is still reloaded.
            switch(themeId){
                case 0:
                    themeId = 1;
                    break;
                case 1:
                    themeId = 0;
                    break;
            }
            SaveTheme();
            ThemeUtil.LoadTheme();
		}

        public void SetThemeId(int id) {
            themeId = id;
            SaveTheme();
        }
        
        public int GetThemeId() {
            return themeId;
        }

        // saves theme id
        private void SaveTheme(){
            GameServices.DB.SetInt("themeid", themeId, true);
        }
    }
}
