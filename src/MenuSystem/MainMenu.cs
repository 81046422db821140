/*
 * Runs the main menu: it wires the play, settings, store, theme and level buttons, shows scores
 * and the last level, and counts down a time-limited starter-pack offer. Update refreshes the
 * countdown at an interval that drops from 30 s to 15 s and then to 1 s as expiry nears, and ends
 * the offer two days after its stored timestamp. Store buttons stay hidden until products have
 * been fetched. UpdateUI reruns on store-UI bus events, on appearance and after a theme change.
 * Analytics events go out on the bus for clicks and for the offer's visibility, clicks and expiry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrataRen.CrossPromo;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.PaintTower;
using BrataRen.PaintTower.Bus;

namespace BrataRen.MenuSystem
{
    public class MainMenu : Menu
    {
        public Button play;
        public Button settings;
        public Button removeAds;
        public Button starterPack;

        public Button theme;
        public Button level;

        public TextMeshProUGUI timeRemaining;

        public TextMeshProUGUI lastLevelId;

        public TextMeshProUGUI highscore;
        public TextMeshProUGUI score;

        /// <summary>
        /// Starts equal to delay, so the first frame with a positive unscaled delta passes the
        /// greater-than test and fills the countdown text at once.
        /// </summary>
        private float timeSinceLastUpdated = 30f;
        /// <summary>
        /// Seconds between countdown refreshes. It is lowered to 15 under a day and to 1 under an
        /// hour, and never raised again.
        /// </summary>
        private float delay = 30;

        private void Start()
        {
            play.onClick.AddListener(OnClickPlayButton);
            settings.onClick.AddListener(OnClickSettingsButton);
            removeAds.onClick.AddListener(OnClickRemoveAdsButton);
            starterPack.onClick.AddListener(OnClickStarterPackButton);
            theme.onClick.AddListener(OnClickThemeChangeButton);
            level.onClick.AddListener(OnClickLevelButton);

            GameServices.ScoreManager.OnHighScoreChanged += OnHighScoreChanged;

            UpdateUI();
        }

        private void Update()
        {
            // The countdown runs only while the offer is active and store products are known;
            // otherwise the button is hidden every frame.
            if(GameServices.StoreManager.IsStarterPackOffered() && GameServices.StoreManager.didFetchProducts)
            {
                StoreItemData item = GameServices.StoreManager.GetStoreItemWithID("painttower_starterpack");
                // A purchased pack hides the button and skips the countdown.
                if (item.isPurchased)
                {
                    starterPack.gameObject.SetActive(false);
                }
                else
                {
                    starterPack.gameObject.SetActive(true);
                    // Unscaled time keeps the refresh going even when the time scale is changed,
                    // for example to 0.
                    timeSinceLastUpdated += Time.unscaledDeltaTime;
                    if (timeSinceLastUpdated > delay)
                    {
                        timeSinceLastUpdated = 0f;
                        // The timestamp difference is treated as seconds and subtracted from a
                        // two-day window; 30 hours elapsed leaves 18 hours.
                        long timeDiff = (Util.GetTime() - GameServices.StoreManager.GetStarterPackTimeStamp());
                        TimeSpan utcNow = TimeSpan.FromSeconds(timeDiff);

                        TimeSpan differenceDuration = TimeSpan.FromDays(2);

                        TimeSpan remainSpan = differenceDuration.Subtract(utcNow);
                        // At or past expiry the offer is cleared and an expire event is sent with
                        // a cooldown of zero or less. The button is hidden by the outer else
                        // branch on a later frame, once the offer is no longer reported.
                        if (remainSpan.TotalMinutes <= 0)
                        {
                            GameServices.StoreManager.SetStarterPackOffered(false);

                            SimpleBus.PublishGameEvent(GameEvent.OFFER_ACTION, new Dictionary<string, object>()
                            {
                                {"offer_name", "starterpack"},
                                {"type", "expire"},
                                {"cooldown", remainSpan.TotalSeconds}
                            });
                            return;
                        }
                        // The display format narrows as time runs out: 1 day 5 hours shows "1d
                        // 5h", 5 hours 12 minutes shows "5h 12m", and 12 minutes 30 seconds shows
                        // "12m 30s".
                        if (remainSpan.Days > 0)
                        {
                            timeRemaining.text = remainSpan.Days + "d " + remainSpan.Hours + "h";
                        }
                        else
                        {
                            if (remainSpan.Hours > 0)
                            {
                                if (delay > 15)
                                {
                                    delay = 15;
                                }
                                timeRemaining.text = remainSpan.Hours + "h " + remainSpan.Minutes + "m";
                            }
                            else
                            {
                                if (delay > 1)
                                {
                                    delay = 1;
                                }

                                timeRemaining.text = remainSpan.Minutes + "m " + remainSpan.Seconds + "s";
                            }
                        }
                    }
                }
            }
            else
            {
                starterPack.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            play.onClick.RemoveAllListeners();
            settings.onClick.RemoveAllListeners();
            removeAds.onClick.RemoveAllListeners();
            theme.onClick.RemoveAllListeners();
            level.onClick.RemoveAllListeners();

            GameServices.ScoreManager.OnHighScoreChanged -= OnHighScoreChanged;
            // Subscribed in InitBeforeEnable and removed only here, so store updates reach the
            // menu even while it is hidden.
            SimpleBus.UnSubscribeGameEvent(GameEvent.UPDATE_STORE_UI, OnUpdateUI);
        }

        protected override void InitBeforeEnable()
        {
            base.InitBeforeEnable();
            SimpleBus.SubscribeGameEvent(GameEvent.UPDATE_STORE_UI, OnUpdateUI);
        }

        protected override void OnBeforeAppear()
        {
            base.OnBeforeAppear();
            UpdateUI();

            // Each appearance with an active offer reports a visible event carrying the same
            // remaining-seconds cooldown that Update computes.
            if (GameServices.StoreManager.IsStarterPackOffered())
            {
                long timeDiff = (Util.GetTime() - GameServices.StoreManager.GetStarterPackTimeStamp());
                TimeSpan utcNow = TimeSpan.FromSeconds(timeDiff);
                TimeSpan differenceDuration = TimeSpan.FromDays(2);
        
                TimeSpan remainSpan = differenceDuration.Subtract(utcNow);
                SimpleBus.PublishGameEvent(GameEvent.OFFER_ACTION, new Dictionary<string, object>()
                {
                    {"offer_name", "starterpack"},
                    {"type", "visible"},
                    {"cooldown", remainSpan.TotalSeconds}
                });
            }
        }

        protected override void OnAfterAppear()
        {
            base.OnAfterAppear();

            // Cross promotion runs only if it has not been shown yet and the current promo has an
            // app id. A video is preferred, an image is the fallback, and with neither nothing is
            // published.
            if (!GameServices.CrossPromoManager.IsCrossPromoShown())
            {
                if (GameServices.CrossPromoManager.GetCurrentCrossPromoData().appID != null)
                {
                    if (CrossPromoUtils.IsVideoExist(GameServices.CrossPromoManager.GetCurrentCrossPromoData().appID))
                    {
                        SimpleBus.PublishGameEvent(GameEvent.SHOW_CROSS_PROMO, new Dictionary<string, object>()
                        {
                            {"type", CrossPromoType.VIDEO}
                        });
                    }
                    else if (CrossPromoUtils.IsImageResourceExist(GameServices.CrossPromoManager.GetCurrentCrossPromoData()
                        .appID))
                    {
                        SimpleBus.PublishGameEvent(GameEvent.SHOW_CROSS_PROMO, new Dictionary<string, object>()
                        {
                            {"type", CrossPromoType.IMAGE}
                        });
                    }
                }
            }
        }

        private void UpdateUI()
        {
            // Theme id 0 counts as the default, and both the icon and the color toggles on the
            // theme button follow it.
            bool isDefaultTheme = GameServices.ThemeManager.GetThemeId() == 0;
            theme.GetComponent<ToggleButton>().Toggle(isDefaultTheme);
            theme.GetComponent<ToggleButtonColor>().Toggle(isDefaultTheme);

            OnHighScoreChanged(GameServices.ScoreManager.Highscore);
            score.text = GameServices.ScoreManager.Score.ToString();

            // Shows the last level against the fixed total of 99 levels, for example "12/99".
            lastLevelId.text = GameServices.LevelDataManager.GetLastLevelId() + "/" + 99;
            // Level selection is offered only after the tutorial is finished.
            level.gameObject.SetActive(GameServices.TutorialManager.IsTutorialDone());

            // Before products are fetched, both store buttons are hidden. Afterwards, remove-ads
            // shows unless ads are already removed, and the pack shows while it is offered.
            if (GameServices.StoreManager.didFetchProducts)
            {
                removeAds.gameObject.SetActive(!GameServices.AdManager.IsRemoveAds());
                starterPack.gameObject.SetActive(GameServices.StoreManager.IsStarterPackOffered());
            }
            else
            {
                removeAds.gameObject.SetActive(false);
                starterPack.gameObject.SetActive(false);
            }
        }

        private void OnClickPlayButton()
        {
            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>()
            {
                {"type", "play"},
                {"screen", "main_menu"}
            });
            
            GameServices.Audio.PlayEffect("play", 1f, 1f, false);
            // Starts single mode directly through Main instead of presenting another menu.
            Main.Instance.Play(GameMode.SINGLE);
        }

        private void OnClickSettingsButton()
        {
            GameServices.Audio.PlayEffect("uitap", 1f, 1f, false);

            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>()
            {
                {"type", "settings"},
                {"screen", "main_menu"}
            });
            menuManager.Present<SettingsMenu>(false);
        }

        private void OnClickRemoveAdsButton()
        {
            GameServices.Audio.PlayEffect("uitap", 1f, 1f, false);
            
            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>()
            {
                {"type", "remove_ads"},
                {"screen", "main_menu"}
            });

            // The product id is published before the store popup is presented; the remove-ads and
            // starter-pack buttons open the same popup and differ only in this id.
            SimpleBus.PublishGameEvent(GameEvent.SET_PRODUCT, new Dictionary<string, object>()
            {
                {"id", "painttower_removeads"}
            });

            menuManager.Present<StorePopup>(false);
        }

        private void OnClickStarterPackButton()
        {
            GameServices.Audio.PlayEffect("uitap", 1f, 1f, false);

            // The same two-day remaining time as in Update, reported as the click's cooldown in
            // seconds.
            long timeDiff = (Util.GetTime() - GameServices.StoreManager.GetStarterPackTimeStamp());
            TimeSpan utcNow = TimeSpan.FromSeconds(timeDiff);

            TimeSpan differenceDuration = TimeSpan.FromDays(2);

            TimeSpan remainSpan = differenceDuration.Subtract(utcNow);
            SimpleBus.PublishGameEvent(GameEvent.OFFER_ACTION, new Dictionary<string, object>()
            {
                {"offer_name", "starterpack"},
                {"type", "click"},
                {"cooldown", remainSpan.TotalSeconds}
            });

            SimpleBus.PublishGameEvent(GameEvent.SET_PRODUCT, new Dictionary<string, object>()
            {
                {"id", "painttower_starterpack"}
            });

            menuManager.Present<StorePopup>(false);
        }

        private void OnClickThemeChangeButton()
        {
            GameServices.Audio.PlayEffect("uitap", 1f, 1f, false);
            // The theme is toggled before UpdateUI runs, so the toggles show the new id.
            GameServices.ThemeManager.ToggleThemeId();

            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>()
            {
                {"type", "theme_change"},
                {"screen", "main_menu"}
            });

            UpdateUI();
        }

        private void OnClickLevelButton()
        {
            GameServices.Audio.PlayEffect("uitap", 1f, 1f, false);

            SimpleBus.PublishGameEvent(GameEvent.UI_ACTION, new Dictionary<string, object>()
            {
                {"type", "level"},
                {"screen", "main_menu"}
            });
            menuManager.Present<LevelsMenu>(false);
        }

        private void OnUpdateUI(Dictionary<string, object> data)
        {
            UpdateUI();
        }

        private void OnHighScoreChanged(int highscoreValue)
        {
            highscore.text = highscoreValue.ToString();
        }
    }
}
