using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Services.Advertising {

	public enum AdEvent {
		REWARDED_DISMISSED,
		REWARDED_LOADED,
		REWARDED_REWARD_RECEIVED,
		REWARDED_FAILED,
		BANNER_SHOWN,
		BANNER_FAILED
	}

	public enum BannerPosition {
		BOTTOM,
		TOP
	}

	public class AdEventData {
		public string adUnitInfo;
		public string networkName;
		public Dictionary<string, string> networkData;
	}

	/// <summary>
	/// The ad network, reached by ad unit name. Events go to the listeners of each AdEvent; a
	/// listener added with once is removed after its first call.
	/// </summary>
	public interface IAdService {
		void AddListener(AdEvent adEvent, Action<AdEvent, AdEventData> callback, bool once);
		void RemoveListener(AdEvent adEvent, Action<AdEvent, AdEventData> callback);

		bool IsInterstitialLoaded(string adUnit);
		bool IsInterstitialLoading(string adUnit);
		bool CanShowInterstitial(string adUnit);
		void PrepareInterstitial(string adUnit);
		void ShowInterstitial(string adUnit, bool prepareNext);

		bool IsRewardedVideoLoaded(string adUnit);
		bool IsRewardedVideoLoading(string adUnit);
		bool CanShowRewardedVideo(string adUnit);
		void PrepareRewardedVideo(string adUnit);
		void ShowRewardedVideo(string adUnit, bool prepareNext);

		void ShowBanner();
		void HideBanner();
		bool IsBannerShown();
		void SetBannerPosition(BannerPosition position);
	}
}
