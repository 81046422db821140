// Stand-in for the MoPub ad SDK and its adapter (not the real SDK; no ad network is reached): an
// ad unit loads on a later frame, a show uses the loaded ad, a rewarded video sends its reward
// and then its dismissal on later frames, and the banner is shown, hidden or destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.Services.Advertising
{
    public class MoPubAdapter : IAdService
    {
        private class AdUnit
        {
            public bool loaded;
            public bool loading;
        }

        private class Listener
        {
            public Action<AdEvent, AdEventData> callback;
            public bool once;
        }

        private readonly Dictionary<string, AdUnit> adUnits = new Dictionary<string, AdUnit>();
        private readonly Dictionary<AdEvent, List<Listener>> listeners = new Dictionary<AdEvent, List<Listener>>();
        private bool bannerShown;
        private BannerPosition bannerPosition;

        public void AddListener(AdEvent adEvent, Action<AdEvent, AdEventData> callback, bool once)
        {
            if (!listeners.ContainsKey(adEvent))
            {
                listeners[adEvent] = new List<Listener>();
            }
            listeners[adEvent].Add(new Listener { callback = callback, once = once });
        }

        public void RemoveListener(AdEvent adEvent, Action<AdEvent, AdEventData> callback)
        {
            if (listeners.ContainsKey(adEvent))
            {
                listeners[adEvent].RemoveAll(l => l.callback == callback);
            }
        }

        public bool IsInterstitialLoaded(string adUnit) { return Unit(adUnit).loaded; }

        public bool IsInterstitialLoading(string adUnit) { return Unit(adUnit).loading; }

        public bool IsRewardedVideoLoaded(string adUnit) { return Unit(adUnit).loaded; }

        public bool IsRewardedVideoLoading(string adUnit) { return Unit(adUnit).loading; }

        public bool CanShowInterstitial(string adUnit) { return Unit(adUnit).loaded; }

        public bool CanShowRewardedVideo(string adUnit) { return Unit(adUnit).loaded; }

        public void PrepareInterstitial(string adUnit)
        {
            Load(adUnit, null);
        }

        public void PrepareRewardedVideo(string adUnit)
        {
            Load(adUnit, AdEvent.REWARDED_LOADED);
        }

        public void ShowInterstitial(string adUnit, bool prepareNext)
        {
            if (!Use(adUnit))
            {
                return;
            }
            // Nothing is displayed and no interstitial event is sent in this stub; the real MoPub
            // SDK shows the ad full screen and reports when it is shown and dismissed.
            Debug.Log("Ad: interstitial " + adUnit);
            if (prepareNext)
            {
                PrepareInterstitial(adUnit);
            }
        }

        public void ShowRewardedVideo(string adUnit, bool prepareNext)
        {
            if (!Use(adUnit))
            {
                Send(AdEvent.REWARDED_FAILED, adUnit);
                return;
            }
            Debug.Log("Ad: rewarded video " + adUnit);
            // Here the reward always arrives, followed by the dismissal one frame later; with the
            // real SDK, a reward comes only when the user watches the video through.
            LeanTween.delayedCall(0f, () =>
            {
                Send(AdEvent.REWARDED_REWARD_RECEIVED, adUnit);
                LeanTween.delayedCall(0f, () => Send(AdEvent.REWARDED_DISMISSED, adUnit));
            });
            if (prepareNext)
            {
                PrepareRewardedVideo(adUnit);
            }
        }

        public void ShowBanner()
        {
            bannerShown = true;
            Debug.Log("Ad: banner at " + bannerPosition);
            LeanTween.delayedCall(0f, () => Send(AdEvent.BANNER_SHOWN, "BANNER"));
        }

        public void HideBanner()
        {
            bannerShown = false;
        }

        public void DestroyBanner()
        {
            bannerShown = false;
        }

        public bool IsBannerShown()
        {
            return bannerShown;
        }

        public void SetBannerPosition(BannerPosition position)
        {
            bannerPosition = position;
        }

        private AdUnit Unit(string adUnit)
        {
            if (!adUnits.ContainsKey(adUnit))
            {
                adUnits[adUnit] = new AdUnit();
            }
            return adUnits[adUnit];
        }

        private void Load(string adUnit, AdEvent? loadedEvent)
        {
            AdUnit unit = Unit(adUnit);
            unit.loading = true;
            LeanTween.delayedCall(0f, () =>
            {
                unit.loading = false;
                unit.loaded = true;
                if (loadedEvent.HasValue)
                {
                    Send(loadedEvent.Value, adUnit);
                }
            });
        }

        private bool Use(string adUnit)
        {
            AdUnit unit = Unit(adUnit);
            bool wasLoaded = unit.loaded;
            unit.loaded = false;
            return wasLoaded;
        }

        private void Send(AdEvent adEvent, string adUnit)
        {
            if (!listeners.ContainsKey(adEvent))
            {
                return;
            }
            var data = new AdEventData { adUnitInfo = adUnit, networkName = "stand-in" };
            foreach (Listener listener in listeners[adEvent].ToArray())
            {
                if (listener.once)
                {
                    listeners[adEvent].Remove(listener);
                }
                listener.callback(adEvent, data);
            }
        }
    }
}
