/*
 * Shows the cross-promo popup when SHOW_CROSS_PROMO is published. The event's type picks video or
 * image, and the current promo's appID names the video path or the image resource. The shown flag
 * is then stored through CrossPromoManager.
 */
using System.Collections.Generic;
using BrataRen.CrossPromo;
using BrataRen.PaintTower.Bus;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace BrataRen.MenuSystem
{
    /// <summary>
    /// The cross-promo over the main menu, once a launch: the promoted app's downloaded video, or
    /// its bundled image.
    /// </summary>
    public class CrossPromoPopup : Menu
    {
        public Image image;
        public VideoPlayer videoPlayer;
        public Button close;

        private void Start()
        {
            close.onClick.AddListener(OnClickCloseButton);
        }

        private void OnDestroy()
        {
            close.onClick.RemoveAllListeners();
        }

        protected override void InitBeforeEnable()
        {
            base.InitBeforeEnable();
            SimpleBus.SubscribeGameEvent(GameEvent.SHOW_CROSS_PROMO, OnShowCrossPromo);
        }

        private void OnShowCrossPromo(Dictionary<string, object> data)
        {
            string appID = GameServices.CrossPromoManager.GetCurrentCrossPromoData().appID;
            // data must carry a "type" entry, else the indexer throws KeyNotFoundException; any
            // other type, null included, shows the image.
            bool isVideo = CrossPromoType.VIDEO.Equals(data["type"]);
            menuManager.Present<CrossPromoPopup>(false);
            image.gameObject.SetActive(!isVideo);
            videoPlayer.gameObject.SetActive(isVideo);
            if (isVideo)
            {
                videoPlayer.url = CrossPromoUtils.GetVideoPath(appID);
                videoPlayer.Play();
            }
            else
            {
                // Loads CrossPromo/<appID> from Resources; if no such sprite exists, Load gives
                // null and the image is left blank.
                image.sprite = Resources.Load<Sprite>("CrossPromo/" + appID);
            }
            GameServices.CrossPromoManager.SetCrossPromoShown(true);
        }

        private void OnClickCloseButton()
        {
            GameServices.Audio.PlayEffect("uitap");
            menuManager.Close<CrossPromoPopup>();
        }
    }
}
