/*
 * Wraps the shared ad service for the game. Interstitials are gated by a remove-ads flag, a
 * 20-second interval and a restart counter. Rewarded-video results are passed to callbacks the
 * caller supplies, and failed banner and rewarded loads are retried after 15 seconds through
 * LeanTween delayed calls. Awake must run before any show call so the stored remove-ads flag is
 * loaded, and Start registers the event handlers that Destroy removes.
 */
using System;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Advertising;
using Analytics = BrataRen.PaintTower.Analytics;

namespace BrataRen.PaintTower
{
	public class AdManager : IProvider {

		/// <summary>
		/// Set by ShowRewardedVideo and run only when the reward event arrives, then cleared so a
		/// later video cannot trigger it again.
		/// </summary>
		private Action showCallback;
		/// <summary>
		/// Run when the video is dismissed. HandleOnRewardedReceived clears it first, so a
		/// dismissal that follows a reward does not run it.
		/// </summary>
		private Action failCallback;

		private const int INTERSTITIAL_TIME_LIMIT = 20; // 20 seconds
		private const int INTERSTITIAL_GAME_RESTART_LIMIT = 3;

		/// <summary>
		/// Start backdates this value by the full interval, so the time check in ShowInterstitial
		/// passes on the very first call.
		/// </summary>
		private DateTime previousIntersitialShowTime;

		/// <summary>
		/// Becomes true on the first BANNER_SHOWN event and stays true. After that, banner failures
		/// no longer schedule retries.
		/// </summary>
		private bool bannerFirstTimeLoaded = false;

		/// <summary>
		/// Handles of pending LeanTween delayed calls, or null when none is pending. Each is
		/// cancelled by id before it is replaced, so only one retry per ad type is queued.
		/// </summary>
		private LTDescr bannerLoadToken;
		private LTDescr rewardedVideoLoadToken;
		private bool bannerShowRequested = false;

		/// <summary>
		/// Play raises this on every call and a shown interstitial resets it. Reaching 3 lets an
		/// interstitial show even within the 20-second interval.
		/// </summary>
		private int restartGameCount = 0;

		// SET THIS TRUE WHEN PLAYER BUY REMOVE ADS
		private bool isRemoveAds;

		public AdManager(){}

		#region IProvider implementation ////////////////////////////////////////////////

		public void Awake () {

			isRemoveAds = GameServices.DB.GetBool ("removeads", false);

		}

		public void Start () {

			GameServices.AdService.AddListener(AdEvent.REWARDED_DISMISSED, HandleOnVideoDismissed, false);
			GameServices.AdService.AddListener(AdEvent.REWARDED_LOADED, HandleOnVideoLoaded, false);
			GameServices.AdService.AddListener(AdEvent.REWARDED_REWARD_RECEIVED, HandleOnRewardedReceived, false);
			GameServices.AdService.AddListener(AdEvent.REWARDED_FAILED, HandleRewardedVideoFailed, false);

			// Listen for all banner events
			GameServices.AdService.AddListener(AdEvent.BANNER_SHOWN, HandleBannerShown, false);
			GameServices.AdService.AddListener(AdEvent.BANNER_FAILED, HandleBannerFailed, false);

			// set previous intersitial ad show time 
			previousIntersitialShowTime = DateTime.Now;
			previousIntersitialShowTime = previousIntersitialShowTime.AddSeconds (-INTERSTITIAL_TIME_LIMIT);

			bannerShowRequested = false;

			restartGameCount = 0;

		}

		public void Destroy () {
			
			// Disable all listeners
			GameServices.AdService.RemoveListener(AdEvent.REWARDED_DISMISSED, HandleOnVideoDismissed);
			GameServices.AdService.RemoveListener(AdEvent.REWARDED_LOADED, HandleOnVideoLoaded);
			GameServices.AdService.RemoveListener(AdEvent.REWARDED_REWARD_RECEIVED, HandleOnRewardedReceived);
			GameServices.AdService.RemoveListener(AdEvent.REWARDED_FAILED, HandleRewardedVideoFailed);

			GameServices.AdService.RemoveListener(AdEvent.BANNER_SHOWN, HandleBannerShown);
			GameServices.AdService.RemoveListener(AdEvent.BANNER_FAILED, HandleBannerFailed);

		}

		#endregion ////////////////////////////////////////////////////////////////////////

		/* check can show interstitial ad */
		public bool CanShowInterstitial(){

			if (isRemoveAds)
				return false;
			
			return GameServices.AdService.CanShowInterstitial ("INTERSTITIAL");
		}

		/* check can show rewarded video */
		public bool CanShowRewardedVideo(){
			
			// Unlike interstitials, rewarded videos are not blocked by the remove-ads flag.
			return GameServices.AdService.CanShowRewardedVideo ("REWARDED_VID");
		}

		/* prepares interstitial ad */
		public void PrepareInterstitial(){

			// if interstitials are not being loaded or are already loaded
			// load interstitial
			if (!GameServices.AdService.IsInterstitialLoaded ("INTERSTITIAL") && 
				!GameServices.AdService.IsInterstitialLoading ("INTERSTITIAL")) {

				GameServices.AdService.PrepareInterstitial ("INTERSTITIAL");

			}
		}

		/* prepares rewarded video */
		public void PrepareRewardedVideo(){

			// if rewarded videos are not being loaded or are already loaded
			// load rewarded video
			if (!GameServices.AdService.IsRewardedVideoLoaded ("REWARDED_VID") && 
				!GameServices.AdService.IsRewardedVideoLoading ("REWARDED_VID")) {

				GameServices.AdService.PrepareRewardedVideo ("REWARDED_VID");

			}

		}

		/* shows interstitial ad */
		public void ShowInterstitial(){
			
			if (CanShowInterstitial ()) {

				// Example: last shown 12 s ago with 3 restarts counted, the interval test fails
				// but the restart test passes, so the ad shows and both counters reset. With 12 s
				// and 1 restart nothing is shown and no load is requested.
				if ((DateTime.Now - previousIntersitialShowTime).TotalSeconds >= INTERSTITIAL_TIME_LIMIT ||
				    restartGameCount >= INTERSTITIAL_GAME_RESTART_LIMIT) {

					GameServices.AdService.ShowInterstitial ("INTERSTITIAL", true);

					previousIntersitialShowTime = DateTime.Now;

					restartGameCount = 0;
				}
			} else {
				// Reached only when the service cannot show. It requests a load and shows nothing
				// on this call.
				PrepareInterstitial ();
			}
		}

		public void IncreaseRestartGameCount(){
			restartGameCount++;
		}

		/* shows rewarded video ad */
		public void ShowRewardedVideo(Action callback = null, Action fCallback = null){

			if (CanShowRewardedVideo ()) {

				// Any pending 15-second retry is dropped because a video is already available.
				CancelDelayedRewardedVideoLoad ();

				// Callbacks are stored only when a video will be shown. If none is ready, neither
				// callback runs for this request.
				showCallback = callback;
				failCallback = fCallback;

				// try to show rewarded video
				GameServices.AdService.ShowRewardedVideo ("REWARDED_VID", false);

			} else {
				PrepareRewardedVideo ();
			}


		}

		/* shows banner ad */
		public void ShowBanner(){

			if (isRemoveAds)
				return;

			// Cancelling first stops a scheduled retry from calling ShowBanner again after this
			// explicit request.
			CancelDelayedBannerLoad ();

			GameServices.AdService.ShowBanner ();

			bannerShowRequested = true;

		}

		/* hides banner ad */
		public void HideBanner(){

			// Dropping the pending retry keeps a failed banner from reappearing after it was
			// hidden.
			CancelDelayedBannerLoad ();

			GameServices.AdService.HideBanner ();

			bannerShowRequested = false;
		}

		public bool IsBannerShown(){
			return GameServices.AdService.IsBannerShown ();
		}

		public void SetBannerPosition(BannerPosition bannerPosition){
			GameServices.AdService.SetBannerPosition (bannerPosition);
		}

		private void CancelDelayedBannerLoad(){
			
			if (bannerLoadToken != null) {

				LeanTween.cancel (bannerLoadToken.id);
				bannerLoadToken = null;

			}
		}

		private void HandleBannerShown(AdEvent e, AdEventData data)
		{
			CancelDelayedBannerLoad ();

			bannerFirstTimeLoaded = true;
		}

		private void HandleBannerFailed(AdEvent e, AdEventData data)
		{
			// Before the first successful banner, each failure destroys the banner and schedules
			// ShowBanner again in 15 seconds. If ads were removed in the meantime, ShowBanner
			// returns without showing anything.
			if (!bannerFirstTimeLoaded) {
				((MoPubAdapter)GameServices.AdService).DestroyBanner ();

				CancelDelayedBannerLoad ();

				bannerLoadToken = LeanTween.delayedCall (15.0f, () => {
					ShowBanner ();
				});

			}
		}

		private void CancelDelayedRewardedVideoLoad(){

			if (rewardedVideoLoadToken != null) {

				LeanTween.cancel (rewardedVideoLoadToken.id);
				rewardedVideoLoadToken = null;

			}
		}

		// Callback when video is dimissed
		private void HandleOnVideoDismissed (AdEvent arg1, AdEventData arg2)
		{
			if (failCallback != null) {
				failCallback ();
				failCallback = null;
			}

			// A new video is requested after every dismissal so one is ready for the next offer.
			PrepareRewardedVideo ();
		}

		// Callback when video is loaded
		private void HandleOnVideoLoaded (AdEvent arg1, AdEventData arg2)
		{
			CancelDelayedRewardedVideoLoad ();
		}

		// Callback when user is rewarded for video 
		private void HandleOnRewardedReceived (AdEvent arg1, AdEventData arg2)
		{
			if (showCallback != null) {
				// The fail callback is cleared before the success one runs, so the later dismiss
				// event does not also report failure.
				failCallback = null;
				showCallback ();
				showCallback = null;
			}
		}

		private void HandleRewardedVideoFailed (AdEvent e, AdEventData data)
		{
			CancelDelayedRewardedVideoLoad ();

			// Loading is retried after 15 seconds. A load event, another failure or a show request
			// cancels this timer.
			rewardedVideoLoadToken = LeanTween.delayedCall (15.0f, () => {
				PrepareRewardedVideo ();
			});
		}

		/// <summary>
		/// Each mode has its own key, and -1 means no video has been offered yet, so the first game
		/// qualifies. Other modes return int.MaxValue, which makes the lastIndex &lt; gameIndex
		/// test in Main.RewardBeforeEndGame fail.
		/// </summary>
		public int GetLastEndGameRVShowedGameIndex(){
			if (GameMode.SINGLE.Equals (Main.Instance.GetGameMode ())) {

				return GameServices.DB.GetInt ("rewardedVideoShowedInGameIndex", -1);

			} else if (GameMode.LEVEL.Equals (Main.Instance.GetGameMode ())) {

				return GameServices.DB.GetInt ("rewardedVideoShowedInLevelGameIndex", -1);

			}

			return int.MaxValue;
		}

		/// <summary>
		/// Writes nothing when the mode is neither SINGLE nor LEVEL.
		/// </summary>
		public void SetLastEndGameRVShowedGameIndex(int gameIndex){
			
			if (GameMode.SINGLE.Equals (Main.Instance.GetGameMode ())) {

				GameServices.DB.SetInt ("rewardedVideoShowedInGameIndex", gameIndex, true);

			} else if (GameMode.LEVEL.Equals (Main.Instance.GetGameMode ())) {

				GameServices.DB.SetInt ("rewardedVideoShowedInLevelGameIndex", gameIndex, true);
			}
		}

		// SET THIS TRUE WHEN PLAYER BUY REMOVE ADS
		public void SetRemoveAds( bool remove ){
			
			// Saved under the key that Awake reads, so the choice survives restarts. The banner is
			// hidden either way, even when remove is false.
			GameServices.DB.SetBool ("removeads", remove, true);

			isRemoveAds = remove;

			HideBanner ();
		}

		public bool IsRemoveAds(){
			return isRemoveAds;
		}

		public bool IsBannerShowRequested(){
			return bannerShowRequested;
		}

		private string LogAdEventData( AdEventData adEventData ){
			// Builds one line of ad unit and network names, then appends each network data pair
			// with no separator between pairs.
			string data = adEventData.adUnitInfo + "; " + adEventData.networkName + "\n";

			if (adEventData.networkData != null) {
				foreach (var item in adEventData.networkData) {
					data += item.Key + ": " + item.Value;
				}
			}

			return data;
		}
	}
}
