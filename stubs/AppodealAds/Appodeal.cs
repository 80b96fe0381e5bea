// Stand-in for the Appodeal ads SDK (AppodealAds.Unity): records initialisation and rules; show()
// plays the ad at once, says so on the output and calls the registered listener's callbacks.
using System.Collections.Generic;

namespace AppodealAds.Unity.Common
{
    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        public const int INTERSTITIAL = 3;
        public const int REWARDED_VIDEO = 128;

        /// <summary>The reward a finished rewarded video pays, as set in the ad network's dashboard.</summary>
        public static int RewardAmount = 100;
        public static string AppKey;
        public static int InitializedTypes;
        public static readonly Dictionary<string, bool> Rules = new Dictionary<string, bool>();
        public static readonly List<string> Shown = new List<string>();
        public static readonly List<string> Purchases = new List<string>();
        static IInterstitialAdListener interstitial;
        static IRewardedVideoAdListener rewarded;

        public static void Reset()
        {
            AppKey = null; InitializedTypes = 0; Rules.Clear(); Shown.Clear(); Purchases.Clear();
            interstitial = null; rewarded = null;
        }

        public static void disableLocationPermissionCheck() { }
        public static void initialize(string appKey, int adTypes) { AppKey = appKey; InitializedTypes = adTypes; }
        public static void setCustomRule(string name, bool value) { Rules[name] = value; }
        public static void setInterstitialCallbacks(IInterstitialAdListener listener) { interstitial = listener; }
        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) { rewarded = listener; }
        public static void trackInAppPurchase(double amount, string currency) { Purchases.Add(amount + " " + currency); }

        public static bool show(int adTypes) { return show(adTypes, "default"); }
        /// <summary>
        /// Unlike the Appodeal SDK, which shows only a loaded ad and reports to the listener later,
        /// this stub shows at once and calls every callback before returning.
        /// </summary>
        public static bool show(int adTypes, string placement)
        {
            if ((InitializedTypes & adTypes) == 0) return false;
            if (adTypes == INTERSTITIAL)
            {
                Shown.Add("interstitial");
                UnityEngine.Debug.Log("Appodeal: interstitial shown");
                if (interstitial != null) { interstitial.onInterstitialShown(); interstitial.onInterstitialClosed(); }
                return true;
            }
            if (adTypes == REWARDED_VIDEO)
            {
                Shown.Add("rewarded:" + placement);
                UnityEngine.Debug.Log("Appodeal: rewarded video '" + placement + "' shown");
                if (rewarded != null)
                {
                    rewarded.onRewardedVideoShown();
                    rewarded.onRewardedVideoFinished(RewardAmount, placement);
                    rewarded.onRewardedVideoClosed(true);
                }
                return true;
            }
            return false;
        }
    }
}
