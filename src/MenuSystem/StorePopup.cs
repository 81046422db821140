/*
 * Store popup that offers either the remove-ads item or the starter pack and runs their purchases
 * through GameServices.StoreManager. It learns about products from bus events: FETCH_PRODUCTS asks
 * the store manager to fetch items, and SET_PRODUCT picks currentStoreItem, which decides which
 * panel UpdateUI shows each time the popup appears. A buy button starts the purchase with three
 * callbacks and presents TransactionPopup on top. The purchase callbacks grant rewards, publish
 * TRANSACTION_SUCCESS or TRANSACTION_FAILED for TransactionPopup, and close the popups through
 * Util.DelayedCall. The starter-pack offer expires two days after the store manager's stored
 * timestamp, and Update refreshes that countdown while the panel is visible.
 */
using System.Collections.Generic;
using BrataRen.Framework.Logger;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.Services.Store;
using BrataRen.PaintTower.Bus;

namespace BrataRen.MenuSystem
{
    public class StorePopup : Menu
    {
        public Button close;
        public Image background;

        [Space]
        public Button buyRemoveAds;
        public TextMeshProUGUI removeAdsPrice;
        public GameObject removeAds;
        
        [Space]
        public Button buyStarterPack;
        public TextMeshProUGUI starterPrice;
        public TextMeshProUGUI timeRemaining;
        public GameObject starterPack;

        private PurchaseVerifier verifier;

        /// <summary>
        /// Filled from the store manager when a fetch succeeds.
        /// </summary>
        private List<StoreItemData> storeItems;

        /// <summary>
        /// Set only by the SET_PRODUCT event. While it is null, UpdateUI shows the remove-ads panel
        /// without touching its price text.
        /// </summary>
        private StoreItemData currentStoreItem;

        /// <summary>
        /// Starts equal to delay, and the check is strict: after one frame it is 30 plus the frame
        /// time, which is above 30, so the first visible frame refreshes the countdown.
        /// </summary>
        private float timeSinceLastUpdated = 30;

        /// <summary>
        /// Gap between countdown refreshes. It only shrinks, to 15 when less than a day remains and
        /// to 1 when less than an hour remains, and it is never raised back.
        /// </summary>
        private float delay = 30;

        #region MonoBehavior

        void Awake()
        {
            verifier = new PurchaseVerifier();
        }

        void Start()
        {
            buyRemoveAds.onClick.AddListener(OnClickBuyRemoveAdsButton);
            buyStarterPack.onClick.AddListener(OnClickBuyStarterPackButton);
            close.onClick.AddListener(OnClickCloseButton);
        }

        /// <summary>
        /// Subscribing here rather than in Awake or Start means the events are received even if the
        /// popup has never been active. MenuManager calls this for inactive menus as well, while
        /// Unity's own Awake and Start wait for activation.
        /// </summary>
        protected override void InitBeforeEnable()
        {
            base.InitBeforeEnable();
            SimpleBus.SubscribeGameEvent(GameEvent.FETCH_PRODUCTS, OnFetchProducts);
            SimpleBus.SubscribeGameEvent(GameEvent.SET_PRODUCT, OnSetProducts);
        }

        void OnDestroy()
        {
            buyRemoveAds.onClick.RemoveAllListeners();
            buyStarterPack.onClick.RemoveAllListeners();
            close.onClick.RemoveAllListeners();
            // Unsubscribes the same handlers that InitBeforeEnable added.
            SimpleBus.UnSubscribeGameEvent(GameEvent.FETCH_PRODUCTS, OnFetchProducts);
            SimpleBus.UnSubscribeGameEvent(GameEvent.SET_PRODUCT, OnSetProducts);
        }

        void Update()
        {
            // The panel goes inactive when the popup disappears, so the countdown stops then.
            // Unscaled time keeps it running when the game is paused through timeScale.
            if (starterPack.activeInHierarchy)
            {
                timeSinceLastUpdated += Time.unscaledDeltaTime;
                if (timeSinceLastUpdated > delay)
                {
                    timeSinceLastUpdated = 0;
                    // The elapsed time is treated as seconds and subtracted from two days. For
                    // example, an elapsed 172000 leaves 800 seconds, which shows as "13m 20s" and
                    // drops delay to 1.
                    var currentTime = Util.GetTime() - GameServices.StoreManager.GetStarterPackTimeStamp();
                    var timeLeft = System.TimeSpan.FromSeconds(currentTime);
                    var duration = System.TimeSpan.FromDays(2);
                    var delta = duration.Subtract(timeLeft);
                    // Once no time is left, the offer is cleared, the popup closes, and an expire
                    // event reports the remaining seconds, which are zero or negative.
                    if (delta.TotalMinutes <= 0)
                    {
                        //terminate state
                        GameServices.StoreManager.SetStarterPackOffered(false);
                        menuManager.Close<StorePopup>();
                        SimpleBus.PublishGameEvent(GameEvent.OFFER_ACTION, new Dictionary<string, object>(){{"offer_name", "starterpack"},
                                                                                                            {"type", "expire"},
                                                                                                            {"cooldown", delta.TotalSeconds}});
                    }
                    else
                    {
                        //update time
                        if (delta.Days > 0)
                            timeRemaining.text = delta.Days + "d " + delta.Hours + "h";
                        else if (delta.Hours > 0)
                        {
                            if (delay > 15)
                                delay = 15;
                            timeRemaining.text = delta.Hours + "h " + delta.Minutes +"m";
                        }
                        else
                        {
                            if (delay > 1)
                                delay = 1;
                            timeRemaining.text = delta.Minutes + "m " + delta.Seconds + "s";
                        }
                    }
                }
            }
        }

        #endregion

        #region Custom

        /// <summary>
        /// Starts from the remove-ads layout every time. An id matching neither case leaves that
        /// default layout.
        /// </summary>
        void UpdateUI()
        {
            background.color = ThemeUtil.GetLoadedThemeData().overlay;
            removeAds.SetActive(true);
            starterPack.SetActive(false);
            if (currentStoreItem != null)
            {
                switch (currentStoreItem.id)
                {
                    case "painttower_removeads":
                        removeAdsPrice.text = currentStoreItem.priceText;
                        starterPack.SetActive(false);
                        removeAds.SetActive(true);
                        break;
                    case "painttower_starterpack":
                        starterPrice.text = currentStoreItem.priceText;
                        starterPack.SetActive(true);
                        removeAds.SetActive(false);
                        //set timer
                        var currentTime = Util.GetTime() - GameServices.StoreManager.GetStarterPackTimeStamp();
                        var timeLeft = System.TimeSpan.FromSeconds(currentTime);
                        var duration = System.TimeSpan.FromDays(2);
                        var delta = duration.Subtract(timeLeft);
                        if (delta.TotalMinutes <= 0)
                        {
                            //terminate state
                            GameServices.StoreManager.SetStarterPackOffered(false);
                            // An offer that is already expired closes the popup while it is still
                            // being prepared to appear.
                            menuManager.Close<StorePopup>();
                        }
                        else
                        {
                            //update time
                            if (delta.Days > 0)
                                timeRemaining.text = delta.Days + "d " + delta.Hours + "h";
                            else if (delta.Hours > 0)
                            {
                                if (delay > 15)
                                    delay = 15;
                                timeRemaining.text = delta.Hours + "h " + delta.Minutes + "m";
                            }
                            else
                            {
                                if (delay > 1)
                                    delay = 1;
                                timeRemaining.text = delta.Minutes + "m " + delta.Seconds + "s";
                            }
                        }
                        break;
                }
            }
        }

        protected override void OnBeforeAppear()
        {
            base.OnBeforeAppear();
            // UpdateUI runs before the popup is activated, so the panels are set before the first
            // frame is drawn.
            UpdateUI();
        }

        protected override void OnAfterDisappear()
        {
            base.OnAfterDisappear();
        }

        #endregion

        #region Internal

        void OnClickBuyRemoveAdsButton()
        {
            GameServices.Audio.PlayEffect("uitap");
            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>(){{"type", "remove_ads"},
                                                                                             {"screen", "store_popup"}});

            // The purchase runs through the store manager. The TransactionPopup presented next
            // listens for the result events that these callbacks publish.
            GameServices.StoreManager.PurchaseStoreItemWithID("painttower_removeads", OnItemCompletePurchase, OnItemPurchaseFailure, OnPurchaseComplete);
            menuManager.Present<TransactionPopup>();
        }

        void OnClickBuyStarterPackButton()
        {
            GameServices.Audio.PlayEffect("uitap");

            // The analytics cooldown is the number of starter-pack seconds left at the moment of
            // the click.
            var currentTime = Util.GetTime() - GameServices.StoreManager.GetStarterPackTimeStamp();
            var timeLeft = System.TimeSpan.FromSeconds(currentTime);
            var duration = System.TimeSpan.FromDays(2);
            var delta = duration.Subtract(timeLeft);

            SimpleBus.PublishGameEvent(GameEvent.OFFER_ACTION, new Dictionary<string, object>(){{"offer_name", "starterpack"},
                                                                                                {"type", "buy_click"},
                                                                                                {"cooldown", delta.TotalSeconds}});

            GameServices.StoreManager.PurchaseStoreItemWithID("painttower_starterpack", OnItemCompletePurchase, OnItemPurchaseFailure, OnPurchaseComplete);
            menuManager.Present<TransactionPopup>();
        }

        void OnPurchaseComplete(StoreItemData product, string transactionId)
        {
            // TransactionPopup is closed only if it is the topmost popup. The store popup is then
            // closed and the purchase sent for verification with its transaction id.
            if (menuManager.GetPresentingPopup() is TransactionPopup)
                menuManager.Close<TransactionPopup>();

            menuManager.Close<StorePopup>();
            VerifyPurchase(product, transactionId);
        }

        /// <summary>
        /// Called when purchase to a item is failed
        /// </summary>
        /// <param name="storeError">The store error.</param>
        void OnItemPurchaseFailure(StoreError storeError)
        {
            // TransactionPopup shows this error text and its close button. Both popups' closing is
            // handled separately below.
            SimpleBus.PublishGameEvent(GameEvent.TRANSACTION_FAILED, 
                new Dictionary<string, object>(){{"error", GameServices.StoreManager.GetStoreErrorString(storeError)}});

            // Closes the transaction popup after Util.DelayedCall's delay of 2, leaving the error
            // message visible until then.
            Util.DelayedCall(2, () =>
            {
                menuManager.Close<TransactionPopup>();
            });

            // The failure is reported for the starter pack based on the selected item, not on
            // which product actually failed.
            if (currentStoreItem != null && currentStoreItem.id.Equals("painttower_starterpack"))
            {
                var currentTime = Util.GetTime() - GameServices.StoreManager.GetStarterPackTimeStamp();
                var timeLeft = System.TimeSpan.FromSeconds(currentTime);
                var duration = System.TimeSpan.FromDays(2);
                var delta = duration.Subtract(timeLeft);
                SimpleBus.PublishGameEvent(GameEvent.OFFER_ACTION, new Dictionary<string, object>(){{"offer_name", "starterpack"},
                                                                                                        {"type", "fail"},
                                                                                                        {"cooldown", delta.TotalSeconds}});
            }
        }

        /// <summary>
        /// Grants the purchased item and returns true for the two known ids; any other id grants
        /// nothing and returns false.
        /// </summary>
        bool OnItemCompletePurchase(StoreItemData product)
        {
            if (product.id.Equals("painttower_removeads"))
            {
                SimpleBus.PublishGameEvent(GameEvent.TRANSACTION_SUCCESS);

                // Checks the top popup at each step: the transaction popup closes first if it is
                // topmost, then the store popup if it has become topmost.
                Util.DelayedCall(2, () =>
                {
                    if (menuManager.GetPresentingPopup() is TransactionPopup)
                        menuManager.Close<TransactionPopup>();
                    if (menuManager.GetPresentingPopup() is StorePopup)
                        menuManager.Close<StorePopup>();
                });

                //whatever item to be granted should go here
                GameServices.AdManager.SetRemoveAds(true);
                SimpleBus.PublishGameEvent(GameEvent.UPDATE_STORE_UI);
                return true;
            }

            if (product.id.Equals("painttower_starterpack"))
            {
                //do the rewarding
                GameServices.AdManager.SetRemoveAds(true);
                // Ten rounds add ten FREEZE and ten HAMMER powerups, which are saved once after
                // the loop.
                for (var i = 0; i < 10; i++)
                {
                    GameServices.PowerupManager.AddPowerupData(BrataRen.PaintTower.Entitas.PowerupType.FREEZE);
                    GameServices.PowerupManager.AddPowerupData(BrataRen.PaintTower.Entitas.PowerupType.HAMMER);
                }
                GameServices.PowerupManager.SavePowerupData();
                GameServices.ScoreManager.IncreaseScoreMultiplierToDB(1);
                GameServices.ScoreManager.SetScoreMultiplierAction();
                // Clears the offer so the starter pack is no longer offered after it has been
                // bought.
                GameServices.StoreManager.SetStarterPackOffered(false);

                SimpleBus.PublishGameEvent(GameEvent.TRANSACTION_SUCCESS);
                
                Util.DelayedCall(2, () =>
                {
                    if (menuManager.GetPresentingPopup() is TransactionPopup)
                        menuManager.Close<TransactionPopup>();
                    if (menuManager.GetPresentingPopup() is StorePopup)
                        menuManager.Close<StorePopup>();
                });

                var currentTime = Util.GetTime() - GameServices.StoreManager.GetStarterPackTimeStamp();
                var timeLeft = System.TimeSpan.FromSeconds(currentTime);
                var duration = System.TimeSpan.FromDays(2);
                var delta = duration.Subtract(timeLeft);
                SimpleBus.PublishGameEvent(GameEvent.OFFER_ACTION, new Dictionary<string, object>(){{"offer_name", "starterpack"},
                                                                                                         {"type", "success"},
                                                                                                         {"cooldown", delta.TotalSeconds}});

                SimpleBus.PublishGameEvent(GameEvent.UPDATE_STORE_UI);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Completion callback for FetchStoreItem. Failure publishes an error and later closes both
        /// popups; success caches the store items. Either way the store UI is asked to refresh.
        /// </summary>
        void OnItemFetched(bool success)
        {
            if (!success)
            {
                //Show some message about the error banner
                SimpleBus.PublishGameEvent(GameEvent.TRANSACTION_FAILED, 
                    new Dictionary<string, object>(){{"error", "Item couldn't fetch"}});

                Util.DelayedCall(2, () =>
                {
                    if (menuManager.GetPresentingPopup() is TransactionPopup)
                        menuManager.Close<TransactionPopup>();
                    if (menuManager.GetPresentingPopup() is StorePopup)
                        menuManager.Close<StorePopup>();
                });
            }
            else
            {
                storeItems = GameServices.StoreManager.GetStoreItems();
            }

            SimpleBus.PublishGameEvent(GameEvent.UPDATE_STORE_UI);
        }

        /// <summary>
        /// Restore callback for FetchStoreItem. Restoring either item turns ads off, and a restored
        /// starter pack also stops the offer from being made again. Unknown ids only trigger the UI
        /// refresh.
        /// </summary>
        void ProcessRestoredItem(string restoredId)
        {
            Debug.Log("Resting items with id: " + restoredId);
            if (restoredId.Equals("painttower_removeads"))
            {
                Debug.Log("Processing restored item with id: painttower_removeads");
                GameServices.AdManager.SetRemoveAds(true);
            }
            else if (restoredId.Equals("painttower_starterpack"))
            {
                Debug.Log("Processing restored item with id: painttower_starterpack");
                GameServices.AdManager.SetRemoveAds(true);
                GameServices.StoreManager.SetCanOfferStarterPack(false);
                GameServices.StoreManager.SetStarterPackOffered(false);
            }

            SimpleBus.PublishGameEvent(GameEvent.UPDATE_STORE_UI);
        }

        void VerifyPurchase(StoreItemData storeItem, string transactionId)
        {
            GGLogger.GetLogWriter("Global").Info("VerifyPurchase");
            // The verifier reports its result through the callback. A false result marks the
            // player through MarkAsRevenueCheater; the purchase has already been granted by then.
            verifier.VerifyPurchase(storeItem, transactionId, (bool obj) =>
            {
                if (obj)
                {
                    GGLogger.GetLogWriter("Global").Info("Purchase verified");
                }
                else
                {
                    GGLogger.GetLogWriter("Global").Info("Purchase is not verified");
                    GameServices.StoreManager.MarkAsRevenueCheater();
                }
            });
        }

        #endregion

        #region Events

        void OnClickCloseButton()
        {
            GameServices.Audio.PlayEffect("uitap");
            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>(){{"type", "close"},
                                                                                               {"screen", "store_popup"}});
            menuManager.Close<StorePopup>();
        }
        public void OnFetchProducts(Dictionary<string, object> data)
        {
            // The event data is ignored. Fetch results arrive through OnItemFetched and
            // ProcessRestoredItem.
            GameServices.StoreManager.FetchStoreItem(OnItemFetched, ProcessRestoredItem);
        }

        public void OnSetProducts(Dictionary<string, object> data)
        {
            // The event data must contain an "id" key; without it the dictionary lookup throws
            // KeyNotFoundException.
            var id = data["id"].ToString();
            currentStoreItem = GameServices.StoreManager.GetStoreItemWithID(id);
        } 
        #endregion
    }
}
