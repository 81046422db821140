/*
 * Progress popup shown while a store purchase is running. From Start onward it listens for
 * TRANSACTION_SUCCESS and TRANSACTION_FAILED. Until one of them arrives, Update steps a fill bar
 * in a loop; the result then freezes the bar, shows a message and the close button. OnBeforeAppear
 * resets this state each time the popup is shown, since the same instance is reused.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrataRen.PaintTower.Bus;

namespace BrataRen.MenuSystem
{
    public class TransactionPopup : Menu
    {
        public Button close;
        public Button background;
        public Image fillImage;
        public Image failedImage;

        public TextMeshProUGUI infoText;

        private float updateTime = 0;
        /// <summary>
        /// Set by either result event. It stops the fill animation until the next appearance resets
        /// it.
        /// </summary>
        private bool isFinalised = false;

        #region MonoBehavior

        void Start()
        {
            close.onClick.AddListener(OnClickCloseButton);
            // The overlay button is made non-clickable, so tapping outside the popup does nothing.
            background.interactable = false;
            // Start runs only the first time the object is active, so results published before the
            // popup has ever been shown are not received.
            SimpleBus.SubscribeGameEvent(GameEvent.TRANSACTION_SUCCESS, OnTransactionSuccess);
            SimpleBus.SubscribeGameEvent(GameEvent.TRANSACTION_FAILED, OnTransactionFailed);
            UpdateUI();
        }

        void Update()
        {
            if (!isFinalised)
            {
                // Uses scaled time, so the animation stops while timeScale is 0.
                updateTime += Time.deltaTime;
                if (updateTime > 0.5f)
                {
                    // Every half second the bar grows by 0.2: 0, 0.2, 0.4, 0.6, 0.8, then about
                    // 1.0. Once above 0.9 it wraps back to 0.2, so it cycles between 0.2 and 1.0.
                    if (fillImage.fillAmount > 0.9f)
                    {
                        fillImage.fillAmount = 0.2f;
                    }
                    else
                    {
                        fillImage.fillAmount += 0.2f;
                    }
                    updateTime = 0;
                }
            }
        }

        void OnDestroy()
        {
            close.onClick.RemoveAllListeners();
            background.onClick.RemoveAllListeners();
            SimpleBus.UnSubscribeGameEvent(GameEvent.TRANSACTION_SUCCESS, OnTransactionSuccess);
            SimpleBus.UnSubscribeGameEvent(GameEvent.TRANSACTION_FAILED, OnTransactionFailed);
        }

        #endregion

        #region Custom

        void UpdateUI()
        {
            fillImage.fillAmount = 0;
            background.image.color = ThemeUtil.GetLoadedThemeData().overlay;
        }

        protected override void OnBeforeAppear()
        {
            base.OnBeforeAppear();
            // Clears the previous result so a reused popup starts animating and hides the close
            // button again.
            updateTime = 0;
            isFinalised = false;
            infoText.text = "In progress";
            fillImage.gameObject.SetActive(true);
            failedImage.gameObject.SetActive(false);
            close.gameObject.SetActive(false);

            UpdateUI();
        }


        #endregion

        #region Events

        public void OnTransactionSuccess(Dictionary<string, object> data)
        {
            isFinalised = true;
            infoText.text = "Success";
            // A full bar marks success and stays still because isFinalised stops Update.
            fillImage.fillAmount = 1;
            fillImage.gameObject.SetActive(true);
            failedImage.gameObject.SetActive(false);

            close.gameObject.SetActive(true);
        }

        public void OnTransactionFailed(Dictionary<string, object> data)
        {
            // The payload must carry an "error" key, as StorePopup's failure handlers provide.
            var message = data["error"].ToString();
            isFinalised = true;
            infoText.text = message;
            fillImage.gameObject.SetActive(false);
            failedImage.gameObject.SetActive(true);

            close.gameObject.SetActive(true);
        }


        void OnClickCloseButton()
        {
            GameServices.Audio.PlayEffect("uitap");
            // The reported screen name is "loading_menu" rather than the popup's own name.
            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>(){{"type", "close"},
                                                                                            {"screen", "loading_menu"}});
            menuManager.Close<TransactionPopup>();
        }

        #endregion
    }
}
