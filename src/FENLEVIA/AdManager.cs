using System;
using System.Collections.Generic;
using UnityEngine;
using AdNetwork;
using FENLEVIA.Util;

namespace FENLEVIA
{
    /// <summary>
    /// Plays rewarded videos and the banner on the ad network. Placements are the RewardPlacement
    /// names.
    /// </summary>
    public class AdManager : Singleton<AdManager>
    {
        public AdListener adListener;

        /// <summary>
        /// Must run after the data is loaded (AdListener reads CommonSetting) and before
        /// PopupManager.InitPopupManager (shop cells subscribe to adListener).
        /// </summary>
        public void InitAdManager()
        {
            adListener = new AdListener();

            RewardedVideo.AvailabilityChanged += OnRewardVideoAvailabilityChanged;
            RewardedVideo.Closed += OnRewardVideoClosed;
            // No placement is capped.
            RewardedVideo.Init(new Dictionary<string, int>());

            ShowBanner(true);
        }

        void OnDestroy()
        {
            RewardedVideo.AvailabilityChanged -= OnRewardVideoAvailabilityChanged;
            RewardedVideo.Closed -= OnRewardVideoClosed;
        }

        public void ShowRewradVideo(RewardPlacement placement)
        {
            RewardedVideo.Show(placement.ToString());
        }

        public bool IsCapped(RewardPlacement placement)
        {
            return RewardedVideo.IsPlacementCapped(placement.ToString());
        }

        // The banner never shows again once ads are removed.
        public void ShowBanner(bool isShow)
        {
            if (isShow && !GameDataManager2.userInfo_Cache.isRemoveAd.val)
                Banner.Show();
            else
                Banner.Hide();
        }

        private void OnRewardVideoAvailabilityChanged(bool available)
        {
            if (adListener.OnChangedRewardAvailablity != null)
                adListener.OnChangedRewardAvailablity(available);
        }

        // Only a video watched to the end pays its reward.
        private void OnRewardVideoClosed(string placement, bool watchedToEnd)
        {
            if (watchedToEnd)
                adListener.OnShowDoneRewardVideo((RewardPlacement)Enum.Parse(typeof(RewardPlacement), placement));
        }
    }
}
