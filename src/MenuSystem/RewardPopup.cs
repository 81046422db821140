using BrataRen.PaintTower;
using UnityEngine.UI;

namespace BrataRen.MenuSystem
{
    /// <summary>
    /// Second chance at the end of a single game: a rewarded video rolls the tower and power-ups
    /// back to the last reached line; declining, or a video without reward, ends the game as a loss.
    /// </summary>
    public class RewardPopup : Menu
    {
        public Button continueGame;
        public Button decline;

        private void Start()
        {
            continueGame.onClick.AddListener(OnClickContinueButton);
            decline.onClick.AddListener(OnClickDeclineButton);
        }

        private void OnDestroy()
        {
            continueGame.onClick.RemoveAllListeners();
            decline.onClick.RemoveAllListeners();
        }

        private void OnClickContinueButton()
        {
            GameServices.Audio.PlayEffect("uitap");
            GameServices.AdManager.ShowRewardedVideo(() =>
            {
                GameServices.TowerDataManager.SetTowerDataToRewardTowerData();
                GameServices.PowerupManager.SetPowerupsToRewardTowerPowerups();
                menuManager.Close<RewardPopup>();
            }, () =>
            {
                Main.Instance.EndGame(false);
            });
        }

        private void OnClickDeclineButton()
        {
            GameServices.Audio.PlayEffect("uitap");
            Main.Instance.EndGame(false);
        }
    }
}
